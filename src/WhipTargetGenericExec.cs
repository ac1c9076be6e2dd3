/*
 * Whip target that runs arrays of IExec objects set in the inspector for impact, any-direction
 * pull and release. Each list runs in order and skips empty slots. An optional interactive hint is
 * shown only while the whip unlock is held. That is tracked through PlayerInventory's unlock event
 * between OnEnable and OnDisable. The hint is hidden on impact or pull and shown again on release.
 */
using UnityEngine;

public class WhipTargetGenericExec : MonoBehaviour, IWhipTarget {
	protected enum WhipWeightTypes {
		Cruft,
		Pickup,
		Enemy,
	}

	[SerializeField] protected GetPooledPrefabBase whipHint;
	[SerializeField] protected InteractiveHint myInteractiveHint;
	[SerializeField] protected WhipWeightTypes priorityWeightType = WhipWeightTypes.Pickup;

	[SerializeField, InterfaceReference(typeof(IExec))]
	protected Object[] OnImpact;
	[SerializeField, InterfaceReference(typeof(IExec))]
	protected Object[] OnRelease;
	[SerializeField, InterfaceReference(typeof(IExec))]
	protected Object[] OnPullAny;
	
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
	/// The delegate is stored once so the same instance is both added and removed, and it stays
	/// null when there is no hint.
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
			// Disabling sets the hint object inactive directly rather than calling Deactivate.
			myInteractiveHint.gameObject.SetActive(false);
			PlayerInventory.instance.OnUnlockChange -= OnUnlockChangeAction;
		}
		PlayerToolWhip.RemoveWhipTarget(this);
	}
	
	void IWhipTarget.DoImpact(PlayerToolWhip whip) {
		if(myInteractiveHint != null)
			myInteractiveHint.Deactivate();
		for(int i = 0; i < OnImpact.Length; i++) {
			if(OnImpact[i] != null)
				(OnImpact[i] as IExec).Execute();
		}
	}

	void IWhipTarget.DoWhipPull(PlayerToolWhip.WhipPullDirection directionType, Vector3 direction) {
		WhipPullInternal();
	}
	
	protected virtual void WhipPullInternal() {
		if(myInteractiveHint != null)
			myInteractiveHint.Deactivate();
		for(int i = 0; i < OnPullAny.Length; i++) {
			if(OnPullAny[i] != null)
				(OnPullAny[i] as IExec).Execute();
		}
	}
	
	void IWhipTarget.Release() {
		if(myInteractiveHint != null)
			myInteractiveHint.Activate();
		for(int i = 0; i < OnRelease.Length; i++) {
			if(OnRelease[i] != null)
				(OnRelease[i] as IExec).Execute();
		}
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
