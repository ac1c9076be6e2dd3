/*
 * Whip target that shows feedback objects. It registers with PlayerToolWhip while enabled, and
 * activates impact on a hit and the one object matching each pull direction, skipping unassigned
 * slots. Release and hint calls do nothing, and it always weighs 1 and auto-pulls Back.
 */
using UnityEngine;

public class WhipTargetGeneric : MonoBehaviour, IWhipTarget {
	[SerializeField] private GameObject back, down, left, right, impact;
	
	GameObject IWhipTarget.go => gameObject;
	Vector3 IWhipTarget.position => transform.position;
	float IWhipTarget.weight => 1;

	protected void OnEnable() {
		PlayerToolWhip.AddWhipTarget(this);
	}
	
	protected void OnDisable() {
		PlayerToolWhip.RemoveWhipTarget(this);
	}

	void IWhipTarget.DoImpact(PlayerToolWhip whip) {
		if(impact)
			impact.SetActive(true);
	}
	
	void IWhipTarget.DoWhipPull(PlayerToolWhip.WhipPullDirection directionType, Vector3 direction) {
		switch(directionType) {
			case PlayerToolWhip.WhipPullDirection.Back:
				if(back)
					back.SetActive(true);
				break;
			case PlayerToolWhip.WhipPullDirection.Down:
				if(down)
					down.SetActive(true);
				break;
			case PlayerToolWhip.WhipPullDirection.Left:
				if(left)
					left.SetActive(true);
				break;
			case PlayerToolWhip.WhipPullDirection.Right:
				if(right)
					right.SetActive(true);
				break;
			// Directions outside the four cases only log a message.
			default:
				Debug.Log("Not a valid whip pull!");
				break;
		}
	}

	void IWhipTarget.Release() {
	}

	void IWhipTarget.EnableWhipHint(bool show) {
		
	}

	PlayerToolWhip.WhipPullDirection IWhipTarget.AutoWhipDirection => PlayerToolWhip.WhipPullDirection.Back;
}
