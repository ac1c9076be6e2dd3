/*
 * On Awake, reports cost as a one-frame expense to the shared operation manager.
 */
using UnityEngine;

public class ExpensiveAwake : MonoBehaviour
{
    [SerializeField] protected float cost = 5.0f;

    protected void Awake ()
    {
        ExpensiveOperationManager.instance.AddExpensiveOperationSingleFrame(this, cost);
    }
}
