/*
 * Singleton that sums estimated costs of expensive work and pushes the running total to registered
 * listeners on each change. Long-lived costs stay until removed by handle, while single-frame
 * costs are all dropped together once a whole frame has passed without a new one, through Update
 * queued on the shared Updater. Preload expense is kept apart: it counts in TotalExpense but not
 * in the value sent to listeners, and setting it sends no notification.
 */
using System;
using System.Collections.Generic;
using ExtensionMethods;
using UnityEngine;

public class ExpensiveOperationManager
{
    public static readonly ExpensiveOperationManager instance = new ExpensiveOperationManager();

    /// <summary>
    /// True while an Update is queued, so more single-frame costs added meanwhile queue no extra
    /// one.
    /// </summary>
    private bool expectingFrameUpdate;
    private int lastUpdateFrame;

    private float totalExpense;
    private float preloadExpense;

    public int ExpensiveCount
    {
        get { return expensiveList.Count + expensiveListSingleFrame.Count; }
    }

    private List<KeyValuePair<object, float>> expensiveList = new List<KeyValuePair<object, float>>(16);
    private List<KeyValuePair<object, float>> expensiveListSingleFrame = new List<KeyValuePair<object, float>>(16);

    public float TotalExpense
    {
        get {
            return totalExpense + preloadExpense;
        }
    }

    private List<KeyValuePair<object, Action<float>>> expenseChangeNotifies = new List<KeyValuePair<object, Action<float>>>(32);

    public void Initialize ()
    {
    }

    public void AddNotify (object handle, Action<float> newNotify)
    {
        expenseChangeNotifies.Add(new KeyValuePair<object, Action<float>>(handle, newNotify));
    }

    public void RemoveNotify (object oldNotifyHandle)
    {
        for (int i = 0; i < expenseChangeNotifies.Count; ++i) {
            if (expenseChangeNotifies[i].Key == oldNotifyHandle) {
                expenseChangeNotifies.RemoveSwapAt(i);
                return;
            }
        }
    }

    public void SetPreloadExpense (float amount)
    {
        preloadExpense = amount;
    }


    public void AddExpensiveOperationSingleFrame (object handle, float estimate)
    {
        expensiveListSingleFrame.Add(new KeyValuePair<object, float>(handle, estimate));
        totalExpense += estimate;
        lastUpdateFrame = Time.frameCount;

        if (!expectingFrameUpdate) {
            // The first Update that is called (so we don't have to add an updater every time) - we can't use LateUpdate because it is possible all of the other updates already happened
            expectingFrameUpdate = true;
            Updater.instance.AddSingleUpdate(Update);
        }

        NotifyAll();
    }

    public void AddExpensiveOperation (object handle, float estimate)
    {
        expensiveList.Add(new KeyValuePair<object, float>(handle, estimate));
        totalExpense += estimate;
        NotifyAll();
    }

    public void RemoveExpensiveOperation (object handle)
    {
        // Searches from the end and removes just one entry, the latest added with this handle;
        // single-frame entries are never matched here.
        for (int i = expensiveList.Count - 1; i >= 0; i--) {
            if (expensiveList[i].Key == handle) {
                float amount = expensiveList[i].Value;
                expensiveList.RemoveSwapAt(i);
                totalExpense -= amount;
                NotifyAll();
                return;
            }
        }
    }

    private void NotifyAll ()
    {
        for (int i = expenseChangeNotifies.Count - 1; i >= 0; --i) {
            expenseChangeNotifies[i].Value(totalExpense);
        }
    }

    private void Update ()
    {
        // With the last add at frame 10, calls in frames 10 and 11 requeue (10 >= 9, 10 >= 10) and
        // frame 12 clears (10 >= 11 fails); any add in between moves the target on.
        if (lastUpdateFrame >= Time.frameCount - 1) {
            // Hasn't been a frame since the last expensive operation happened yet, need to wait another frame after it finishes (if it hasn't) :(
            Updater.instance.AddSingleUpdate(Update);
        } else {
            expectingFrameUpdate = false;
            // Every single-frame estimate is subtracted at once, whatever handle it was added
            // with.
            for (int i = 0; i < expensiveListSingleFrame.Count; i++) {
                totalExpense -= expensiveListSingleFrame[i].Value;
            }
            expensiveListSingleFrame.Clear();
            NotifyAll();
        }
    }
}
