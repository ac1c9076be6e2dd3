/*
 * Whip target that exposes impact, any-direction pull and release as UnityEvents. An optional
 * interactive hint is shown only while the whip unlock is held. OnEnable registers with
 * PlayerToolWhip and subscribes to unlock changes, and OnDisable undoes both. Impact and pull hide
 * the hint and release shows it again. WhipPullInternal is the virtual step that subclasses
 * extend.
 */
using UnityEngine;
using UnityEngine.Events;

public class WhipTargetGenericEvents : MonoBehaviour, IWhipTarget {
	protected enum WhipWeightTypes {
		Cruft,
		Pickup,
		Enemy,
	}

	[SerializeField] protected GetPooledPrefabBase whipHint;
	[SerializeField] protected InteractiveHint myInteractiveHint;
	[SerializeField] protected WhipWeightTypes priorityWeightType = WhipWeightTypes.Pickup;

	public UnityEvent OnImpact;
	public UnityEvent OnRelease;
	public UnityEvent OnPullAny;
	
	protected System.Action OnUnlockChangeAction;

	GameObject IWhipTarget.go => gameObject;
	Vector3 IWhipTarget.position => transform.position;
	/// <summary>
	/// The priority weight depends on the type: Pickup gives 0.75, Cruft gives 0.5, and Enemy or
	/// any other value gives 1.
	/// </summary>
	float IWhipTarget.weight {
		get {
			switch(priorityWeightType) {
				case WhipWeightTypes.Pickup:
					return .75f;

				case WhipWeightTypes.Cruft:
					return .5f;

				case WhipWeightTypes.Enemy:
				default:
					return 1;
			}
		}
	}
	
	private void OnUnlockChange() {
		myInteractiveHint.gameObject.SetActive(PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHIP));
	}

	/// <summary>
	/// The delegate is stored once so the same instance is both added and removed. With no hint it
	/// stays null and is never subscribed.
	/// </summary>
	private void Awake() {
		if (myInteractiveHint != null) {
			OnUnlockChangeAction = OnUnlockChange;
		}
	}

	protected void OnEnable() {
		PlayerToolWhip.AddWhipTarget(this);
		if (myInteractiveHint != null) {
			myInteractiveHint.gameObject.SetActive(PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHIP));
			PlayerInventory.instance.OnUnlockChange += OnUnlockChangeAction;
		}
	}
	
	protected void OnDisable() {
		if(myInteractiveHint != null) {
			myInteractiveHint.Deactivate();
			PlayerInventory.instance.OnUnlockChange -= OnUnlockChangeAction;
		}
		PlayerToolWhip.RemoveWhipTarget(this);
	}
	
	void IWhipTarget.DoImpact(PlayerToolWhip whip) {
		if(myInteractiveHint != null)
			myInteractiveHint.Deactivate();
		if(OnImpact != null)
			OnImpact.Invoke();
	}

	void IWhipTarget.DoWhipPull(PlayerToolWhip.WhipPullDirection directionType, Vector3 direction) {
		WhipPullInternal();
	}
	
	protected virtual void WhipPullInternal() {
		if(myInteractiveHint != null)
			myInteractiveHint.Deactivate();
		if(OnPullAny != null)
			OnPullAny.Invoke();
	}
	
	void IWhipTarget.Release() {
		if(myInteractiveHint != null)
			myInteractiveHint.Activate();
		if(OnRelease != null)
			OnRelease.Invoke();
	}

	/// <summary>
	/// Showing activates the hint object and enables its component. Hiding only disables the
	/// component and leaves the object active.
	/// </summary>
	void IWhipTarget.EnableWhipHint(bool show) {
		if(whipHint != null) {
			if(show) {
				whipHint.gameObject.SetActive(show);
			}
			whipHint.enabled = show;
		}
	}

	PlayerToolWhip.WhipPullDirection IWhipTarget.AutoWhipDirection => PlayerToolWhip.WhipPullDirection.Back;
}
