/*
 * A variant that, when eaten, executes each resolvable GenericEventDispatcher in eatEvents before
 * the base destroy.
 */
using GlobalReference;
using UnityEngine;

public class PlayerEatableObjectRemoteEvents : PlayerEatableObject
{
	[SerializeField]
	[GlobalReferenceFieldType(typeof(GenericEventDispatcher), true)]
	protected GlobalReferenceField[] eatEvents;

	protected override void EatObject()
	{
		eating = true;
		// A null array or unresolved references are skipped, so eating still proceeds.
		if (eatEvents != null)
		{
			for (int i = 0; i < eatEvents.Length; i++)
			{
				GenericEventDispatcher genericEventDispatcher = eatEvents[i].Get<GenericEventDispatcher>();
				if (genericEventDispatcher != null)
				{
					genericEventDispatcher.Execute();
				}
			}
		}
		base.EatObject();
	}
}
