/*
 * Opens a door once its linked Damageable is defeated by toggling objects, playing positioned
 * sounds, running IExec targets and firing an animator trigger. Part of that work lives in
 * DoShared, which runs both on a live defeat and in Start when the Damageable is already defeated.
 * That way a loaded door ends in the same open state without replaying sounds or the one-off
 * toggles and execs.
 */
using System;
using UnityEngine;

public class DoorLock : MonoBehaviour, IOnDefeat {

	[SerializeField]
	protected Damageable dam;

	[SerializeField]
	protected Animator anim;

	[SerializeField]
	protected Transform[] soundTransforms;

	[SerializeField]
	protected string[] sounds;

	[SerializeField]
	protected string openTrigger;

	[SerializeField]
	protected string instantOpenTrigger;

	[SerializeField]
	protected GameObject[] loadDeactivate;

	[SerializeField]
	protected GameObject[] loadActivate;

	[SerializeField]
	protected GameObject[] deactivate;

	[SerializeField]
	protected GameObject[] activate;

	[SerializeField]
	protected GlobalReference.GlobalReferenceField[] remoteLoadEnable;
	
	[SerializeField,InterfaceReference(typeof(IExec))]
	protected UnityEngine.Object[] execs;

	protected void Start() {
		if(dam.defeated) {
			DoShared();
			// Uses the instant trigger rather than openTrigger, and the animator is optional.
			if(anim != null)
				anim.SetTrigger(instantOpenTrigger);
		}
	}

	private void DoShared() {
		for(int i = 0;i < loadDeactivate.Length;i++) {
			loadDeactivate[i].SetActive(false);
		}
		for(int i = 0;i < loadActivate.Length;i++) {
			loadActivate[i].SetActive(true);
		}
		if(remoteLoadEnable != null) {
			for(int i = 0;i < remoteLoadEnable.Length;i++) {
				if(remoteLoadEnable[i] != null) {
					Renderer r = remoteLoadEnable[i].Get<Renderer>();
					if(r != null) {
						r.enabled = true;
					}
				}
			}
		}
	}

	void IOnDefeat.OnDefeated() {
		// Sounds pair with transforms by index, and if the two array lengths differ, none play.
		if(sounds.Length == soundTransforms.Length) {
			for(int i = 0;i < sounds.Length;i++) {
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3AndForget(sounds[i], soundTransforms[i].position);
			}
		}
		for(int i = 0;i < deactivate.Length;i++) {
			deactivate[i].SetActive(false);
		}
		for(int i = 0;i < activate.Length;i++) {
			activate[i].SetActive(true);
		}
		if(execs != null) {
			for(int i = 0;i < execs.Length;i++) {
				// Entries that do not implement IExec are skipped.
				if(execs[i] is IExec) {
					(execs[i] as IExec).Execute();
				}
			}
		}
		DoShared();
		if(anim != null)
			anim.SetTrigger(openTrigger);
	}
}
