/*
 * Starts hidden, and each time it is enabled it hides itself again after duration seconds via
 * Invoke.
 */
using UnityEngine;

public class BirdEatDisplayObject : MonoBehaviour
{
    [SerializeField]
    private float duration;

    protected void Awake()
    {
        gameObject.SetActive(false);
    }

    protected void OnEnable()
    {
        Invoke("Finish", duration);
    }

    protected void Finish()
    {
        gameObject.SetActive(false);
    }
}
