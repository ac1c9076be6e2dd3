/*
 * Event whip target whose first pull is saved under its GUID. On the first enable it loads the
 * saved flag and fires OnLoadWhipped if that flag is set, and the first pull writes whipped back
 * to the save.
 */
using UnityEngine;
using UnityEngine.Events;

public class WhipTargetGenericEventsSaved : WhipTargetGenericEvents {
	[SerializeField, UGW(true)] private UnityGuidWrapper guid;

	[SerializeField] private UnityEvent OnLoadWhipped;

	private bool loaded;

	[SaveElement]
	protected bool whipped;
	
	protected void OnEnable() {
		if(!loaded) {
			GameSave.Load(guid._GUIDBytes, this, guid.base64cache);
			loaded = true;
			if(whipped && OnLoadWhipped != null) {
				OnLoadWhipped.Invoke();
			}
		}
		
		// Base registration runs only if the object is still active and enabled after loading and
		// the load handlers.
		if(isActiveAndEnabled)
			base.OnEnable();
	}
	
	protected override void WhipPullInternal() {
		base.WhipPullInternal();
		
		if(!whipped) {
			whipped = true;
			guid.base64cache = GameSave.SaveField(guid._GUIDBytes, guid.base64cache, "whipped", whipped);
		}
	}
}
