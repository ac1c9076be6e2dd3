/*
 * Scene component that asks MusicManager to change config when executed, when defeated, or when a
 * timer fires. It checks optional objective conditions and can substitute the current default
 * walking config. It retries every update until MusicManager and MasterAudio exist. The
 * stop-and-wait types use their dedicated methods; all other types go through ChangeConfig.
 */
using UnityEngine;
using ExtensionMethods;

public class MusicTransition : MonoBehaviour, IExec, IOnDefeat, TimerManager.ITimerAction {
	[SerializeField] protected bool useDefaultWalkingConfig;
	[SerializeField] protected MusicConfig newConfig;
	[SerializeField] protected MusicManager.ConfigChangeType configChangeType;
	[SerializeField] protected float stopAndWaitTime;
	[SerializeField] protected bool skipIntro;
	[SerializeField] protected ObjectiveDefinition requireObjectiveComplete;
	[SerializeField] protected ObjectiveDefinition requireObjectiveIncomplete;
	[SerializeField] protected bool oneTimeOnly;

	void IExec.Execute() {
		DoTransition();
	}

	System.Action DoTransitionAction;

	/// <summary>
	/// Objectives are checked before the retry, so each deferred retry re-checks them. oneTimeOnly
	/// latches as soon as the request is handed over, even if MusicManager then ignores it during a
	/// timer wait.
	/// </summary>
	public void DoTransition() {
		if (doNotAllow) {
			return;
		}
		if (requireObjectiveComplete && ObjectiveManager.instance.GetObjectiveState(requireObjectiveComplete) != ObjectiveManager.ObjectiveState.COMPLETE) {
			return;
		}
		if (requireObjectiveIncomplete && ObjectiveManager.instance.GetObjectiveState(requireObjectiveIncomplete) != ObjectiveManager.ObjectiveState.INCOMPLETE) {
			return;
		}
		if (useDefaultWalkingConfig) {
			newConfig = MusicManager.GetCurrentWalkingConfig();
		}
		if (MusicManager.instance == null || DarkTonic.MasterAudio.MasterAudio.SafeInstance == null) {
			// Cached so repeated retries reuse one delegate.
			if (DoTransitionAction == null) {
				DoTransitionAction = DoTransition;
			}
			Updater.instance.AddSingleUpdate(DoTransitionAction);
		} else {
			if (oneTimeOnly) {
				doNotAllow = true;
			}
			if (configChangeType == MusicManager.ConfigChangeType.STOPANDWAIT) {
				MusicManager.instance.ChangeConfigStopAndWait(newConfig, stopAndWaitTime, skipIntro);
			} else if (configChangeType == MusicManager.ConfigChangeType.SOFTSTOPANDWAIT) {
				MusicManager.instance.ChangeConfigSoftStopAndWait(newConfig, stopAndWaitTime, skipIntro);
			} else {
				MusicManager.instance.ChangeConfig(newConfig, configChangeType, skipIntro);
			}
		}
	}

	bool doNotAllow;

	void IOnDefeat.OnDefeated() {
		DoTransition();
	}

	void TimerManager.ITimerAction.OnTimer() {
		DoTransition();
	}
}
