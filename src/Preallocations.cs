using System;
using System.Collections.Generic;
using UnityEngine;

//Structure
public static class Preallocations
{
	/// <summary>
	/// Used only for Physics.SphereCastNonAlloc
	/// </summary>
	public static Collider[] colliderArray = new Collider[16];

	/// <summary>
	/// Used only for RayCastNonAlloc
	/// </summary>
	public static RaycastHit[] raycastHitArray = new RaycastHit[16];

	/// <summary>
	/// Used only for Collider.GetComponents
	/// </summary>
	public static List<GameObject> gameObjectList = new List<GameObject>(32);

	/// <summary>
	/// String buffer of size 256
	/// </summary>
	public static StringFast stringFast256 = new StringFast(256, true);

	/// <summary>
	/// Cached once so coroutines can yield it every frame without allocating a new
	/// WaitForEndOfFrame.
	/// </summary>
	public readonly static YieldInstruction EndOfFrame = new WaitForEndOfFrame();
}
