/*
 * Central per-frame dispatcher. Other code registers callbacks for Update, LateUpdate or a
 * separately invoked pre-late phase, and gets back an UpdateHandle for removing them later.
 * One-shot callbacks can also be added; each runs once on the next Update. Every callback runs
 * inside its own try/catch, so an exception is logged and the rest still run. Removals requested
 * while a list is being walked are queued and applied after the walk.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using ExtensionMethods;


public class Updater : MonoBehaviour
{
	private static Updater _instance;
	
	public static Updater instance
	{
		get
		{
			// Created lazily, only in play mode, and kept across scene loads. Outside play mode
			// the stored instance is returned as is, which may be null.
			if(_instance == null && Application.isPlaying)
			{
				GameObject go = new GameObject(typeof(Updater).Name, typeof(Updater));
				_instance = go.GetComponent<Updater>();
				DontDestroyOnLoad(go);
			}
			return _instance;
		}
	}

	public struct UpdateHandle
	{
		/// <summary>
		/// Handles count up from 1 across all three lists, so 0 marks an invalid or default handle.
		/// For example, a first AddUpdate returns 1 and a following AddLateUpdate returns 2.
		/// </summary>
		public int value;
		
		public UpdateHandle(int val)
		{
			value = val;
		}

		public bool IsValid
		{
			get
			{
				return value != 0;
			}
		}

		public void Invalidate()
		{
			value = 0;
		}
	}
	
	/// <summary>
	/// Set by RemoveCurrentUpdate and consumed right after the running callback returns, so only
	/// that callback is removed.
	/// </summary>
	private bool removeCurrentUpdate;
	private bool updating;
	private int handleIndex = 1;
	private List<KeyValuePair<int, Action>> UpdateList = new List<KeyValuePair<int, Action>>();
	private List<int> RemoveUpdateList = new List<int>();
	private List<Action> OnSingleUpdate = new List<Action>();
	private List<Action> OnSingleUpdateWorking = new List<Action>();
	
	public UpdateHandle AddUpdate(Action act)
	{
		var handle = handleIndex++;
		UpdateList.Add(new KeyValuePair<int, Action>(handle, act));
		return new UpdateHandle(handle);
	}

	private void RemoveUpdateInternal(int handle)
	{
		for(int i = 0; i < UpdateList.Count; i++)
		{
			if(UpdateList[i].Key == handle)
			{
				UpdateList.RemoveSwapAt(i);
			}
		}
	}
	
	public void RemoveUpdate(UpdateHandle handle)
	{
		if(!handle.IsValid)
			return;

		// Cannot remove during update, convert to a delayed remove operation
		if(!updating)
			RemoveUpdateInternal(handle.value);
		else
			RemoveUpdateList.Add(handle.value);
	}
	
	public void RemoveCurrentUpdate()
	{
		// Outside an Update or LateUpdate walk, the request is dropped.
		if(updating || lateUpdating)
			removeCurrentUpdate = true;
	}

	public void AddSingleUpdate(Action update)
	{
		OnSingleUpdate.Add(update);
	}

	protected void Update()
	{
		updating = true;

		// work with a different array so that we can keep using the existing one without locking
		var wB = OnSingleUpdateWorking;
		// Swapping buffers sends one-shot callbacks added during these calls into the fresh list.
		// They wait for the next frame instead of growing this loop.
		OnSingleUpdateWorking = OnSingleUpdate;
		OnSingleUpdate = wB;
		
		for(int j = 0; j < OnSingleUpdateWorking.Count; j++)
		{
			try
			{
				OnSingleUpdateWorking[j]();
			}
			catch(Exception exc)
			{
				Debug.LogException(exc);
			}
		}
		
		OnSingleUpdateWorking.Clear();
		
		// Walks from the end so that removing the current entry does not disturb entries still to
		// run. With no removals, the most recently added callback runs first.
		for(int i = UpdateList.Count - 1; i >= 0; i--)
		{
			try
			{
				UpdateList[i].Value();
			}
			catch(Exception exc)
			{
				Debug.LogException(exc);
			}
			if(removeCurrentUpdate)
			{
				UpdateList.RemoveSwapAt(i);
				removeCurrentUpdate = false;
			}
		}
		for(int i = 0; i < RemoveUpdateList.Count; i++)
		{
			RemoveUpdateInternal(RemoveUpdateList[i]);
		}
		RemoveUpdateList.Clear();
		updating = false;
	}

	
	private List<KeyValuePair<int, Action>> PreLateUpdateList = new List<KeyValuePair<int, Action>>();
	private List<int> RemovePreLateUpdateList = new List<int>();

	private bool preLateUpdating;
	private bool lateUpdating;
	
	/// <summary>
	/// Static and not a Unity message, so this phase runs only when other code calls it.
	/// </summary>
	public static void PreLateUpdate()
	{
		if(instance != null)
			_instance.PreLateUpdateInternal();
	}
	
	private void PreLateUpdateInternal()
	{
		preLateUpdating = true;
		
		for(int i = PreLateUpdateList.Count-1; i >= 0; i--)
		{
			try
			{
				PreLateUpdateList[i].Value();
			}
			catch(Exception exc)
			{
				Debug.LogException(exc);
			}
		}
		for(int i = 0; i < RemovePreLateUpdateList.Count; i++)
		{
			RemovePreLateUpdateInternal(RemovePreLateUpdateList[i]);
		}
		RemovePreLateUpdateList.Clear();

		preLateUpdating = false;
	}
	
	public UpdateHandle AddPreLateUpdate(Action act)
	{
		var handle = handleIndex++;
		PreLateUpdateList.Add(new KeyValuePair<int, Action>(handle, act));
		return new UpdateHandle(handle);
	}

	private void RemovePreLateUpdateInternal(int handle)
	{
		for(int i = 0; i < PreLateUpdateList.Count; i++)
		{
			if(PreLateUpdateList[i].Key == handle)
			{
				PreLateUpdateList.RemoveSwapAt(i);
			}
		}
	}
	
	public void RemovePreLateUpdate(UpdateHandle handle)
	{
		// Cannot remove during update, convert to a delayed remove operation
		if(!preLateUpdating)
			RemovePreLateUpdateInternal(handle.value);
		else
			RemovePreLateUpdateList.Add(handle.value);
	}
	
	private void LateUpdate()
	{
		lateUpdating = true;
		
		for(int i = LateUpdateList.Count-1; i >= 0; i--)
		{
			try
			{
				LateUpdateList[i].Value();
			}
			catch(Exception exc)
			{
				Debug.LogException(exc);
			}
			if(removeCurrentUpdate)
			{
				LateUpdateList.RemoveSwapAt(i);
				removeCurrentUpdate = false;
			}
		}
		for(int i = 0; i < RemoveLateUpdateList.Count; i++)
		{
			RemoveLateUpdateInternal(RemoveLateUpdateList[i]);
		}
		RemoveLateUpdateList.Clear();

		lateUpdating = false;
	}
	
	
	private List<KeyValuePair<int, Action>> LateUpdateList = new List<KeyValuePair<int, Action>>();
	private List<int> RemoveLateUpdateList = new List<int>();
	
	public UpdateHandle AddLateUpdate(Action act)
	{
		var handle = handleIndex++;
		LateUpdateList.Add(new KeyValuePair<int, Action>(handle, act));
		return new UpdateHandle(handle);
	}

	private void RemoveLateUpdateInternal(int handle)
	{
		for(int i = 0; i < LateUpdateList.Count; i++)
		{
			if(LateUpdateList[i].Key == handle)
			{
				LateUpdateList.RemoveSwapAt(i);
			}
		}
	}
	
	public void RemoveLateUpdate(UpdateHandle handle)
	{
		// Cannot remove during update, convert to a delayed remove operation
		if(!lateUpdating)
			RemoveLateUpdateInternal(handle.value);
		else
			RemoveLateUpdateList.Add(handle.value);
	}
}
