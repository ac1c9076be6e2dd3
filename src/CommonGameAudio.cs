/*
 * Subscribes to the player inventory's add-item event in Start and plays a fixed sound each time
 * an item is added.
 */
using System;
using UnityEngine;

public class CommonGameAudio : MonoBehaviour
{
	protected void Start()
	{
		PlayerInventory.instance.OnAddItem += new Action<InventoryItem, int>(this.PlayAddInventoryItemSound);
	}
	
	private void PlayAddInventoryItemSound(InventoryItem item, int count)
	{
		Singleton<AudioManager>.instance.PlaySound3DAndForget("inventory_additem", null, false);
	}
}
