/*
 * Every object in the activate array is switched on, both when this is executed and when it is
 * defeated.
 */
using UnityEngine;

public class ActivateOnDefeat : MonoBehaviour, IOnDefeat, IExec
{
    [SerializeField]
    protected GameObject[] activate;

    void IExec.Execute()
    {
        for (int i = 0; i < activate.Length; i++)
            activate[i].SetActive(true);
    }

    void IOnDefeat.OnDefeated()
    {
        for (int i = 0; i < activate.Length; i++)
            activate[i].SetActive(true);
    }
}
