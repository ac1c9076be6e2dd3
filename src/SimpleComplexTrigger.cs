/*
 * Merges several child trigger volumes into a single enter/exit pair for up to two handlers. Only
 * one collider is tracked at a time, and each child index owns one bit of childMask, so indices
 * run from 0 to 31.
 */
using UnityEngine;

public class SimpleComplexTrigger : MonoBehaviour
{
	[SerializeField]
	[InterfaceReference(typeof(ISimpleComplexTriggerHandler))]
	protected Object handler;

	[SerializeField]
	[InterfaceReference(typeof(ISimpleComplexTriggerHandler))]
	protected Object handler2;

	private int childMask;

	private Collider currentCollider;

	private ISimpleComplexTriggerHandler _handler;

	private ISimpleComplexTriggerHandler _handler2;

	protected void Awake()
	{
		_handler = handler as ISimpleComplexTriggerHandler;
		if (handler2 != null)
		{
			_handler2 = handler2 as ISimpleComplexTriggerHandler;
			handler2 = null;
		}
		handler = null;
	}

	public void ChildTriggerEnter(int index, Collider coll)
	{
		// Enter fires only while no child is occupied. Example: collider A enters children 0 and
		// 2, giving mask 5; leaving 0 gives 4, and leaving 2 gives 0 and fires exit.
		if (childMask == 0)
		{
			currentCollider = coll;
			_handler.OnSCTriggerEnter(coll);
			if (_handler2 != null)
			{
				_handler2.OnSCTriggerEnter(coll);
			}
		}
		if (coll == currentCollider)
		{
			childMask |= 1 << index;
		}
	}

	public void ChildTriggerExit(int index, Collider coll)
	{
		if (!(coll != currentCollider) && childMask != 0)
		{
			childMask &= ~(1 << index);
			if (childMask == 0)
			{
				currentCollider = null;
				_handler.OnSCTriggerExit(coll);
				if (_handler2 != null)
				{
					_handler2.OnSCTriggerExit(coll);
				}
			}
		}
	}
}
