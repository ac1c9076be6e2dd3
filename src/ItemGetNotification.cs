/*
 * Queues item-pickup notices and shows them on a small set of notification objects. Each
 * ItemGetNotification registers with the singleton manager in Awake. AddItem merges a count into a
 * queued or showing entry for the same item, else fills an inactive notification or queues the
 * item. While a conversation runs, items wait and a 0.5 s timer retries until it ends. When a
 * notification's 4 s timer ends, it asks the manager for the next queued item and hides only if
 * none was given.
 */
using System.Collections.Generic;
using UnityEngine;
using ExtensionMethods;

public class ItemGetNotificationManager : TimerManager.ITimerAction {

	public static readonly ItemGetNotificationManager instance = new ItemGetNotificationManager();

	List<ItemGetNotification> notifications = new List<ItemGetNotification>(4);
	/// <summary>
	/// Parallel to pendingItemCounts: the same index describes one item, so both lists must be
	/// changed together.
	/// </summary>
	List<InventoryItem> pendingItems = new List<InventoryItem>(8);
	List<int> pendingItemCounts = new List<int>(8);
	/// <summary>
	/// Keeps at most one retry timer scheduled at a time.
	/// </summary>
	bool timerSet;

	public ItemGetNotificationManager() {}
	public void SetupNotification(ItemGetNotification newNot)
	{
		notifications.Add(newNot);
	}
    public void Update(ItemGetNotification finishedNotification)
    {
        if (pendingItems.Count > 0 && InkConversation.currentConversation == null)
        {
			finishedNotification.SetItem(pendingItems[0], pendingItemCounts[0]);
			pendingItems.RemoveSwapAt(0);
			pendingItemCounts.RemoveSwapAt(0);
        }
    }

	public void AddItem(InventoryItem item, int count)
	{
		// Example: picking up 2 and then 3 of an item that is still queued leaves a single entry
		// of 5.
		for (int i = 0; i < pendingItems.Count; i++)
		{
			if (pendingItems[i] == item)
			{
				pendingItemCounts[i] += count;
				return;
            }
        }
		for (int i = 0; i < notifications.Count; i++)
		{
			if (notifications[i].currentInvItem == item)
			{
				notifications[i].AddToCount(count);
				return;
			}
		}
		// With no conversation and no free notification, the item is queued until a notification
		// finishes.
		if (InkConversation.currentConversation == null)
		{
			for (int i = 0; i < notifications.Count; i++)
			{
				if (!notifications[i].gameObject.activeSelf)
				{
					notifications[i].SetItem(item, count);
					return;
				}
			}
		}
		else if (!timerSet)
		{
			TimerManager.AddTimer(0.5f, this);
			timerSet = true;
        }

		pendingItems.Add(item);
		pendingItemCounts.Add(count);
	}

	/// <summary>
	/// Reschedules itself while a conversation lasts. Afterwards it shows only the first queued
	/// item, and the rest drain as notifications finish.
	/// </summary>
	void TimerManager.ITimerAction.OnTimer()
	{
		timerSet = false;
		if (pendingItems.Count > 0)
		{
			if (InkConversation.currentConversation != null)
			{
				TimerManager.AddTimer(0.5f, this);
				timerSet = true;
			}
			else
			{
				for (int i = 0; i < notifications.Count; i++)
				{
					if (!notifications[i].gameObject.activeSelf)
					{
						notifications[i].SetItem(pendingItems[0], pendingItemCounts[0]);
						pendingItems.RemoveSwapAt(0);
						pendingItemCounts.RemoveSwapAt(0);
						break;
					}
				}
			}
		}
	}
}

public class ItemGetNotification : MonoBehaviour {

	[SerializeField] protected TMPro.TextMeshPro textMesh;
	[SerializeField] protected MeshFilter iconMesh;
	[SerializeField] protected MeshRenderer iconRenderer;

	public InventoryItem currentInvItem { get; private set; }
	private SimpleTimer timer;
	private const float timerDuration = 4;
	private bool isDirty;
	private int currentCount;

	protected void Awake()
	{
		ItemGetNotificationManager.instance.SetupNotification(this);
	}

	public void AddToCount(int addCount)
	{
		currentCount += addCount;
		// Goes through SetItem so the timer restarts and the label is rebuilt.
		SetItem(currentInvItem, currentCount);
	}

	public void SetItem(InventoryItem invItem, int count)
	{
		gameObject.SetActive(true);
		// The mesh and material are swapped only when the item changes.
		if (currentInvItem != invItem)
		{
			currentInvItem = invItem;
			iconRenderer.sharedMaterial = invItem.UiMaterial;
			iconMesh.sharedMesh = invItem.UiMesh;
		}

		currentCount = count;
		// The label text is built later in LateUpdate, so several changes in one frame cost one
		// rebuild.
		isDirty = true;
		timer.Set(timerDuration);
	}

	protected void LateUpdate()
	{
		if (isDirty)
		{
			isDirty = false;
			// The shared buffer is cleared before and after use, since other code may use it too.
			Preallocations.stringFast256.Clear();
			Preallocations.stringFast256.Append(currentCount);
			Preallocations.stringFast256.Append(' ');
			currentInvItem.AppendShortNameToStringFast(Preallocations.stringFast256);
			Preallocations.stringFast256.SetToTextMeshPro(textMesh);
			Preallocations.stringFast256.Clear();
		}

		if (timer.finished)
		{
			ItemGetNotificationManager.instance.Update(this);
			// Update may have called SetItem, which sets isDirty again; in that case the object
			// stays up showing the next item.
			if (!isDirty)
			{
				gameObject.SetActive(false);
				timer.Clear();
				currentInvItem = null;
				currentCount = 0;
			}
		}
	}
}
