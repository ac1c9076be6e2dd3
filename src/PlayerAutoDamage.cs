/// <summary>
/// Lets scene events damage or kill the player through the shared PlayerDamageable, using this
/// component's health floor, silence and music-scaling settings; executing it kills over
/// execKillDuration seconds.
/// </summary>
public class PlayerAutoDamage : UnityEngine.MonoBehaviour, IExec {
	[UnityEngine.SerializeField]
	protected bool silently;
	[UnityEngine.SerializeField]
	protected float minHealth;
	[UnityEngine.SerializeField]
	protected bool setScaleMusic;
	[UnityEngine.SerializeField]
	protected float execKillDuration = 1.0f;

	public void DamagePlayer(float percent) {
		// A minHealth at or below 0 makes this a plain ReduceHealth.
		PlayerDamageable.instance.ReduceHealthWithMin(percent, minHealth, silently);
	}

	public void KillPlayer(float seconds) {
		PlayerDamageable.instance.KillPlayer(seconds, silently, setScaleMusic);
	}

	void IExec.Execute() {
		KillPlayer(execKillDuration);
	}
}
