/*
 * Moves this object each LateUpdate to a point given in a target's local space, and switches
 * itself off when the target is missing or inactive. The target comes either from SetTarget or
 * from the serialized fields on enable.
 */
using UnityEngine;

public class TrackTransform : MonoBehaviour {
    public void SetTarget(Transform target, Vector3 localOffset) {
        if (target == null) return;

        // Enabling runs OnEnable, which may load the serialized target, before the lines below
        // overwrite it, so SetTarget's values win.
        enabled = true;
        _target = target;
        _localOffset = localOffset;
        UpdatePosition();
    }

    void UpdatePosition () {
		if (_target == null || !_target.gameObject.activeInHierarchy) {
			// Called directly to clear the target and set enabled to false, which stops
			// LateUpdate.
			OnDisable();
			return;
		}

		transform.position = _target.TransformPoint(_localOffset);
	}

	void LateUpdate () {
        UpdatePosition();
	}

	void OnEnable () {
        if (trackedTarget != null) {
            _target = trackedTarget;
            _localOffset = localOffset;
        }
	}

    void OnDisable () {
        enabled = false;
        _target = null;
        _localOffset = Vector3.zero;
    }

	[SerializeField] Transform trackedTarget;
	[SerializeField] Vector3 localOffset;

	Transform _target;
	Vector3 _localOffset;
}
