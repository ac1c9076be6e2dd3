/*
 * Keeps a shared set of objects that currently suppress bird sound; IsSuppressed is true while any
 * are registered. Components register themselves on enable when onEnable is set, and always
 * unregister on disable.
 */
using System.Collections.Generic;
using UnityEngine;

public class SuppressBirdSound : MonoBehaviour
{
    [SerializeField]
    protected bool onEnable = false;

    public static bool IsSuppressed { get { return suppressObjects.Count > 0; } }
    private static List<Object> suppressObjects = new List<Object>(4);

    protected void OnEnable()
    {
        if(onEnable)
            Suppress();
    }

    protected void OnDisable()
    {
        Unsupress();
    }

    public void Suppress()
    {
        AddSuppressObject(this);
    }

    public void Unsupress()
    {
        RemoveSuppressObject(this);
    }

    public static void AddSuppressObject(Object o)
    {
        // Duplicates are ignored, so a single removal clears an object.
        if(!suppressObjects.Contains(o))
            suppressObjects.Add(o);
    }

    public static void RemoveSuppressObject(Object o)
    {
        suppressObjects.Remove(o);
    }
}
