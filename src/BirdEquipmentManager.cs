/*
 * Tracks which BirdEquipment fills each equip socket on a bird. It parents equipped objects under
 * socket transforms, swaps renderer materials for material-set equipment, and saves equipment by
 * inventory item name through GameSave. New equipment from the save setter, RestoreEquipmentCache
 * and outside callers all goes through OnEquip. Removal runs through OnUnequip, or straight back
 * to the pool in ClearEquipmentImpl. One item can fill several sockets, so the same reference may
 * sit in several slots of currentEquipment. OnEquip, OnUnequip and ClearEquipment raise the static
 * OnEquipmentChange event and set strokeAnimsDirty, and a static cache lets equipment be recorded
 * on one bird and restored later.
 */
using Valve.Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public class BirdEquipmentManager : MonoBehaviour, GameSave.IGameSaveMainObjectAuto, GameSave.IGameSaveReload
{
	public const int NumBodyTypes = 2;

	/// <summary>
	/// The values are separate bits and the field below is edited through EnumMask; SetMaterialSet
	/// maps ADULT to body set 0 and BABY to set 1, and any other value, such as both bits at once,
	/// falls back to set 0.
	/// </summary>
	public enum BirdEquipmentBodyType
	{
		ADULT  = 1,
		BABY   = 2,
	}

	/// <summary>
	/// Indexed by BirdEquipSocket value; an index past the array or a null entry makes equipment
	/// for that socket parent to defaultSocket instead.
	/// </summary>
	[SerializeField]
	protected Transform[] sockets;
	public BirdEquipmentBodyType BodyType { get { return bodyType; } }

	[SerializeField, EnumMask(typeof(BirdEquipmentBodyType))]
	private BirdEquipmentBodyType bodyType;

	[SerializeField]
	protected Transform defaultSocket;		// bird maybe has default equipment (like the hat) set up in prefab where it doesn't need to be in sockets
	/// <summary>
	/// One slot per BirdEquipSocket; equipment spanning several sockets is stored in each of its
	/// slots, so loops over this array can meet the same object more than once.
	/// </summary>
	protected BirdEquipment[] currentEquipment = new BirdEquipment[(int)BirdEquipment.BirdEquipSocket.COUNT];

	[SerializeField]
	protected Renderer bodyRenderer;

	[SerializeField]
	protected Renderer[] featherRenderers;

	/// <summary>
	/// Captured the first time SetDefaultMaterials runs, which SetMaterialSet triggers before it
	/// assigns anything, and reused afterwards to restore the bird's own look.
	/// </summary>
	private Material[] defaultBodyMat;
	private Material[] defaultFeatherMat;

	public static event System.Action OnEquipmentChange;

	public bool HasAnyEquipment
	{
		get
		{
			for (int i = 0; i < currentEquipment.Length; ++i)
				if (currentEquipment[i] != null)
					return true;
			return false;
		}
	}

	/// <summary>
	/// Set true on Start, OnEnable and after each equipment change; the private setter means only
	/// this class writes it.
	/// </summary>
	public bool strokeAnimsDirty { get; private set; }

	public bool HasTransformEquipment { get { return currentEquipment[(int)BirdEquipment.BirdEquipSocket.TRANSFORMATION] != null; } }

	[SerializeField]
	[UGW]
	protected UnityGuidWrapper guid;

	/// <summary>
	/// Buffer reused by the saved property below, so each save read refills the same array.
	/// </summary>
	private string[] _currentEquipmentNames = new string[(int)BirdEquipment.BirdEquipSocket.COUNT];
	/// <summary>
	/// Saved form of the equipment. The getter writes each socket's inventory item name, or null
	/// for an empty slot or equipment flagged CannotSave. The setter spawns saved items only into
	/// slots that are still empty. It looks up each name through ItemManager, takes a pooled
	/// instance under the socket or defaultSocket, and equips it via OnEquip; names that do not
	/// resolve are skipped.
	/// </summary>
	[SaveElement]
	private string[] currentEquipmentNames
	{
		get
		{
			for ( int i = 0; i < (int)BirdEquipment.BirdEquipSocket.COUNT; i++ )
			{
			    if ( currentEquipment[i] == null ||
				     currentEquipment[i].CannotSave )
			    {
					_currentEquipmentNames[i] = null;
				}
			    else
				{
				    _currentEquipmentNames[i] = currentEquipment[i].InventoryItemName;
				}
			}
							 
			return _currentEquipmentNames;
		}
		set
		{
			for ( int i = 0; i < value.Length; i++ )
			{
				// Skipping filled slots stops multi-socket equipment spawning twice: if one item
				// is saved under sockets 1 and 2, equipping it at i = 1 fills slot 2 through
				// OnEquip, so i = 2 continues here.
				if ( currentEquipment[i] != null )
					continue;

				if ( !string.IsNullOrEmpty( value[i] ) )
				{
					InventoryItem item = ItemManager.LookupItem( value[i] );
					if ( item != null )
					{
						PooledPrefab obj = item.PickupObject.GetComponent<PooledPrefab>();

						var parent = (i < sockets.Length && sockets[i]) 
							? sockets[i] 
							: defaultSocket;

						// GetInstance returns the component on the spawned copy, replacing the
						// prefab reference held in obj.
						obj = PrefabPools.instance.GetInstance( obj, parent );
						BirdEquipment equip = obj.GetComponent<BirdEquipment>();
						equip.Pickup.CreateFromInventory();
						OnEquip( equip );
					}
				}
			}

			// Set even when no saved name produced an item.
			strokeAnimsDirty = true;
		}
	}

	byte[] GameSave.IGameSaveMainObjectAuto.guidBytes
	{
		get { return guid._GUIDBytes; }
	}

	string GameSave.IGameSaveMainObjectAuto.guidBase64
	{
		get { return guid.base64cache;  }
		set { guid.base64cache = value; }
	}

	/// <summary>
	/// Registers with GameSave, then immediately loads the state saved under this object's GUID,
	/// which applies the SaveElement members such as currentEquipmentNames; AddReload makes later
	/// reloads call Reload.
	/// </summary>
	protected void Start()
	{
		GameSave.AddClassType(typeof(BirdEquipmentManager));
		GameSave.AddSaveObject(this);
		GameSave.Load( guid._GUIDBytes, this, guid.base64cache );
		GameSave.AddReload(this);

		strokeAnimsDirty = true;
	}

	void GameSave.IGameSaveReload.Reload()
	{
		// With no saved data the bird is stripped, and ClearEquipment raises the change event
		// itself; on success only the event and dirty flag are needed here.
		if (!GameSave.Load(guid._GUIDBytes, this, guid.base64cache))
		{
			ClearEquipment();
		}
		else
		{
			if (OnEquipmentChange != null) { OnEquipmentChange(); }
			strokeAnimsDirty = true;
		}
	}

	protected void OnEnable()
	{
		strokeAnimsDirty = true;
	}

	/// <summary>
	/// For each socket the new item uses, a different item already there gets Unequipped(true) and
	/// OnUnequip, which clears all of that item's slots. The new item then takes the slot, its
	/// transform for that socket is parented and reset, and a MATERIALS socket applies the item's
	/// material set. Equipped, the event and the dirty flag then run once, after all sockets.
	/// </summary>
	public void OnEquip(BirdEquipment newEquipment)
	{
		for ( int i = 0; i < newEquipment.socketCount; i++ )
		{
		    BirdEquipment.BirdEquipSocket socket = newEquipment.GetSocket( i );

			int socketNum = (int)socket;

		    // The inequality check lets an item that is already equipped be equipped again without
		    // removing itself.
		    if ( currentEquipment[socketNum] != null && currentEquipment[socketNum] != newEquipment )
		    {
				currentEquipment[socketNum].Unequipped( true );
				OnUnequip( currentEquipment[socketNum] );
		    }

		    currentEquipment[socketNum] = newEquipment;

			Transform parent = newEquipment.GetTransform( i );

		    if (socketNum >= sockets.Length || sockets[socketNum] == null)
			{
				parent.SetParent( defaultSocket );
			}
		    else
			{
				parent.SetParent( sockets[socketNum] );
			}

			if ( newEquipment.PooledPrefab != null )
				PrefabPools.instance.MoveSceneInstance( newEquipment.PooledPrefab.SceneBuildIndex, -1, newEquipment.PooledPrefab );

		    // Resetting after SetParent snaps the item onto the socket origin with no offset,
		    // rotation or scale of its own.
		    parent.localPosition = Vector3.zero;
		    parent.localRotation = Quaternion.identity;
		    parent.localScale    = Vector3.one;

		    if ( socket == BirdEquipment.BirdEquipSocket.MATERIALS )
		    {
				SetMaterialSet( newEquipment.MaterialSet );
		    }
		}

		newEquipment.Equipped();

		if (OnEquipmentChange != null) { OnEquipmentChange(); }
		strokeAnimsDirty = true;
	}

	/// <summary>
	/// The first call caches the current shared materials; for feathers only featherRenderers[0] is
	/// cached, and that one array is then assigned to every feather renderer.
	/// </summary>
	private void SetDefaultMaterials()
	{
		if (defaultBodyMat == null)
		{
			defaultBodyMat = bodyRenderer.sharedMaterials;
			defaultFeatherMat = featherRenderers[0].sharedMaterials;
		}

		bodyRenderer.sharedMaterials = defaultBodyMat;
		for (int i = 0; i < featherRenderers.Length; i++)
		{
		    featherRenderers[i].sharedMaterials = defaultFeatherMat;
		}
	}

	/// <summary>
	/// Resets to defaults first, so the originals are cached before being overwritten, then applies
	/// the body set chosen by bodyType; a BABY bird needs bodySets to have an entry at index 1.
	/// </summary>
	public void SetMaterialSet(BirdMaterialSet matSet)
	{
		int index = 0;
		switch (bodyType)
		{
			case BirdEquipmentBodyType.ADULT: index = 0; break;
			case BirdEquipmentBodyType.BABY:  index = 1; break;
		}

		var set = matSet.bodySets[index];

		SetDefaultMaterials();

		for (int i = 0; i < featherRenderers.Length; i++)
		{
		    featherRenderers[i].sharedMaterials = set.feathersMaterials;
		}

		bodyRenderer.sharedMaterials = set.bodyMaterials;
	}

	/// <summary>
	/// Clears only slots still holding oldEquipment, leaving slots already taken by newer equipment
	/// alone, and restores default materials for a MATERIALS socket. It does not call Unequipped;
	/// the callers in this class do that first.
	/// </summary>
	public void OnUnequip(BirdEquipment oldEquipment)
	{
		for( int i = 0; i < oldEquipment.socketCount; i++ )
		{
			BirdEquipment.BirdEquipSocket socket = oldEquipment.GetSocket( i );

			int socketNum = (int)socket;
			if ( currentEquipment[socketNum] == oldEquipment )
				currentEquipment[socketNum] = null;

		    if ( socket == BirdEquipment.BirdEquipSocket.MATERIALS )
		    {
				SetDefaultMaterials();
		    }
		}

		if (OnEquipmentChange != null) { OnEquipmentChange(); }
		strokeAnimsDirty = true;
	}

	/// <summary>
	/// Matches by inventory item prefab; multi-socket equipment is unequipped once, because
	/// OnUnequip nulls all of its slots and later iterations then see null.
	/// </summary>
	public void RemoveEquipment(InventoryItem itemPrefab)
	{
		for (int i = 0; i < currentEquipment.Length; i++)
		{
		    if ( currentEquipment[i] != null &&
		         currentEquipment[i].Pickup.InventoryItemPrefab == itemPrefab )
		    {
				currentEquipment[i].Unequipped( true );
				OnUnequip( currentEquipment[i] );
		    }
		}
	}

	/// <summary>
	/// Each pooled item is unequipped and returned to its pool once: before slot i is handled,
	/// later slots holding the same object are nulled. Non-pooled equipment is only removed from
	/// the array.
	/// </summary>
	private void ClearEquipmentImpl()
	{
		for (int i = 0; i < currentEquipment.Length; i++)
		{
		    if ( currentEquipment[i] != null )
		    {
		        if ( currentEquipment[i].PooledPrefab != null )
		        {
		            for (int j = i + 1; j < currentEquipment.Length; j++)
		            {
		                if ( currentEquipment[j] == currentEquipment[i] )
		                    currentEquipment[j] = null;
		            }

		            currentEquipment[i].Unequipped( true );
		            currentEquipment[i].PooledPrefab.ReturnToPool();
		        }

                currentEquipment[i] = null;
            }
		}
	}


	/// <summary>
	/// Raises the change event and sets the dirty flag even when nothing was equipped.
	/// </summary>
	public void ClearEquipment()
	{
		ClearEquipmentImpl();

		if (OnEquipmentChange != null) { OnEquipmentChange(); }
		strokeAnimsDirty = true;
	}

	public bool IsEquipped(InventoryItem invItem)
	{
		for (int i = 0; i < currentEquipment.Length; i++)
		{
		    if ( currentEquipment[i] != null &&
		         currentEquipment[i].Pickup.InventoryItemPrefab == invItem )
		    {
				return true;
		    }
		}

		return false;
	}

	/// <summary>
	/// Runs in two passes so that every item adds its extra stroke entries before any item removes
	/// excluded ones; an exclusion from one item therefore also drops entries another item added. A
	/// multi-socket item is called once per slot it fills.
	/// </summary>
	public void ProcessStrokeAnimList( List<StrokePet.StrokeData> strokeData )
	{
		for (int i = 0; i < currentEquipment.Length; i++)
		{
			if ( currentEquipment[i] == null )
				continue;

			currentEquipment[i].AddExtraStrokeData( strokeData );
		}

		for (int i = 0; i < currentEquipment.Length; i++)
		{
			if ( currentEquipment[i] == null )
				continue;

			currentEquipment[i].RemoveExcludedStrokeData( strokeData );
		}
	}

	/// <summary>
	/// Static, so it is shared by every manager: a snapshot taken on one bird can be restored on
	/// another.
	/// </summary>
	private static InventoryItem[] cachedEquipment = new InventoryItem[(int)BirdEquipment.BirdEquipSocket.COUNT];

	/// <summary>
	/// Records each slot's inventory item prefab, or null for an empty slot; a multi-socket item is
	/// recorded in each of its slots.
	/// </summary>
	public void InitEquipmentCache()
	{
		ClearEquipmentCache();

		for (int i = 0; i < currentEquipment.Length; i++ )
		{
			if ( currentEquipment[i] == null )
			{
				cachedEquipment[i] = null;
				continue;
			}

			cachedEquipment[i] = currentEquipment[i].Pickup.InventoryItemPrefab;
		}
	}

	/// <summary>
	/// Clears current equipment, then spawns from the cache the same way the load setter does. Once
	/// a multi-socket item is equipped its other slots are filled, so the null check stops it being
	/// spawned again; the cache itself is kept.
	/// </summary>
	public void RestoreEquipmentCache()
	{
		ClearEquipment();

		for (int i = 0; i < currentEquipment.Length; i++ )
		{
			if ( cachedEquipment[i] != null && currentEquipment[i] == null )
			{
			    PooledPrefab obj = cachedEquipment[i].PickupObject.GetComponent<PooledPrefab>();

				var parent = (i < sockets.Length && sockets[i]) 
					? sockets[i] 
					: defaultSocket;

                obj = PrefabPools.instance.GetInstance( obj, parent );
				BirdEquipment equip = obj.GetComponent<BirdEquipment>();
				equip.Pickup.CreateFromInventory();
				OnEquip( equip );
			}
		}
	}

	public void ClearEquipmentCache()
	{
		for (int i = 0; i < cachedEquipment.Length; i++)
		{
			cachedEquipment[i] = null;
		}
	}

	/// <summary>
	/// Compares by source prefab: each requested item's PooledPrefab is replaced by its MyPrefab
	/// when set, then must equal the MyPrefab of some equipped piece. An empty array returns true.
	/// </summary>
	public bool HasAllEquipment(BirdEquipment[] equips)
	{
		for (int i = 0; i < equips.Length; i++)
		{
			PooledPrefab pp = equips[i].PooledPrefab;
			if (pp.MyPrefab != null)
				pp = pp.MyPrefab;

			bool found = false;
			for (int j = 0; j < currentEquipment.Length; j++)
			{
				if (currentEquipment[j] != null &&
					pp == currentEquipment[j].PooledPrefab.MyPrefab)
				{
					found = true;
					break;
				}
			}
			if (!found)
			    return false;
		}

		return true;
	}

	public BirdEquipment GetEquipment( BirdEquipment.BirdEquipSocket socket )
	{
		return currentEquipment[(int)socket];
	}
}
