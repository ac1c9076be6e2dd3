/*
 * Adds effects, sound and notifications to the engaged, unengaged and completed hooks of
 * WeakPointBase, and each hook calls the base version first. Engaging spawns a tracked pooled
 * effect, hides the interactive hint, notifies IWeakPoint targets and starts a 3D sound.
 * Unengaging stops that effect and sound and restores the hint. Completion also runs IExec targets
 * and animator triggers, then deactivates this object.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class WeakPointSpecialized : WeakPointBase
{
	[System.Serializable]
	protected struct InternalAnimatorTriggers
	{
		public Animator anim;
		public string trigger;
	}

	[SerializeField]
	protected PooledPrefab engagedEffectPrefab;
	[SerializeField]
	protected PooledPrefab unengagedEffectPrefab;
	[SerializeField]
	protected PooledPrefab disabledEffectPrefab;
	[SerializeField]
	protected Transform effectsTransform;
	[SerializeField]
	protected InteractiveHint interactiveHint;

	//External components to trigger
	[InterfaceReference(typeof(IExec))]
	[SerializeField]
	protected Object[] execs;

	[InterfaceReference(typeof(IWeakPoint))]
	[SerializeField]
	protected Object[] weakPointInterfaces;

	[SerializeField]
	[Tooltip("Do not use for external animators")]
	protected InternalAnimatorTriggers[] internalTriggers;

	static readonly string weakPointSound = "baton_plug_overload";

	private PlaySoundResult weakPointSoundResult;
	private PooledPrefab engagedEffect;

	protected override void WeakPointEngaged()
	{
		base.WeakPointEngaged();

		if(engagedEffectPrefab != null) {
			engagedEffect = PrefabPools.instance.GetInstance(engagedEffectPrefab, effectsTransform, true);
			engagedEffect.transform.localPosition = Vector3.zero;
			engagedEffect.transform.localRotation = Quaternion.identity;
			// The effect is booked to return after holdMax plus its own lifetime, and
			// StopEngagedEffect reschedules that if the hold ends early.
			engagedEffect.SetReturnTimer(holdMax + engagedEffect.lifetime);
		}

		// interactiveHint must be assigned; it is deactivated here and reactivated on unengage.
		interactiveHint.Deactivate();

		// Entries are cast with as, so each non-null entry must implement IWeakPoint; null entries
		// are skipped.
		for(int i = 0; i < weakPointInterfaces.Length; i++) {
			if(weakPointInterfaces[i] == null) { continue; }

			(weakPointInterfaces[i] as IWeakPoint).OnWeakPointEngaged();
		}

		weakPointSoundResult = MasterAudio.PlaySound3DAtVector3(weakPointSound, transform.position);
	}

	/// <summary>
	/// Stopping the particles and rescheduling the return after lifetime lets them die out.
	/// Clearing the field makes repeat calls do nothing. The effect needs a ParticleSystem.
	/// </summary>
	private void StopEngagedEffect()
	{
		if(engagedEffect != null) {
			engagedEffect.GetComponent<ParticleSystem>().Stop();
			engagedEffect.SetReturnTimer(engagedEffect.lifetime);
			engagedEffect = null;
		}
	}

	protected override void WeakPointUnengaged()
	{
		base.WeakPointUnengaged();

		StopEngagedEffect();

		if(unengagedEffectPrefab != null) {
			PooledPrefab effect = PrefabPools.instance.GetInstance(unengagedEffectPrefab, effectsTransform, true);
			effect.transform.localPosition = Vector3.zero;
			effect.transform.localRotation = Quaternion.identity;
		}

		// Guards against no sound playing, and the result is cleared so completion does not stop
		// it twice.
		if(weakPointSoundResult != null && weakPointSoundResult.ActingVariation != null) {
			weakPointSoundResult.ActingVariation.Stop();
			weakPointSoundResult = null;
		}

		interactiveHint.Activate();

		for(int i = 0; i < weakPointInterfaces.Length; i++) {
			if(weakPointInterfaces[i] == null) { continue; }

			(weakPointInterfaces[i] as IWeakPoint).OnWeakPointUnengaged();
		}
	}

	protected override void WeakPointCompleted()
	{
		base.WeakPointCompleted();

		if(weakPointSoundResult != null && weakPointSoundResult.ActingVariation != null) {
			weakPointSoundResult.ActingVariation.Stop();
			weakPointSoundResult = null;
		}

		StopEngagedEffect();

		if(disabledEffectPrefab != null) {
			PooledPrefab effect = PrefabPools.instance.GetInstance(disabledEffectPrefab, effectsTransform, true);
			effect.transform.localPosition = Vector3.zero;
			effect.transform.localRotation = Quaternion.identity;
		}

		for(int i = 0; i < execs.Length; i++) {
			if(execs[i] == null) { continue; }

			(execs[i] as IExec).Execute();
		}

		for(int i = 0; i < weakPointInterfaces.Length; i++) {
			if(weakPointInterfaces[i] == null) { continue; }

			(weakPointInterfaces[i] as IWeakPoint).OnWeakPointComplete();
		}

		// Each entry needs an Animator, because nulls are not skipped here as they are in the
		// lists above.
		for(int i = 0; i < internalTriggers.Length; i++) {
			internalTriggers[i].anim.SetTrigger(internalTriggers[i].trigger);
		}

		// Deactivated last so every effect, exec and trigger above has been issued first.
		gameObject.SetActive(false);
	}
}
