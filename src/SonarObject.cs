/*
 * Shows or hides attached content depending on whether SonarObjectManager finds it within sonar
 * range of the pet, either by enabling pooled sub-objects or by activating a child object.
 */
using UnityEngine;

public class SonarObject : MonoBehaviour
{
    [SerializeField] protected GameObject activateOnInRange;
    [SerializeField] protected GetPooledPrefabBase[] pooledPrefabSubobjects;

    private bool inRange;

    protected void Awake()
    {
        if(activateOnInRange != null)
        {
            // The content starts hidden to match inRange being false. This also means an initial
            // SetInRange(false) changes nothing.
            activateOnInRange.SetActive(false);
        }
        SonarObjectManager.AddSonarObject(this);
    }

    protected void OnDestroy()
    {
        SonarObjectManager.RemoveSonarObject(this);
    }

    public void MakeAlwaysVisible()
    {
        SetInRange(true);
        // Leaving the manager stops its range checks, so the object stays visible.
        SonarObjectManager.RemoveSonarObject(this);
    }

    public void Deactivate()
    {
        SetInRange(false);
        gameObject.SetActive(false);
    }

    public void SetInRange(bool inRange)
    {
        // Work is done only when the state changes, so repeated per-frame calls cost nothing.
        if (this.inRange != inRange)
        {
            this.inRange = inRange;
            for(int i = 0; i < pooledPrefabSubobjects.Length; ++i)
            {
                pooledPrefabSubobjects[i].enabled = inRange;
            }
            if (activateOnInRange != null)
            {
                activateOnInRange.SetActive(inRange);
            }
        }
    }
}
