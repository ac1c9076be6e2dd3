/*
 * Global registry that pairs track names with scene objects, so timelines can find their bindings
 * at runtime. AddObject appends a pair, allowing duplicates, and raises OnAddedObject.
 * RemoveObject drops every pair that matches both name and object. FindTrack returns the object of
 * the first pair with the given name, or null.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ExtensionMethods;

public class TimelineBindManager
{
	struct TimelineBindInfo
	{
		public UnityEngine.Object boundObject;
		public string trackName;

        public TimelineBindInfo(string trackName, UnityEngine.Object boundObject)
        {
			this.boundObject = boundObject;
			this.trackName = trackName;
		}
	}

	public static readonly TimelineBindManager instance = new TimelineBindManager();
	
	private List<TimelineBindInfo> bindInfos;
	
	private TimelineBindManager()
	{
		bindInfos = new List<TimelineBindInfo>(64);
	}
	
    /// <summary>
    /// Raised after each add, with the same name and object.
    /// </summary>
    public static event Action<string, UnityEngine.Object> OnAddedObject;

	public static void AddObject(string trackName, UnityEngine.Object boundObject)
	{
		TimelineBindManager.instance.bindInfos.Add(new TimelineBindInfo(trackName, boundObject));
        if(OnAddedObject != null)
			OnAddedObject(trackName, boundObject);
	}
	
	public static void RemoveObject(string trackName, UnityEngine.Object boundObject)
	{
		// Walks from the end so that removing entry i never skips an entry still to be checked.
		for(int i = TimelineBindManager.instance.bindInfos.Count-1; i >= 0; i--)
		{
			if(TimelineBindManager.instance.bindInfos[i].boundObject == boundObject && TimelineBindManager.instance.bindInfos[i].trackName == trackName)
			{
				TimelineBindManager.instance.bindInfos.RemoveSwapAt(i);
			}
		}
	}

    public static UnityEngine.Object FindTrack(string trackName)
    {
		for(int i = 0; i < TimelineBindManager.instance.bindInfos.Count; i++)
		{
			if(TimelineBindManager.instance.bindInfos[i].trackName == trackName)
			{
				return TimelineBindManager.instance.bindInfos[i].boundObject;
			}
		}
        return null;
    }
}
