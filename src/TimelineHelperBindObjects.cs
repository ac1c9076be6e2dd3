/*
 * Fills a director's empty track bindings from TimelineBindManager by matching each output's
 * stream name to a registered track name. Check binds what it can, disables the component and
 * reports whether every output is now bound. While some outputs remain unbound, OnAddedObject
 * binds matching ones as new objects are registered.
 */
using UnityEngine;
using System;
using UnityEngine.Playables;

[ExecuteInEditMode]
public class TimelineHelperBindObjects : MonoBehaviour
{
	[SerializeField]
	protected PlayableDirector director;
	
	protected void Awake()
	{
		if(!Check())
		{
	        TimelineBindManager.OnAddedObject += OnAddedObject;
		}
	}
	
	protected bool Check()
	{
		if(director == null)
			return true;

		var playableDirector = director.playableAsset;
		bool missing = false;
		foreach(var output in playableDirector.outputs)
    	{
			var od = director.GetGenericBinding(output.sourceObject);
			if(od == null)
			{
				var track = TimelineBindManager.FindTrack(output.streamName);
				if(track != null)
				{
					director.SetGenericBinding(output.sourceObject, track);
				}
				else
				{
					missing = true;
				}
			}
		}
		enabled = false;

		// Once nothing is missing, the listener is no longer needed.
		if(!missing)
		    TimelineBindManager.OnAddedObject -= OnAddedObject;
		return !missing;
	}
	
    protected void OnAddedObject(string trackName, UnityEngine.Object obj)
    {
		if(director == null)
			return;

		var playableDirector = director.playableAsset;
		foreach(var output in playableDirector.outputs)
    	{
			if(output.streamName == trackName && director.GetGenericBinding(output.sourceObject) == null)
			{
				director.SetGenericBinding(output.sourceObject, obj);
    		}
		}
	}

	protected void Update()
	{
		if(!Check())
		{
	        TimelineBindManager.OnAddedObject += OnAddedObject;
		}
	}
}
