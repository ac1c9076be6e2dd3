/*
 * Base for hand-held tools. The GameObject is off until StartTool, which activates it, hides the
 * listed objects, raises OnStartTool and then starts each linked tool. StopTool undoes the same
 * steps in the same order. Subclasses override the Can* properties to refuse cycling, starting or
 * stopping.
 */
using UnityEngine;
using System;

public class PlayerHandTool : MonoBehaviour
{
    [SerializeField]
    internal PlayerToolHand _myHand;

    public PlayerToolHand myHand
    {
        get { return _myHand; }
    }

    public GameObject[] objectsToHideWhenToolRunning;

    [SerializeField]
    protected PlayerHandTool[] linkedTools;

    public event Action<PlayerHandTool> OnStartTool;
    public event Action<PlayerHandTool> OnStopTool;

    public virtual bool CanCycleTo { get { return true; } }

    protected void Awake()
    {
        // Each tool starts inactive and becomes visible only through StartTool.
        gameObject.SetActive(false);
    }

    public virtual void StartTool()
    {
        gameObject.SetActive(true);
        for(int i = 0; i < objectsToHideWhenToolRunning.Length; i++)
        {
            objectsToHideWhenToolRunning[i].SetActive(false);
        }

        if (OnStartTool != null)
            OnStartTool(this);

        // Linked tools start after this tool's event has fired, and stop after its stop event.
        for(int i = 0; i < linkedTools.Length; i++)
        {
            linkedTools[i].StartTool();
        }
    }

    public virtual void StopTool()
    {
        gameObject.SetActive(false);
        for (int i = 0; i < objectsToHideWhenToolRunning.Length; i++)
        {
            objectsToHideWhenToolRunning[i].SetActive(true);
        }

        if (OnStopTool != null)
            OnStopTool(this);

        for (int i = 0; i < linkedTools.Length; i++)
        {
            linkedTools[i].StopTool();
        }
    }

    public virtual bool CanStopTool
    {
        get { return true; }
    }

    public virtual bool CanStartTool { get { return true; } }
}
