/*
 * Lets an object block the whistle. StartBlock registers it once with PlayerWhistle, and
 * StopBlock, disabling or destroying removes it. The added flag keeps adds and removes balanced.
 */
using UnityEngine;



public class PlayerWhistleBlocker : MonoBehaviour
{
	private bool added;

	protected void OnDestroy()
	{
		if( added )
		{
			PlayerWhistle.RemoveBlocker( this );
			added = false;
		}
	}

	protected void OnDisable()
	{
		if( added )
		{
			PlayerWhistle.RemoveBlocker( this );
			added = false;
		}
	}

	public void StartBlock()
	{
		if( !added )
		{
			PlayerWhistle.AddBlocker( this );
			added = true;
		}
	}

	public void StopBlock()
	{
		if( added )
		{
			PlayerWhistle.RemoveBlocker( this );
			added = false;
		}
	}
}
