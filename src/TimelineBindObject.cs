/*
 * Registers its object under its track name with TimelineBindManager. Without onlyWhenEnabled this
 * happens once in Awake; with it, the object is added on each enable and removed on each disable.
 * OnDestroy removes it in both cases. Because of ExecuteInEditMode, this also happens in the
 * editor.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class TimelineBindObject : MonoBehaviour
{
	[SerializeField]
	protected UnityEngine.Object boundObject;

	[SerializeField]
	protected string trackName;
	
	[SerializeField]
	protected bool onlyWhenEnabled;

	public UnityEngine.Object BoundObject
	{
		get { return boundObject; }
	}

	public string TrackName
	{
		get { return trackName; }
	}

	public void Awake()
	{
		if(!onlyWhenEnabled)
		{
			TimelineBindManager.AddObject(TrackName, BoundObject);
		}
	}
	
	public void OnEnable()
	{
		if(onlyWhenEnabled)
		{
			TimelineBindManager.AddObject(TrackName, BoundObject);
		}
	}

	public void OnDisable()
	{
		if(onlyWhenEnabled)
		{
			TimelineBindManager.RemoveObject(TrackName, BoundObject);
		}
	}
	
	public void OnDestroy()
	{
		TimelineBindManager.RemoveObject(TrackName, BoundObject);
	}
}
