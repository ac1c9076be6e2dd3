using UnityEngine;

using System;
using System.Collections.Generic;

using DarkTonic.MasterAudio;
using ExtensionMethods;
using Rewired;
using Valve.VR;

#if DEBUG
using Debug = UnityEngine.Debug;
#else
using Debug = DebugStripped;
#endif


public class PlayerWhistle : PlayerPointingTool, IPetTarget
{
	private bool nearFace;

	[SerializeField]
	private FlyToTarget handLandingTarget;
	[SerializeField]
	private FlyToTarget handPrelandTarget;


	[SerializeField]
	private PlayerGrabObject grabHand;
	[SerializeField]
	private PlayerGrabObject thisGrabHand;

	[SerializeField]
	private Material nonGroundTargetMaterial;

	[SerializeField]
	protected LayerMask fuzzyBlockingLayers;

	public FlyToTarget HandLandingTarget { get { return handLandingTarget; } }

	[SerializeField]
	private float whistleTargetFuzzySelectAngle = 3.0f;
	[SerializeField]
	private float whistleTargetFuzzyDeselectAngle = 4.0f;

	public HandAnimator hand;

	[SerializeField]
	[MasterAudioProperty]
	protected string whistleSoundMA;

	[Space]
	[SerializeField]
	private PlayerToolHand otherHand;

	private static List<System.Object> whistleBlockers;

	private int callRequiredCount;

	private Vector3 currentForward;
	private Vector3 endPos;
	private bool isRaycastTargetHit;

	private WhistleTargetBase currentWhistleTarget;


	[SerializeField]
	private float lineMinWidthScale = 0.01f;
	private float lineInitialStartWidth;

	public static event System.Action OnWhistleAim;
	public static event System.Action OnWhistleAimStop;

	public static event System.Action<WhistleTargetBase> OnWhistleTarget;
	public static event System.Action OnWhistleBlow;

	public static bool IsAiming { get; private set; }

	private static float allowWhistleCountTime = 0;

	private bool applyingAdhesion;


	public float ignoreRange { get { return float.PositiveInfinity; } }

	public FlyingPetBrain.Priorities Priority { get { return FlyingPetBrain.Priorities.command; } }
	bool IPetTarget.AllowImmediateFixedTurn { get { return true; } }
	bool IPetTarget.AllowTurn { get { return true; } }
	Transform IPetTarget.transform { get { return LineEnd.transform; } }

	public float noticeRange { get { return float.PositiveInfinity; } }

	private const int MAXPOINTS = 50;

	private static bool unlocked
	{
		get { return PlayerInventory.instance.IsUnlocked( PlayerInventory.PlayerUnlocks.WHISTLE ); }
	}

	private static bool pointerUnlocked
	{
		get { return PlayerInventory.instance.IsUnlocked( PlayerInventory.PlayerUnlocks.POINTERWHISTLE ); }
	}

	protected override Transform sourceTransform
	{
		get
		{
			if( myHand.handHandler.IsMotionControls || Camera.main == null )
			{
				return startTransform;
			}

			return Camera.main.transform;
		}
	}

	public static int ExtraWhistleCount { get; private set; }

	private bool UseSwappedHands
	{
		get
		{
			return otherHand != null && Options.GetOption( Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS ) == 1;
		}
	}

	private PlayerToolHand activeHand
	{
		get
		{
			if( UseSwappedHands )
			{
				return otherHand;
			}

			return myHand;
		}
	}

	private Transform startTransform
	{
		get
		{
			if( UseSwappedHands )
			{
				return otherHand.transform;
			}

			return transform;
		}
	}

	protected void Awake()
	{
		PlayerWhistle.allowWhistleCountTime = 0.0f;

		whistleBlockers = new List<object>();

		lineInitialStartWidth = lineRenderer.startWidth;
	}

	public static void AddBlocker( System.Object source )
	{
		if( !whistleBlockers.Contains( source ) )
		{
			whistleBlockers.Add( source );
		}
	}

	public static void RemoveBlocker( System.Object source )
	{
		whistleBlockers.Remove( source );
	}

	public static bool Blocked
	{
		get { return whistleBlockers.Count > 0; }
	}

	public override void StopTool()
	{
	}


	[ContextMenu( "Fly To Hand" )]
	protected void RequestFlyToHand()
	{
		if( FlyingPetBrain.pet != null )
		{
			if (VRModeManager.instance.GamepadMode)
				hand.whistle = true;

			if ( grabHand.HeldObject != null && !grabHand.HeldObject.BlockHandRaise && grabHand.HeldObject.GetComponent<PeckTarget>() )
			{
				if ( BirdPickupObjectArea.instance.InArea( grabHand.HeldObject.transform.position ) || ( VRModeManager.instance.GamepadMode && PlayerToolHand.rightHand.handHandler.BirdInteract ) )
				{
					FlyToTargetItem toItem = grabHand.HeldObject.GetComponent<FlyToTargetItem>();
					if ( toItem == null )
					{
						toItem = grabHand.HeldObject.gameObject.AddComponent<FlyToTargetItem>();
						toItem.circleRadius = 8.0f;
						toItem.extraTargetHeight = 10.0f;
						toItem.reachTolerance = 0.1f;
					}

					toItem.circle = false;

					toItem.requestedInHand = true;
					FlyingPetBrain.pet.RequestFlyToTarget( toItem );

					return;
				}
			}
			else if ( grabHand.HeldObject == null && PlayerToolHand.rightHand.CurrentTool is PlayerGrabObject && FlyingPetBrain.pet.HeldObject != null && FlyingPetBrain.pet.HeldObject.GetComponent<BirdDroppableObject>() != null )
			{
				if ( BirdPickupObjectArea.instance.InArea( DropTargetHand.instance.transform.position ) || ( VRModeManager.instance.GamepadMode && PlayerToolHand.rightHand.handHandler.BirdInteract ) )
				{
					FlyingPetBrain.pet.RequestFlyToTarget( DropTargetHand.instance.FlyTarget );

					return;
				}
			}

			FlyStats stats = FlyingPetBrain.pet.flyTo.Stats;
			Vector3 delta = ( handPrelandTarget.transform.position - handLandingTarget.transform.position );
			float dist = delta.magnitude;
			delta /= dist;

			Ray ray = new Ray( handLandingTarget.transform.position, delta );
			if( FlyingPetBrain.pet.flyTo.target == handLandingTarget || ( stats.WobbleChangeTime > 0.0f || Physics.SphereCast( ray, stats.obstacleCastRadius, dist, stats.obstacleLayers, QueryTriggerInteraction.Ignore ) ) )
			{
				FlyingPetBrain.pet.RequestFlyToHand( handLandingTarget );
			}
			else
			{
				FlyingPetBrain.pet.RequestFlyToHand( handPrelandTarget );
			}
		}
	}

	private bool FlyToHandReady
	{
		get { return nearFace || !myHand.handHandler.IsMotionControls; }
	}

	private Vector3 Bezier3( Vector3 p0, Vector3 p1, Vector3 p2, float t )
	{
		return Vector3.Lerp( Vector3.Lerp( p0, p1, t ), Vector3.Lerp( p1, p2, t ), t );
	}

	private Vector3[] points = new Vector3[MAXPOINTS];

	private void UpdateLineRenderer( Vector3 forward, Vector3 start, Vector3 end )
	{
		if( !lineRenderer.enabled )
		{
			return;
		}

		Vector3 deltaPos = end - start;
		Vector3 deltaNormPos = deltaPos.normalized;

		float dist = deltaPos.magnitude;
		forward = forward.normalized;

		int numPoints = Mathf.Clamp( ( int )( dist * 3 ) + 1, 2, MAXPOINTS );
		int lastPointIndex = ( numPoints - 1 );

		points[0] = start;
		points[lastPointIndex] = end;

		Vector3 midPoint = start + ( ( forward * dist ) / 2.0f );
		for( int i = 1; i < lastPointIndex; i++ )
		{
			float t = ( float )( i ) / ( float )( lastPointIndex );
			points[i] = Bezier3( start, midPoint, end, t );
		}

		if( isRaycastTargetHit )
		{
			lineRenderer.startWidth = lineInitialStartWidth;
		}
		else
		{
			lineRenderer.startWidth = lineInitialStartWidth * Mathf.Lerp( 1.0f, lineMinWidthScale, ( 1.0f - Vector3.Dot( forward, deltaNormPos ) ) / ( 1.0f - Mathf.Cos( whistleTargetFuzzyDeselectAngle * Mathf.Deg2Rad ) ) );
		}

		lineRenderer.useWorldSpace = true;
		lineRenderer.positionCount = numPoints;
		lineRenderer.SetPositions( points );
	}

	protected void Update()
	{
		var isLandedOnHand = FlyingPetBrain.pet != null && FlyingPetBrain.pet.LandedOnHand;

		if( isLandedOnHand && activeHand.handHandler.LaunchBirdDown && Camera.main != null && TimeManager.instance.timeScale != 0 && PlayerInventoryUI.instance.IsRootOpen == false )
		{
			FlyingPetBrain.pet.OnHandLaunch( Camera.main.transform.forward.Flatten( 0.0f ), null );
		}

		if (nearFace || (!activeHand.handHandler.CommandBird && !activeHand.handHandler.CommandBirdPreview) || Blocked || !pointerUnlocked)
		{
			if (lineRenderer.enabled)
			{
				if ( OnWhistleAimStop != null )
				{
					OnWhistleAimStop();
				}

				IsAiming = false;

				if (currentWhistleTarget != null)
				{ 
					currentWhistleTarget.OnWhistleAimAway(); 
				}
			}

			TurnOffLine();

			if( applyingAdhesion )
			{
				applyingAdhesion = false;
				GamepadLook.RemoveAdhesionObject( this );
			}

			if( FlyingPetBrain.pet )
			{
				FlyingPetBrain.pet.RemoveInterestObject( this );
			}
		}
		else if( activeHand.handHandler.CommandBird || activeHand.handHandler.CommandBirdPreview )
		{
			if( !lineRenderer.enabled )
			{
				if( OnWhistleAim != null )
				{
					OnWhistleAim();
				}

				IsAiming = true;
			}

			EyeCursor.visible = true;

			TurnOnLine();

			if( FlyingPetBrain.pet )
			{
				FlyingPetBrain.pet.AddInterestObject( this );
			}
		}

		if( ( FlyToHandReady && myHand.handHandler.CallBirdDown || myHand.handHandler.CallBirdForcedDown ) && !Blocked && !isLandedOnHand && unlocked )
		{
			if (callRequiredCount >= 0)
			{
				WhistleTargetBase.ClearCurrentWhistleTarget();
				RequestFlyToHand();
			}
			else
			{
				callRequiredCount++;
			}

			InternalOnWhistleBlow();
			MasterAudio.PlaySound3DAtVector3( whistleSoundMA, transform.position );
		}
		else if( !nearFace && activeHand.handHandler.CommandBirdUp && !Blocked && pointerUnlocked )
		{
			if( callRequiredCount >= 0 )
			{
				if( currentWhistleTarget != null )
				{
					currentWhistleTarget.OnWhistleBlow();
					currentWhistleTarget = null;
				}
				else if( FlyingPetBrain.pet != null )
				{
					WhistleTargetBase.ClearCurrentWhistleTarget();

					RaycastHit hit;
					if ( FlyingPetBrain.pet && GetCurrentHit( out hit ) )
					{
						FlyingPetBrain.pet.RequestCircleOver( hit.point );
					}
				}
			}
			else
			{
				MasterAudio.PlaySound3DAtVector3( whistleSoundMA, transform.position );
			}

			InternalOnWhistleBlow();
		}

		base.Update();


		if( lineRenderer.enabled )
		{
			WhistleTargetBase previousWhistleTarget = currentWhistleTarget;
			bool keepLastTargetFuzzy = false;

			currentWhistleTarget = null;
			endPos = ( sourceTransform.position + ( sourceTransform.forward * MaxRange ) );
			isRaycastTargetHit = false;


			RaycastHit hit;
			if( GetCurrentHit( out hit ) )
			{
				WhistleTargetBase whistleTarget = hit.transform.GetComponent<WhistleTargetBase>();
				if( whistleTarget != null && whistleTarget.IsValidTarget )
				{
					currentWhistleTarget = whistleTarget;
					endPos = hit.point;
					isRaycastTargetHit = true;
				}
			}


			currentForward = ( endPos - startTransform.position ).normalized;
	
			if( currentWhistleTarget == null )
			{
				float leastSqrAngle = float.PositiveInfinity;
				foreach( WhistleTargetBase whistleTarget in WhistleTargetBase.allWhistleTargets )
				{
					if( !whistleTarget.IsValidTarget )
					{
						continue;
					}

					Vector3 delta = ( whistleTarget.position - sourceTransform.position );
					if( delta.magnitude > MaxRange )
					{
						continue;
					}

					float angle = Vector3.Angle( delta, sourceTransform.forward );

					if( ( whistleTarget == previousWhistleTarget ) && ( angle < Mathf.Max( whistleTargetFuzzyDeselectAngle, whistleTargetFuzzySelectAngle ) ) )
					{
						if( Physics.Raycast( sourceTransform.position, delta, out hit, delta.magnitude, fuzzyBlockingLayers.value ) &&
							( hit.collider.gameObject != whistleTarget.gameObject ) )
						{
							continue;
						}

						keepLastTargetFuzzy = true;
					}

					if( angle > whistleTargetFuzzySelectAngle )
					{
						continue;
					}

					float sqrAngle = ( angle * angle );
					if( sqrAngle > leastSqrAngle )
					{
						continue;
					}

					if( Physics.Raycast( sourceTransform.position, delta, out hit, delta.magnitude, fuzzyBlockingLayers.value ) &&
						( hit.collider.gameObject != whistleTarget.gameObject ) )
					{
						continue;
					}

					leastSqrAngle = sqrAngle;
					currentWhistleTarget = whistleTarget;
				}
			}

			if ((currentWhistleTarget == null) && keepLastTargetFuzzy)
			{
				currentWhistleTarget = previousWhistleTarget;
			}

			if( currentWhistleTarget != previousWhistleTarget )
			{
				if( OnWhistleTarget != null )
				{
					OnWhistleTarget( currentWhistleTarget );
				}

				if( currentWhistleTarget != null )
				{
					currentWhistleTarget.OnWhistleAimAt();
				}

				if (previousWhistleTarget != null)
				{
					previousWhistleTarget.OnWhistleAimAway();
				}
			}

			if( currentWhistleTarget != null )
			{
				endPos = currentWhistleTarget.position;

				lineRenderer.sharedMaterial = nonGroundTargetMaterial;

				if( !applyingAdhesion )
				{
					applyingAdhesion = true;
					GamepadLook.AddAdhesionObject( this );
				}
			}
		}

		if( currentWhistleTarget == null && applyingAdhesion )
		{
			applyingAdhesion = false;
			GamepadLook.RemoveAdhesionObject( this );
		}

		if( nearFace )
		{
			if( isLandedOnHand || !unlocked )
			{
				LeaveFace();
			}
		}
	}

	protected void LateUpdate()
	{
		UpdateLineRenderer( currentForward, startTransform.position, endPos );
	}

	protected void OnTriggerEnter( Collider coll )
	{
		if( !FlyingPetBrain.pet )
		{
			return;
		}

		if (VRModeManager.instance.GamepadMode)
			return;

		PlayerWhistleFaceTrigger faceTrigger = coll.GetComponent<PlayerWhistleFaceTrigger>();
		if( faceTrigger && ( FlyingPetBrain.pet.LandedAt != handLandingTarget.transform ) && unlocked )
		{
			nearFace = true;

			hand.whistle = true;
			if (myHand.handHandler.CallBird && !Blocked && !FlyingPetBrain.pet.LandedOnHand && unlocked && !thisGrabHand.HeldObject)
			{
				WhistleTargetBase.ClearCurrentWhistleTarget();

				RequestFlyToHand();
				InternalOnWhistleBlow();
				MasterAudio.PlaySound3DAtVector3(whistleSoundMA, transform.position);
			}
		}
	}

	protected void OnTriggerExit( Collider coll )
	{
		PlayerWhistleFaceTrigger faceTrigger = coll.GetComponent<PlayerWhistleFaceTrigger>();
		if( faceTrigger )
		{
			LeaveFace();
		}
	}

	protected void LeaveFace()
	{
		nearFace = false;
		if (!VRModeManager.instance.GamepadMode)
			hand.whistle = false;
	}

	protected void SetCallRequiredCount( int count )
	{
		this.callRequiredCount = -count;
	}

	protected void ResetExtraWhistleCount()
	{
		ExtraWhistleCount = 0;
	}

	protected static void InternalOnWhistleBlow()
	{
		if (Time.timeSinceLevelLoad >= allowWhistleCountTime)
		{
			ExtraWhistleCount++;
		}

		if( OnWhistleBlow != null )
		{
			OnWhistleBlow();
		}
	}

	protected void SuppressWhistleCount( float duration )
	{
		allowWhistleCountTime = Time.timeSinceLevelLoad + duration;
	}
}
