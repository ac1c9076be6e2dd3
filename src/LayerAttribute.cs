/*
 * Property attribute with no data; only its type marks a field.
 */
using System.Collections.Concurrent;
using UnityEngine;

public class LayerAttribute : PropertyAttribute
{
	public LayerAttribute()
	{
	}
}
