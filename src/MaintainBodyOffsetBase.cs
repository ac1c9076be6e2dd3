/*
 * Base for followers that move themselves in OnMove.
 */
using UnityEngine;

public abstract class MaintainBodyOffsetBase : MonoBehaviour
{
	public abstract void OnMove();
}
