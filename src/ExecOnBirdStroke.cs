using UnityEngine;

public class ExecOnBirdStroke : GenericExecDispatcher
{
	[SerializeField]
	protected float minStrokeDuration = 0.5f;

	[SerializeField]
	protected float maxStrokeDuration = 2.75f;


	private bool _wasStroking;
	private float _strokeTimeAccum;


	protected void Update()
	{
		// Stroking while feeding does not count.
		bool isStroking = FlyingPetBrain.pet.StrokePet.stroking && ! FlyingPetBrain.pet.StrokePet.strokeFeeding;

		if ( isStroking )
		{
			_strokeTimeAccum += Time.deltaTime;

			// pet is being stroked for a long time - execute now
			if ( _strokeTimeAccum > maxStrokeDuration )
			{
				Execute();
				// Setting -1 instead of 0 adds about one frame to the next stroke before it can
				// fire.
				_strokeTimeAccum = -1;
			}
		}

		// pet has completed a stroke
		if ( ! isStroking && _wasStroking && _strokeTimeAccum > minStrokeDuration )
		{
			Execute();
			_strokeTimeAccum = -1;
		}

		_wasStroking = isStroking;
	}
}
