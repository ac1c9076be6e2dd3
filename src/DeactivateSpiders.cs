/*
 * Shuts down a configured set of spider spawners and heavy sentry spawners when run through IExec,
 * with one serialized mode choosing how every entry is handled. Spawners are processed first, then
 * sentries, and each loop sends the same mode to its matching method.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;


public class DeactivateSpiders : MonoBehaviour, IExec {
	public enum DeactivateMode {
		DEFEATSPIDERS,
		DEFEATBOTH,
		DEFEATBOTHSILENT,
		DESPAWNSPIDERS,
		DEFEATSPIDERSSILENT
	}
	[SerializeField]
	protected SpiderSpawnerAlarmTarget[] spawners;
	[SerializeField]
	protected SpiderSpawnerSentryCannon[] heavySentries;
	[SerializeField]
	protected DeactivateMode mode;
	void IExec.Execute() {
		DeactivateSpiderSpawners();
	}
	/// <summary>
	/// Both arrays are read without a null check, so each must be assigned, though empty is fine.
	/// In DEFEATBOTH and DEFEATBOTHSILENT, spawners destroy themselves along with their spiders,
	/// while sentries only defeat theirs.
	/// </summary>
	protected void DeactivateSpiderSpawners() {
		for(int i = 0;i < spawners.Length;i++) {
			switch(mode) {
				case DeactivateMode.DEFEATBOTH:
					spawners[i].DestroySelfAndSpiders();
					break;
				case DeactivateMode.DEFEATBOTHSILENT:
					spawners[i].DestroySelfAndSpidersSilent();
					break;
				case DeactivateMode.DEFEATSPIDERS:
					spawners[i].DefeatSpiders();
					break;
				case DeactivateMode.DESPAWNSPIDERS:
					spawners[i].DestroySpiders();
					break;
				case DeactivateMode.DEFEATSPIDERSSILENT:
					spawners[i].DefeatSpidersSilent();
					break;
			}
		}
		for(int i = 0;i < heavySentries.Length;i++) {
		switch(mode) {
			case DeactivateMode.DEFEATBOTH:
				heavySentries[i].DefeatSpiders();
				break;
			case DeactivateMode.DEFEATBOTHSILENT:
				heavySentries[i].DefeatSpidersSilent();
				break;
			case DeactivateMode.DEFEATSPIDERS:
				heavySentries[i].DefeatSpiders();
				break;
			case DeactivateMode.DESPAWNSPIDERS:
				heavySentries[i].DestroySpiders();
				break;
			case DeactivateMode.DEFEATSPIDERSSILENT:
				heavySentries[i].DefeatSpidersSilent();
				break;
		}
	}
	}
}
