/*
 * A PropertyAttribute for sound-name fields; its constructor keeps none of the types passed.
 */
using System;
using UnityEngine;

public class MasterAudioPropertyAttribute : PropertyAttribute
{
	public MasterAudioPropertyAttribute(params Type[] types)
	{
	}
}
