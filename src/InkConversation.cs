/*
 * Runs an Ink story as a conversation, either on in-world speaker text meshes or, when no speakers
 * are assigned, as HUD messages. A public BeginStory or BeginStoryStream call loads the story or
 * takes it from InkManager's cache, and Update polls for the load, the conversation camera and
 * each finished InkStoryLoader continue job. ContinueStory, PostContinueStory and EndContinueStory
 * then show the text, the options and the effects of the line's tags. While a continue job is
 * pending, Ink external functions put their argument in a shared static table and block until
 * Update runs the matching main-thread query and signals them. Global tags import and export
 * variables through static dictionaries shared by all instances, and LeaveStory keeps the story's
 * state for a restart, whereas EndStory resets it.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using Valve.Newtonsoft.Json.Linq;
using DarkTonic.MasterAudio;
using System;
using System.Globalization;

public class InkConversation : MonoBehaviour {
	/// <summary>
	/// One on-screen talker. ownerName is matched against SPEAKER and CHOICESPEAKER values,
	/// textMesh shows the talker's lines, and every animator receives pose triggers and the lipflap
	/// bool. Awake sets soundEmitter from the first animator that carries an AnimEventAudio.
	/// </summary>
	[Serializable]
	public class ConversationField {
		public string ownerName;
		public TextMeshPro textMesh;
		public ConversationTextAnimation textAnim;
		public Animator[] animators;
		[NonSerialized]
		public AnimEventAudio soundEmitter;

		/// <summary>
		/// Sets the text first and then activates the object, so a mesh that was hidden appears
		/// already holding the new line.
		/// </summary>
		public void SetText(string text) {
			textMesh.text = text;
			textMesh.gameObject.SetActive(true);
		}

		public void SetAnimBool(string animParamName, bool val) {
			for (int a = 0; a < animators.Length; a++) {
				animators[a].SetBool(animParamName, val);
			}
		}
	}

	/// <summary>
	/// Pairs a key with a UnityEvent. A FIREEVENT tag invokes every entry whose key equals the
	/// trimmed tag value, so entries with the same key all fire.
	/// </summary>
	[Serializable]
	protected struct ConversationEvent {
		public string key;
		public UnityEvent unityEvent;
	}

	/// <summary>
	/// Handshake slot for one Ink external function. The caller inside the continue job writes
	/// parm, resets the event, raises waiting and blocks. Update then sees waiting, replaces parm
	/// with func's result and sets the event.
	/// </summary>
	private class BoundOffThreadFunction {
		public delegate object OffThreadFunc(object parm);

		public ManualResetEvent resetEvent;
		public OffThreadFunc func;
		/// <summary>
		/// Carries the argument in and the result back out. It is volatile so each side reads the
		/// other's latest write.
		/// </summary>
		public volatile object parm;
		public volatile bool waiting;

		public BoundOffThreadFunction(OffThreadFunc f) {
			func = f;
			// Starts signaled; each call resets it right before waiting on it.
			resetEvent = new ManualResetEvent(true);
		}
	}

	/// <summary>
	/// Records the pose changes that Ink variable observers report during a continue, so
	/// FinishStoryContinue can apply them to Animators afterwards. A null, empty or non-string
	/// value leaves the last recorded pose unchanged.
	/// </summary>
	private class VariableObserver {
		public string newPose;
		public string newBirdPose;

		public void SetPoseInternal(string varName, object val) {
			string str = val as string;
			if (!string.IsNullOrEmpty(str)) {
				newPose = str;
			}
		}

		public void SetBirdPoseInternal(string varName, object val) {
			string str = val as string;
			if (!string.IsNullOrEmpty(str)) {
				newBirdPose = str;
			}
		}
	}

	/// <summary>
	/// Seconds that a blocker added through AddBlockingObject holds the conversation before all
	/// blockers are dropped.
	/// </summary>
	private readonly float defaultMaxTime = 2f;
	private Ink.Runtime.Story story;
	/// <summary>
	/// An empty array makes this a global conversation whose lines go to HudConvoMessageManager.
	/// Index 0 also supplies the rest position that every speaker's text shares.
	/// </summary>
	[SerializeField]
	private ConversationField[] speakers;
	/// <summary>
	/// One mesh for each visible choice. CheckOptions does not show choices beyond the array
	/// length.
	/// </summary>
	[SerializeField]
	private TextMeshPro[] optionTextMeshes;
	[SerializeField]
	private bool immobilizePlayer;
	[SerializeField]
	private bool disableInteractions;
	[SerializeField]
	private bool disableWhistle;
	[SerializeField]
	private bool restartAllowed;
	[SerializeField]
	private Transform alignTo;
	private string activateStoryText;
	[SerializeField]
	private GameObject[] activateWhileRunning;
	[SerializeField]
	private ConversationCameraPoint convoCameraLocation;
	[SerializeField]
	private InteractiveHint interactiveHint;
	/// <summary>
	/// Name of one extra Ink variable that is exported to the static globals when the conversation
	/// ends, in addition to the EXPORTVAR global tags.
	/// </summary>
	[SerializeField]
	protected string extraExport;
	[SerializeField]
	protected ConversationEvent[] conversationEvents;
	/// <summary>
	/// Each entry is cast to IExec and executed when the story starts or restarts. The onConvoLeave
	/// entries run after the conversation camera's closing fade.
	/// </summary>
	[SerializeField, InterfaceReference(typeof(IExec))]
	protected UnityEngine.Object[] onConvoStart;
	[SerializeField, InterfaceReference(typeof(IExec))]
	protected UnityEngine.Object[] onConvoLeave;
	public GameObject activateOnFinishConvo;

	public bool storyIsRunning { get; private set; }

	/// <summary>
	/// Invoked at the end of SharedStoryCleanup, so it fires on both LeaveStory and EndStory.
	/// </summary>
	public Action OnLeaveConversation;

	private AnimEventAudio defaultSoundEmitter;
	/// <summary>
	/// Objects that hold the conversation still. ContinueStory, ChooseOption and Update's input
	/// handling wait while any are present, and the whole list is cleared once unblockAllTime has
	/// passed.
	/// </summary>
	private List<object> blockingObjects = new List<object>();
	/// <summary>
	/// Set when a story starts or restarts. Cleanup and OnDestroy clear it only if it still points
	/// at this instance.
	/// </summary>
	public static InkConversation currentConversation;
	private string storyString;
	private string storyPath;
	private string storyName;
	/// <summary>
	/// True after LeaveStory, or after EndStory when restartAllowed is set. BeginStory consumes it
	/// to restart the story it already holds.
	/// </summary>
	private bool canRestart = false;
	private bool skipFrame;
	private string storyTalker;
	/// <summary>
	/// Talker taken from the CHOICESPEAKER global tag. It is used for the first line after a choice
	/// unless that line carries its own SPEAKER tag.
	/// </summary>
	private string afterChoiceTalker;
	private bool afterChoosingChoice;
	private bool persistent;
	private bool leaveStory;
	/// <summary>
	/// Set when LEAVESTORY is read before canLeave. If a CONTINUE tag is also set, the line is not
	/// displayed.
	/// </summary>
	private bool suppressLine;
	/// <summary>
	/// False from a start or restart until the first EndContinueStory. It decides whether
	/// LEAVESTORY leaves or suppresses the line, and whether ContinueStory redisplays the current
	/// text instead of continuing.
	/// </summary>
	private bool canLeave;
	private bool needsContinue;
	private bool needsCheckOptions;
	/// <summary>
	/// Index of the speaker whose text is sliding away in Update, or -1 when no slide is running.
	/// </summary>
	private int moveTalkerIndex = -1;
	/// <summary>
	/// Speaker that showed the latest line. The value -1 means no line has been shown since the
	/// last cleanup.
	/// </summary>
	private int lastTalkerIndex = -1;
	private bool waitingForLoad;
	private bool waitingForContinue;
	private InkStoryLoader.JobID currentISLJob;
	private bool waitingForRestart;
	private HudConvoMessageManager.MessageID convoMessageID;
	private SimpleTimer pauseTimer;

	/// <summary>
	/// Destruction values read just before each continue job is queued, so GetDestruction and
	/// GetDestructionTotal can answer without the handshake.
	/// </summary>
	private static float destructionCache;
	private static float destructionTotalCache;
	private List<Ink.Runtime.Choice> currentChoices;
	/// <summary>
	/// Shared by every instance and built once, in the first Awake. It is indexed by
	/// ExternalFunctions.
	/// </summary>
	private static BoundOffThreadFunction[] offThreadFunctions;
	private VariableObserver variableObserver;
	/// <summary>
	/// Time.timeSinceLevelLoad value after which all blockers are discarded. It holds the latest
	/// deadline that any blocker requested.
	/// </summary>
	private float unblockAllTime = 0f;
	/// <summary>
	/// Global Ink values shared across conversations. IMPORTVAR reads them on start, and EXPORTVAR
	/// or extraExport write them on cleanup. They stay null until SetGlobalVars is called.
	/// </summary>
	private static Dictionary<string, int> inkGlobalInts = null;
	private static Dictionary<string, string> inkGlobalStrings = null;


	/// <summary>
	/// Local rest position of speaker 0's text, reused as the rest position for every speaker's
	/// text.
	/// </summary>
	private Vector3 initialSpeakerTextPosition;
	/// <summary>
	/// Vertical distance of the talker-change slide, equal to the previous text's bounds height
	/// plus 0.015.
	/// </summary>
	private float moveOffset;
	private float moveStartTime;

	/// <summary>
	/// True while a conversation camera point is assigned and the camera has not finished
	/// switching. Loads and restarts wait on it in Update.
	/// </summary>
	private bool WaitingOnConvoCamera { get {
			return convoCameraLocation && !ConversationCamera.instance.SwitchComplete;
		}
	}

	private bool IsGlobalConvo { get {
			return speakers.Length == 0;
		}
	}

	/// <summary>
	/// Stores the references instead of copying the dictionaries, so later writes from GetExportVar
	/// land in the caller's dictionaries.
	/// </summary>
	public static void SetGlobalVars(Dictionary<string, int> ints, Dictionary<string, string> strings) {
		inkGlobalInts = ints;
		inkGlobalStrings = strings;
	}

	/// <summary>
	/// Returns false with val set to null when no string dictionary is set or the key is absent.
	/// </summary>
	public static bool TryGetInkGlobal(string key, out string val) {
		if (inkGlobalStrings != null && inkGlobalStrings.TryGetValue(key, out val)) {
			return true;
		}
		val = null;
		return false;
	}

	/// <summary>
	/// Returns false with val set to -1 when no int dictionary is set or the key is absent, so
	/// callers must check the result rather than the value.
	/// </summary>
	public static bool TryGetInkGlobal(string key, out int val) {
		if (inkGlobalInts != null && inkGlobalInts.TryGetValue(key, out val)) {
			return true;
		}
		val = -1;
		return false;
	}

	/// <summary>
	/// Starts disabled, so Update runs only once a story is loading or running. It also hides
	/// speaker text and options and picks sound emitters.
	/// </summary>
	protected void Awake() {
		Options.OnOptionChanged += OnOptionChanged;
		enabled = false;
		variableObserver = new VariableObserver();
		SetSpeakersActive(false);
		ClearOptions();
		// For each speaker, the first animator carrying an AnimEventAudio becomes that speaker's
		// emitter. The first emitter found across speakers, in array order, becomes the default
		// for PLAYSOUND.
		for (int a = 0; a < speakers.Length; a++) {
			if (speakers[a] != null) {
				for (int b = 0; b < speakers[a].animators.Length; b++) {
					AnimEventAudio soundEmitter = speakers[a].animators[b].GetComponent<AnimEventAudio>();
					if (soundEmitter != null) {
						speakers[a].soundEmitter = soundEmitter;
						if (defaultSoundEmitter == null) {
							defaultSoundEmitter = soundEmitter;
						}
						break;
					}
				}
			}
		}
		// The table is static and bound to static methods, so the first instance to wake builds it
		// and all instances share it. The Count entry of ExternalFunctions sizes it.
		if (offThreadFunctions == null) {
			offThreadFunctions = new BoundOffThreadFunction[(int)ExternalFunctions.Count];
			offThreadFunctions[(int)ExternalFunctions.IsQuestComplete] = new BoundOffThreadFunction(IsQuestCompleteMain);
			offThreadFunctions[(int)ExternalFunctions.IsObjectiveComplete] = new BoundOffThreadFunction(IsObjectiveCompleteMain);
			offThreadFunctions[(int)ExternalFunctions.GetItemCount] = new BoundOffThreadFunction(GetItemCountMain);
			offThreadFunctions[(int)ExternalFunctions.GetRightHandItem] = new BoundOffThreadFunction(GetRightHandItemMain);
			offThreadFunctions[(int)ExternalFunctions.IsObjectiveActive] = new BoundOffThreadFunction(IsObjectiveActiveMain);
		}
		if (speakers.Length > 0) {
			initialSpeakerTextPosition = speakers[0].textMesh.transform.localPosition;
		}
		if (interactiveHint != null) {
			interactiveHint.Deactivate();
		}
	}

	/// <summary>
	/// Releases the player restrictions and registrations that LoadOrRestartSetup made, each
	/// guarded by the same flag that added it. The camera is deactivated only if a story was
	/// running.
	/// </summary>
	protected void OnDestroy() {
		Options.OnOptionChanged -= OnOptionChanged;
		if (currentConversation == this) {
			currentConversation = null;
		}
		if (!IsGlobalConvo) {
			PlayerToolMelee.RemoveBatonDisablingObject(this);
		}

		PanelUIRoot.RemoveDisabler(this);
			
		if (disableWhistle) {
			PlayerWhistle.RemoveBlocker(this);
			HandAnimator.EnablePoint(this);
		}
		if (immobilizePlayer) {
			PlayerTeleport.RemoveImmobilizingObject(this);
			if (VRModeManager.instance != null) {
				VRModeManager.instance.ClearFixedResetPosition();
			}
		}
		if (disableInteractions) {
			HandInteraction.RemoveDisabler(this);
		}
		if (ConversationCamera.instance != null && storyIsRunning) {
			ConversationCamera.instance.Deactivate();
		}
		// A pending continue job may be blocked inside an external function, and this destroyed
		// object's Update will no longer answer it. An Updater callback therefore keeps answering
		// those calls, and it unbinds the story only after the job stops running.
		if (waitingForContinue) {
			InkStoryLoader.instance.DiscardJob(currentISLJob);
			//clean up off thread functions
			if (InkStoryLoader.instance.IsRunningJob(currentISLJob) && Updater.instance != null) {
				Updater.instance.AddUpdate(() => {
					CleanupOffThreadFunctions(offThreadFunctions, variableObserver, story, currentISLJob);
				});
			}
		} else {
			UnbindFromStory(story, variableObserver);
		}
	}

	/// <summary>
	/// Runs each frame from the Updater callback registered in OnDestroy. It answers any blocked
	/// external function the same way Update does, then unbinds the story and removes itself once
	/// the job has finished.
	/// </summary>
	private static void CleanupOffThreadFunctions(BoundOffThreadFunction[] otfs, VariableObserver obs, Ink.Runtime.Story story, InkStoryLoader.JobID job) {
		//make sure none are waiting
		for (int a = 0; a < offThreadFunctions.Length; a++) {
			if (offThreadFunctions[a].waiting) {
				offThreadFunctions[a].waiting = false;
				offThreadFunctions[a].parm = offThreadFunctions[a].func(offThreadFunctions[a].parm);
				offThreadFunctions[a].resetEvent.Set();
			}
		}
		if (!InkStoryLoader.instance.IsRunningJob(job)) {
			UnbindFromStory(story, obs);
			Updater.instance.RemoveCurrentUpdate();
		}
	}

	/// <summary>
	/// Does nothing while a load or restart is already pending. With no story, it prefers the
	/// InkManager cache and starts at once; otherwise it queues an async load, from a stream when a
	/// path is set and from text when it is not, and Update picks up the story later.
	/// </summary>
	private void BeginStory() {
		if (waitingForLoad) {
			return;
		}
		if (waitingForRestart) {
			return;
		}
		if (story == null) {
			//attempt to load from cache
			story = InkManager.instance.GetStory(storyName);
			if (story != null) {
				BeginStoryInternal();
			} else {
				//set up info to load the story
				if (string.IsNullOrEmpty(storyPath)) {
					InkManager.instance.LoadStoryAsync(storyName, storyString);
				} else {
					InkManager.instance.LoadStoryStreamAsync(storyName, storyPath);
				}
				WaitForStoryLoad();
			}
		} else if (canRestart) {
			// Restarts the kept story. Player restrictions and the camera are set up now, and
			// Update calls RestartStoryInternal once the camera switch completes. If a story is
			// held but canRestart is false, the call does nothing.
			canRestart = false;
			canLeave = false;
			LoadOrRestartSetup();
			waitingForRestart = true;
			enabled = true;
		}
	}

	/// <summary>
	/// Removes both observers and all seven external bindings. A null story is ignored, so this can
	/// be called after the story was dropped.
	/// </summary>
	private static void UnbindFromStory(Ink.Runtime.Story story, VariableObserver obs) {
		if (story != null) {
			story.RemoveVariableObserver(obs.SetPoseInternal, "pose");
			story.RemoveVariableObserver(obs.SetBirdPoseInternal, "birdpose");
			story.UnbindExternalFunction("IsQuestComplete");
			story.UnbindExternalFunction("IsObjectiveComplete");
			story.UnbindExternalFunction("IsObjectiveActive");
			story.UnbindExternalFunction("GetItemCount");
			story.UnbindExternalFunction("GetRightHandItem");
			story.UnbindExternalFunction("GetDestruction");
			story.UnbindExternalFunction("GetDestructionTotal");
		}
	}

	/// <summary>
	/// Binds the pose observers and the external functions before RestartStoryInternal runs the
	/// first continue, because Ink calls them while continuing.
	/// </summary>
	private void BeginStoryInternal() {
		story.ObserveVariable("pose", variableObserver.SetPoseInternal);
		story.ObserveVariable("birdpose", variableObserver.SetBirdPoseInternal);
		story.BindExternalFunction<string>("IsQuestComplete", IsQuestComplete);
		story.BindExternalFunction<string>("IsObjectiveComplete", IsObjectiveComplete);
		story.BindExternalFunction<string>("IsObjectiveActive", IsObjectiveActive);
		story.BindExternalFunction<string>("GetItemCount", GetItemCount);
		story.BindExternalFunction("GetRightHandItem", GetRightHandItem);
		story.BindExternalFunction("GetDestruction", GetDestruction);
		story.BindExternalFunction("GetDestructionTotal", GetDestructionTotal);

		RestartStoryInternal();
	}

	private void ReloadStoryInternal() {
		story.ObserveVariable("pose", variableObserver.SetPoseInternal);
		story.ObserveVariable("birdpose", variableObserver.SetBirdPoseInternal);
		story.BindExternalFunction<string>("IsQuestComplete", IsQuestComplete);
		story.BindExternalFunction<string>("GetItemCount", GetItemCount);
		story.BindExternalFunction("GetRightHandItem", GetRightHandItem);
		story.BindExternalFunction("GetDestruction", GetDestruction);
		story.BindExternalFunction("GetDestructionTotal", GetDestructionTotal);

		RestartStoryInternal();
	}

	/// <summary>
	/// Indexes offThreadFunctions. GetDestruction and GetDestructionTotal are not listed because
	/// they return cached values directly.
	/// </summary>
	private enum ExternalFunctions {
		IsQuestComplete,
		IsObjectiveComplete,
		GetItemCount,
		GetRightHandItem,
		IsObjectiveActive,
		Count,
	}

	/// <summary>
	/// Called by Ink during a continue job. It publishes the quest name, blocks until Update has
	/// run IsQuestCompleteMain, and returns the result left in parm. The other external functions
	/// below follow the same pattern.
	/// </summary>
	private object IsQuestComplete(string questName) {
		offThreadFunctions[(int)ExternalFunctions.IsQuestComplete].parm = questName;
		// The reset must come before waiting is raised. If waiting came first, Update could set
		// the event before the reset, and WaitOne would then block forever.
		offThreadFunctions[(int)ExternalFunctions.IsQuestComplete].resetEvent.Reset();
		offThreadFunctions[(int)ExternalFunctions.IsQuestComplete].waiting = true;
		offThreadFunctions[(int)ExternalFunctions.IsQuestComplete].resetEvent.WaitOne();
		return offThreadFunctions[(int)ExternalFunctions.IsQuestComplete].parm;
	}

	private object IsObjectiveComplete(string objectiveName) {
		offThreadFunctions[(int)ExternalFunctions.IsObjectiveComplete].parm = objectiveName;
		offThreadFunctions[(int)ExternalFunctions.IsObjectiveComplete].resetEvent.Reset();
		offThreadFunctions[(int)ExternalFunctions.IsObjectiveComplete].waiting = true;
		offThreadFunctions[(int)ExternalFunctions.IsObjectiveComplete].resetEvent.WaitOne();
		return offThreadFunctions[(int)ExternalFunctions.IsObjectiveComplete].parm;
	}

	private object IsObjectiveActive(string objectiveName) {
		offThreadFunctions[(int)ExternalFunctions.IsObjectiveActive].parm = objectiveName;
		offThreadFunctions[(int)ExternalFunctions.IsObjectiveActive].resetEvent.Reset();
		offThreadFunctions[(int)ExternalFunctions.IsObjectiveActive].waiting = true;
		offThreadFunctions[(int)ExternalFunctions.IsObjectiveActive].resetEvent.WaitOne();
		return offThreadFunctions[(int)ExternalFunctions.IsObjectiveActive].parm;
	}

	private object GetItemCount(string itemName) {
		offThreadFunctions[(int)ExternalFunctions.GetItemCount].parm = itemName;
		offThreadFunctions[(int)ExternalFunctions.GetItemCount].resetEvent.Reset();
		offThreadFunctions[(int)ExternalFunctions.GetItemCount].waiting = true;
		offThreadFunctions[(int)ExternalFunctions.GetItemCount].resetEvent.WaitOne();
		return offThreadFunctions[(int)ExternalFunctions.GetItemCount].parm;
	}

	private object GetRightHandItem() {
		offThreadFunctions[(int)ExternalFunctions.GetRightHandItem].parm = null;
		offThreadFunctions[(int)ExternalFunctions.GetRightHandItem].resetEvent.Reset();
		offThreadFunctions[(int)ExternalFunctions.GetRightHandItem].waiting = true;
		offThreadFunctions[(int)ExternalFunctions.GetRightHandItem].resetEvent.WaitOne();
		return offThreadFunctions[(int)ExternalFunctions.GetRightHandItem].parm;
	}

	/// <summary>
	/// Main-thread side of IsQuestComplete. The object argument is cast back to the name, and a
	/// non-string value becomes null.
	/// </summary>
	private static object IsQuestCompleteMain(object questName) {
		return QuestManager.instance.IsComplete(questName as string);
	}

	private static object IsObjectiveCompleteMain(object objectiveName) {
		return ObjectiveManager.instance.IsObjectiveComplete(objectiveName as string);
	}

	private static object IsObjectiveActiveMain(object objectiveName) {
		return ObjectiveManager.instance.IsObjectiveActive(objectiveName as string);
	}

	private static object GetItemCountMain(object itemName) {
		return PlayerInventory.instance.GetItemCount(itemName as string);
	}

	/// <summary>
	/// Reports what the right hand holds. It returns an empty string when there is no tool or when
	/// a grab tool holds nothing, the held object's name for a grab tool, and otherwise the tool's
	/// GameObject name.
	/// </summary>
	private static object GetRightHandItemMain(object unused) {
		if (PlayerToolHand.rightHand.CurrentTool == null) {
			return string.Empty;
		} else {
			PlayerGrabObject grabObj = PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject;
			if (grabObj != null) {
				if (grabObj.HeldObject != null) {
					return grabObj.HeldObject.name;
				} else {
					return string.Empty;
				}
			}
			return PlayerToolHand.rightHand.CurrentTool.gameObject.name;
		}
	}

	/// <summary>
	/// Answers from the cache filled in SetupForStoryContinue, so the value reflects the moment the
	/// continue began.
	/// </summary>
	private static object GetDestruction() {
		return destructionCache;
	}

	private static object GetDestructionTotal() {
		return destructionTotalCache;
	}

	private void SetDisableScreen() {
	}

	/// <summary>
	/// Applies the restrictions chosen in the inspector and starts the conversation camera.
	/// SharedStoryCleanup and OnDestroy remove these registrations. AlignOnFadeComplete is
	/// subscribed before the camera activates.
	/// </summary>
	private void LoadOrRestartSetup() {
		if (immobilizePlayer) {
			PlayerTeleport.AddFullyImmobilizingObject(this);
			VRModeManager.instance.SetFixedResetPositionCurrent();
			SetDisableScreen();
		}
		if (disableInteractions) {
			HandInteraction.AddDisabler(this);
		}
		if (disableWhistle) {
			PlayerWhistle.AddBlocker(this);
			HandAnimator.DisablePoint(this);
			if (VRModeManager.instance.GamepadMode) {
				PlayerToolHand.leftHand.Anim.whistle = false;
			}
		}
		if (alignTo != null) {
			ConversationCamera.instance.OnFadeComplete += AlignOnFadeComplete;
		}
		if (convoCameraLocation) {
			ConversationCamera.instance.Activate(convoCameraLocation);
		}
		// Speaker conversations also block the baton and the panel UI and raise the left-hand
		// inventory; global conversations skip these steps.
		if (!IsGlobalConvo) {
			PlayerToolMelee.AddBatonDisablingObject(this);
			PanelUIRoot.AddDisabler(this);
			PlayerToolHand.leftHand.Anim.InventoryUp = true;
		}
	}

	/// <summary>
	/// Runs once, after the closing fade. It activates activateOnFinishConvo, executes the
	/// onConvoLeave entries and unsubscribes itself.
	/// </summary>
	private void OnFinishConvoOnFadeComplete() {
		if (activateOnFinishConvo != null) {
			activateOnFinishConvo.SetActive(true);
		}
		for (int a = 0; onConvoLeave != null && a < onConvoLeave.Length; a++) {
			if (onConvoLeave[a] != null) {
				(onConvoLeave[a] as IExec).Execute();
			}
		}
		ConversationCamera.instance.OnFadeComplete -= OnFinishConvoOnFadeComplete;
	}

	/// <summary>
	/// One-shot handler that turns the teleport root to face alignTo's forward while the screen is
	/// faded, then unsubscribes.
	/// </summary>
	private void AlignOnFadeComplete() {
		if (alignTo != null) {
			VRModeManager.instance.ActiveConfig.teleportRoot.rotation = Quaternion.LookRotation(alignTo.forward, alignTo.up);
		}
		ConversationCamera.instance.OnFadeComplete -= AlignOnFadeComplete;
	}

	/// <summary>
	/// Does the same setup as a restart but flags it as a load, so RestartStoryInternal does not
	/// repeat the setup. Enabling the component lets Update poll InkManager.
	/// </summary>
	private void WaitForStoryLoad() {
		canLeave = false;
		LoadOrRestartSetup();
		waitingForLoad = true;
		enabled = true;
	}

	/// <summary>
	/// Common start path for a new, cached or restarted story. skipFrame makes Update skip options,
	/// input and auto-advance for one frame. Global tags are read again on every start, so
	/// persistent and the choice speaker match the current story.
	/// </summary>
	private void RestartStoryInternal() {
		skipFrame = true;
		canLeave = false;
		storyIsRunning = true;
		currentConversation = this;
		BirdAudioEffects.doRandomCalls = false;
		for (int a = 0; a < activateWhileRunning.Length; a++) {
			activateWhileRunning[a].SetActive(true);
		}
		//when the story is reloaded, LoadOrRestartSetup would have been called already
		if (!waitingForLoad && !waitingForRestart) {
			LoadOrRestartSetup();
		}
		waitingForRestart = false;
		waitingForLoad = false;
		persistent = false;
		List<string> globalTags = story.globalTags;
		if (globalTags != null) {
			for (int a = 0; a < globalTags.Count; a++) {
				// Example: the tag IMPORTVAR: gold copies the global value for gold into the
				// story's variable of that name. The prefix is ten characters long, which is why
				// Substring(10) is used. A failed assignment is logged, and the loop goes on to
				// the next tag.
				if (globalTags[a].StartsWith("IMPORTVAR:")) {
					string varName = (globalTags[a].Substring(10)).Trim();
					int ival;
					if (inkGlobalInts.TryGetValue(varName, out ival)) {
						try {
							story.variablesState[varName] = ival;
						} catch (Exception e) {
							Debug.LogWarning("Failed to import Ink var " + varName);
							Debug.LogException(e);
						}
					}
					string sval;
					// The string lookup runs after the int lookup, so if both dictionaries hold
					// the name, the story keeps the string value.
					if (inkGlobalStrings.TryGetValue(varName, out sval)) {
						try {
							story.variablesState[varName] = sval;
						} catch(Exception e) {
							Debug.LogWarning("Failed to import Ink var " + varName);
							Debug.LogException(e);
						}
					}
				} else if (globalTags[a].StartsWith("CHOICESPEAKER:")) {
					afterChoiceTalker = globalTags[a].Substring(14).Trim();
				} else if (globalTags[a] == "PERSISTENT") {
					persistent = true;
				}
			}
		}
		// Applies the tags at the story's current position before the first continue.
		CheckTags();
		leaveStory = false;
		enabled = true;
		for (int a = 0; a < onConvoStart.Length; a++) {
			(onConvoStart[a] as IExec).Execute();
		}
		// canLeave is false at this point, so a restarted story that already shows text redisplays
		// that text instead of advancing.
		ContinueStory();
	}

	/// <summary>
	/// Global conversations have no meshes to toggle, so hiding them only clears the current HUD
	/// message.
	/// </summary>
	private void SetSpeakersActive(bool active) {
		if (IsGlobalConvo) {
			if (!active && HudConvoMessageManager.instance) {
				HudConvoMessageManager.instance.ClearCurrentMessage();
			}
		} else {
			for (int a = 0; a < speakers.Length; a++) {
				speakers[a].textMesh.gameObject.SetActive(active);
			}
		}
	}

	/// <summary>
	/// Starts a story if none is held; otherwise advances the running one.
	/// </summary>
	public void BeginOrContinueStory() {
		if (story == null) {
			BeginStory();
		} else {
			ContinueStory();
		}
	}

	/// <summary>
	/// A language change drops the story and its source. The next BeginStory call then sees a
	/// different name and loads the story again.
	/// </summary>
	private void OnOptionChanged(Options.AllOptions opt) {
		if (opt == Options.AllOptions.LANGUAGE) {
			storyName = null;
			storyString = null;
			storyPath = null;
			UnbindFromStory(story, variableObserver);
			story = null;
		}
	}

	/// <summary>
	/// A different name replaces the source and unbinds the old story. Calling again with the same
	/// name reuses or restarts the existing story and ignores storyText.
	/// </summary>
	public void BeginStory(string storyName, string storyText) {
		if (storyName != this.storyName) {
			this.storyName = storyName;
			this.storyString = storyText;
			this.storyPath = null;
			UnbindFromStory(story, variableObserver);
			story = null;
		}
		BeginStory();
	}

	/// <summary>
	/// Stream variant. The path is kept so that BeginStory loads the story with
	/// LoadStoryStreamAsync.
	/// </summary>
	public void BeginStoryStream(string storyName, string storyPath) {
		if (storyName != this.storyName) {
			this.storyName = storyName;
			storyString = null;
			this.storyPath = storyPath;
			UnbindFromStory(story, variableObserver);
			story = null;
		}
		BeginStory();
	}

	/// <summary>
	/// Runs just before a continue job is queued.
	/// </summary>
	private void SetupForStoryContinue() {
		//clear these
		variableObserver.newPose = null;
		variableObserver.newBirdPose = null;
		//store off these variables that we can only get synchronously
		destructionCache = DestructionTracking.instance.destructionAmountSinceReset;
		destructionTotalCache = DestructionTracking.instance.destructionAmountTotal;
	}

	/// <summary>
	/// Called from Update once the job is done. It applies the last pose and bird pose that the
	/// observers recorded during the job, then displays the new line and finishes the step.
	/// </summary>
	private void FinishStoryContinue() {
		waitingForContinue = false;
		if (variableObserver.newPose != null) {
			SetPoseImpl(variableObserver.newPose);
			variableObserver.newPose = null;
		}
		if (variableObserver.newBirdPose != null) {
			FlyingPetBrain.pet.Anim.SetTrigger(variableObserver.newBirdPose);
			variableObserver.newBirdPose = null;
		}
		PostContinueStory();
		EndContinueStory();
	}

	/// <summary>
	/// Fires the pose trigger on every animator of every speaker, not only on the current talker.
	/// </summary>
	private void SetPoseImpl(string pose) {
		for (int a = 0; a < speakers.Length; a++) {
			for (int b = 0; b < speakers[a].animators.Length; b++) {
				speakers[a].animators[b].SetTrigger(pose);
			}
		}
	}

	private void SetAnimBoolImpl(string animParamName, bool newValue) {
		for (int a = 0; a < speakers.Length; a++) {
			for (int b = 0; b < speakers[a].animators.Length; b++) {
				speakers[a].animators[b].SetBool(animParamName, newValue);
			}
		}
	}

	/// <summary>
	/// Displays the story's current text. The talker starts as null, becomes the choice speaker
	/// right after a choice, and a SPEAKER tag read by CheckTags overrides both.
	/// </summary>
	private void PostContinueStory() {
		leaveStory = false;
		storyTalker = null;
		//if the last option was choosing an option
		if (afterChoosingChoice) {
			storyTalker = afterChoiceTalker;
			afterChoosingChoice = false;
		}
		suppressLine = false;
		CheckTags();
		// A LEAVESTORY line read before canLeave and followed by CONTINUE is skipped without being
		// shown.
		if (suppressLine && needsContinue) {
			suppressLine = false;
		} else {
			// Unnamed or unknown talkers fall back to speaker 0. Example: with speakers Guide and
			// Bird, SPEAKER: Bird gives index 1, while SPEAKER: Owl logs the warning on the last
			// iteration and keeps index 0.
			int talkerIndex = 0;
			if (!string.IsNullOrEmpty(storyTalker)) {
				for (int a = 0; a < speakers.Length; a++) {
					if (speakers[a].ownerName == storyTalker) {
						talkerIndex = a;
						break;
					}
					if (a == speakers.Length - 1 && speakers.Length > 0) {
						Debug.LogWarning("Unknown speaker \"" + storyTalker + "\" in story: " +
							storyName + "\nAvailable speakers: " + string.Join(", ",
							Array.ConvertAll(speakers, c => c.ownerName)));
					}
				}
			}
			if (!IsGlobalConvo) {
				// When the talker changes, the new talker's mesh is switched off before SetText
				// turns it back on.
				if (lastTalkerIndex != talkerIndex) {
					speakers[talkerIndex].textMesh.gameObject.SetActive(false);
				}
				speakers[talkerIndex].SetText(story.currentText);
			} else {
				// Global conversations pass the line, and any choices together with this instance,
				// to the HUD instead of to speaker meshes.
				currentChoices = story.currentChoices;
				if (currentChoices.Count > 0) {
					convoMessageID = HudConvoMessageManager.instance.AddMessage(story.currentText, false, currentChoices, this);
				} else {
					convoMessageID = HudConvoMessageManager.instance.AddMessage(story.currentText, false);
				}
			}
			//if we're actually moving the text around
			if (lastTalkerIndex != talkerIndex && lastTalkerIndex > -1 && speakers.Length > 0) {
				// The previous talker's text returns to the rest position, and the new text starts
				// one slide distance below it; Update then slides both upwards. Example: old text
				// 0.1 high gives a moveOffset of 0.115, so the new text starts 0.115 below the
				// rest y.
				moveTalkerIndex = lastTalkerIndex;
				speakers[moveTalkerIndex].textMesh.transform.localPosition = initialSpeakerTextPosition;
				TextMeshPro oldTextMesh = speakers[moveTalkerIndex].textMesh;
				Bounds mBounds = oldTextMesh.bounds;
				Vector3 newTextPostion = initialSpeakerTextPosition;
				moveOffset = mBounds.size.y + 0.015f;
				moveStartTime = Time.timeSinceLevelLoad;
				newTextPostion.y -= moveOffset;
				speakers[talkerIndex].textMesh.transform.localPosition = newTextPostion;

				ConversationTextAnimation convoTextAnim = speakers[lastTalkerIndex].textAnim;
				if (convoTextAnim != null) {
					convoTextAnim.StartFade(1f, 0f, 0f);
				}
			} else if(talkerIndex >= 0 && speakers.Length > 0) {
				speakers[talkerIndex].textMesh.transform.localPosition = initialSpeakerTextPosition;
			}
			lastTalkerIndex = talkerIndex;
			// Lines with a CONTINUE tag skip the text animation and lipflap. Otherwise the
			// talker's text animates, and Update clears lipflap when the animation finishes.
			if (!needsContinue && talkerIndex >= 0 && speakers.Length > 0) {
				lastTextAnim = speakers[talkerIndex].textAnim;
				if (lastTextAnim != null) {
					lastTextAnim.StartAnim(true);
					speakers[talkerIndex].SetAnimBool("lipflap", true);
				}
			}
		}
	}

	/// <summary>
	/// Finishes one step. It queues the option display for Update and opens canLeave, then either
	/// leaves, when a LEAVESTORY tag was accepted, or advances again when a CONTINUE tag asked for
	/// it.
	/// </summary>
	private void EndContinueStory() {
		if (!leaveStory) {
			ClearOptions();
			needsCheckOptions = true;
			// Global conversations already took their choices in PostContinueStory.
			if (speakers.Length > 0) {
				currentChoices = story.currentChoices;
			}
		}
		canLeave = true;
		if (leaveStory && canLeave) {
			LeaveStory();
		} else if (needsContinue) {
			ContinueStory();
		}
	}

	/// <summary>
	/// Advances the story by one step unless no story is held, a job is pending, a PAUSETIMER is
	/// running or a blocker is active. needsContinue is cleared first, so a CONTINUE tag carries
	/// over only if it is read again.
	/// </summary>
	public void ContinueStory() {
		needsContinue = false;
		if (story == null) {
			return;
		}
		if (waitingForContinue) {
			return;
		}
		if (pauseTimer.SetAndNotFinished) {
			return;
		}
		// Expired blockers are dropped here as well as in Update, so a blocker that is never
		// removed holds the story only until unblockAllTime.
		if (unblockAllTime < Time.timeSinceLevelLoad) {
			blockingObjects.Clear();
		}
		if (blockingObjects.Count > 0) {
			return;
		}
		if (leaveStory) {
			LeaveStory();
			return;
		}
		// With no more content and no choices, the story is over, and EndStory resets it.
		if (!story.canContinue && story.currentChoices.Count == 0) {
			EndStory();
		} else {
			// Either the story can continue, or this is the first step after a start or restart
			// and a line is already current.
			if (story.canContinue || !canLeave && !string.IsNullOrEmpty(story.currentText)) {
				// A normal step queues Continue on InkStoryLoader and returns; the rest happens in
				// FinishStoryContinue once Update sees the job done. The other case shows the line
				// that is already current, as after restarting a story that was left.
				if (canLeave || string.IsNullOrEmpty(story.currentText)) {
					SetupForStoryContinue();
					currentISLJob = InkStoryLoader.instance.Continue(story);
					leaveStory = false;
					storyTalker = null;
					waitingForContinue = true;
					return;
				} else {
					string storyContinueStr = story.currentText;
					PostContinueStory();
				}
			} else {
				// At a choice, only the current tags are processed, and then the options are
				// refreshed.
				CheckTags();
			}
			EndContinueStory();
		}
	}

	/// <summary>
	/// Hides every option mesh and both option hints.
	/// </summary>
	private void ClearOptions() {
		for (int a = 0; a < optionTextMeshes.Length; a++) {
			optionTextMeshes[a].gameObject.SetActive(false);
		}
		HintManager.StopHint(HintManager.Hints.CONVOPICK);
		if (interactiveHint != null) {
			interactiveHint.Deactivate();
		}
	}

	/// <summary>
	/// Runs from Update after the line's text animation ends. Example: three meshes and two choices
	/// show choices 0 and 1 and hide mesh 2. With no choices, the interactive hint is placed 0.06
	/// below the bottom of the last talker's text bounds, centred horizontally, and converted from
	/// the text's local space to world space.
	/// </summary>
	private void CheckOptions() {
		needsCheckOptions = false;
		for (int a = 0; a < optionTextMeshes.Length; a++) {
			if (a >= currentChoices.Count) {
				optionTextMeshes[a].gameObject.SetActive(false);
			} else {
				optionTextMeshes[a].text = currentChoices[a].text;
				optionTextMeshes[a].gameObject.SetActive(true);
			}
		}
		if (currentChoices.Count > 0) {
			HintManager.RequestHint(HintManager.Hints.CONVOPICK, false);
		} else if (interactiveHint != null && lastTalkerIndex >= 0 && lastTalkerIndex < speakers.Length) {
			TextMeshPro convoCloseText = speakers[lastTalkerIndex].textMesh;
			Bounds convoCloseTextBounds = convoCloseText.textBounds;
			Vector3 hintTextPositionLocal = new Vector3(convoCloseTextBounds.center.x, convoCloseTextBounds.min.y - 0.06f, 0f);
			interactiveHint.transform.position = convoCloseText.transform.TransformPoint(hintTextPositionLocal);
			interactiveHint.Activate();
			interactiveHint.SetInteractive(true);
		}
	}

	/// <summary>
	/// Ignored while a blocker is active. An index out of range is ignored after the hints are
	/// stopped.
	/// </summary>
	public void ChooseOption(int option) {
		if (interactiveHint != null) {
			interactiveHint.Deactivate();
		}
		if (unblockAllTime < Time.timeSinceLevelLoad) {
			blockingObjects.Clear();
		}
		if (blockingObjects.Count > 0) {
			return;
		}
		HintManager.StopHint(HintManager.Hints.CONVOPICK);
		if (story != null && story.currentChoices.Count > option && option >= 0) {
			story.ChooseChoiceIndex(option);
			// Makes the next displayed line use the CHOICESPEAKER talker.
			afterChoosingChoice = true;
			ContinueStory();
		}
	}

	/// <summary>
	/// Copies one Ink variable into the static globals. Strings and ints are stored, null values
	/// and other types are skipped, and any exception from the lookup is swallowed.
	/// </summary>
	private void GetExportVar(string varName) {
		try {
			var val = story.variablesState[varName];
			if (val == null) {
			} else if(val is string) {
				inkGlobalStrings[varName] = val as string;
			} else if(val is int) {
				inkGlobalInts[varName] = (int)val;
			}
		} catch (Exception) {
			//I don't really like this, but the ink library would throw an exception if our var weren't present.
			//The issue is, we don't know if the var wasn't present, or the ink library had some other error.
		}
	}

	/// <summary>
	/// Shared by LeaveStory and EndStory. It exports variables, removes the restrictions from
	/// LoadOrRestartSetup, hides text and options, and notifies OnLeaveConversation last.
	/// </summary>
	private void SharedStoryCleanup() {
		if (currentConversation == this) {
			currentConversation = null;
		}
		moveTalkerIndex = -1;
		lastTalkerIndex = -1;
		storyIsRunning = false;
		leaveStory = false;
		BirdAudioEffects.doRandomCalls = false;
		PlayerStartConversationTrigger.globalConversationRestartTimer.Set(2f);
		if (story != null) {
			if (!string.IsNullOrEmpty(extraExport)) {
				GetExportVar(extraExport);
			}

			List<string> globalTags = story.globalTags;
			if (globalTags != null) {
				for (int a = 0; a < globalTags.Count; a++) {
					// EXPORTVAR: name mirrors IMPORTVAR and uses the same ten-character prefix.
					if (globalTags[a].StartsWith("EXPORTVAR:")) {
						string varName = (globalTags[a].Substring(10)).Trim();
						GetExportVar(varName);
					}
				}
			}
		}
		if (disableWhistle) {
			PlayerWhistle.RemoveBlocker(this);
			HandAnimator.EnablePoint(this);
		}
		if (immobilizePlayer) {
			PlayerTeleport.RemoveImmobilizingObject(this);
			VRModeManager.instance.ClearFixedResetPosition();
		}
		if (disableInteractions) {
			HandInteraction.RemoveDisabler(this);
		}
		// With a conversation camera, activateOnFinishConvo and onConvoLeave wait for the fade
		// that follows Deactivate. Without a camera, only activateOnFinishConvo is applied, and it
		// is applied at once.
		if (convoCameraLocation) {
			ConversationCamera.instance.Deactivate();
			ConversationCamera.instance.OnFadeComplete += OnFinishConvoOnFadeComplete;
		} else if (activateOnFinishConvo != null) {
			activateOnFinishConvo.SetActive(true);
		}
		PlayerToolMelee.RemoveBatonDisablingObject(this);
		PanelUIRoot.RemoveDisabler(this);
		SetSpeakersActive(false);
		ClearOptions();
		lastTextAnim = null;
		for (int a = 0; a < activateWhileRunning.Length; a++) {
			activateWhileRunning[a].SetActive(false);
		}
		if (!IsGlobalConvo) {
			PlayerToolHand.leftHand.Anim.InventoryUp = false;
		}
		if (OnLeaveConversation != null) {
			OnLeaveConversation();
		}
	}

	/// <summary>
	/// Keeps the story's state, so a later BeginStory restarts where it stopped. PERSISTENT stories
	/// are also saved through InkManager.
	/// </summary>
	public void LeaveStory() {
		SharedStoryCleanup();

		if (story != null && persistent) {
			InkManager.instance.SaveStory(storyName, story);
		}
		canRestart = true;
	}

	/// <summary>
	/// Resets the story and disables the component. A story that cannot restart is also removed
	/// from InkManager's loaded stories, and DeletePersistentStory is called in every case.
	/// </summary>
	public void EndStory() {
		SharedStoryCleanup();
		story.ResetState();
		canRestart = restartAllowed;
		enabled = false;
		//if we're not going to be using this again, remove it
		if (!canRestart) {
			InkManager.instance.RemoveLoadedStory(storyName);
		}
		InkManager.instance.DeletePersistentStory(storyName);
	}

	public void AddBlockingObject(object obj) {
		AddBlockingObjectTime(obj, defaultMaxTime);
	}

	/// <summary>
	/// Extends the shared deadline to the latest requested time and adds the object only once.
	/// Example: at time 10, AddBlockingObject(A) sets the deadline to 12; at 11, a 0.5 second block
	/// on B leaves it at 12; after 12, both are cleared even if never removed.
	/// </summary>
	public void AddBlockingObjectTime(object obj, float maxTime) {
		float newValue = Time.timeSinceLevelLoad + maxTime;
		if (newValue > unblockAllTime) {
			unblockAllTime = newValue;
		}
		if (!blockingObjects.Contains(obj)) {
			blockingObjects.Add(obj);
		}
	}

	/// <summary>
	/// Removing the last blocker lets the next ContinueStory or Update proceed before the deadline.
	/// </summary>
	public void RemoveBlockingObject(object obj) {
		blockingObjects.Remove(obj);
	}

	/// <summary>
	/// Applies the current line's tags in order. Each tag runs in its own try block, so a failing
	/// tag is logged and later tags still run. Each length passed to Substring is the length of the
	/// tag's prefix, colon included.
	/// </summary>
	protected void CheckTags() {
		List<string> currentTags = story.currentTags;
		for (int a = 0; a < currentTags.Count; a++) {
			try {
				if (currentTags[a].StartsWith("LOADQUEST:")) {
					string questName = (currentTags[a].Substring(10)).Trim();
					QuestManager.instance.LoadQuest(questName);
				} else if (currentTags[a].StartsWith("COMPLETEQUEST:")) {
					string questName = (currentTags[a].Substring(14)).Trim();
					QuestManager.instance.CompleteQuest(questName);
				} else if (currentTags[a].StartsWith("COMPLETEOBJECTIVE:")) {
					string objectiveName = (currentTags[a].Substring(18)).Trim();
					ObjectiveManager.instance.CompleteObjective(objectiveName);
				} else if (currentTags[a].StartsWith("REMINDOBJECTIVE:")) {
					string objectiveName = currentTags[a].Substring(16).Trim();
					ObjectiveManager.instance.Remind(objectiveName);
				} else if (currentTags[a].StartsWith("LOADOBJECTIVE:")) {
					string objectiveName = (currentTags[a].Substring(14)).Trim();
					ObjectiveManager.instance.LoadObjective(objectiveName);
				} else if (currentTags[a].StartsWith("UNLOADOBJECTIVE:")) {
					string objectiveName = (currentTags[a].Substring(16)).Trim();
					ObjectiveManager.instance.UnloadObjective(objectiveName);
				} else if (currentTags[a].StartsWith("SPEAKER:")) {
					storyTalker = (currentTags[a].Substring(8)).Trim();
				} else if (currentTags[a] == "LEAVESTORY") {
					if (canLeave) {
						leaveStory = true;
					} else {
						suppressLine = true;
					}
				} else if (currentTags[a].StartsWith("DELETESTORY:")) {
					string deleteStoryName = (currentTags[a].Substring(12)).Trim();
					InkManager.instance.DeletePersistentStory(deleteStoryName);
				} else if (currentTags[a] == "CONTINUE") {
					needsContinue = true;
				} else if (currentTags[a].StartsWith("REMOVEITEM:")) {
					string removeItemString = currentTags[a].Substring(11);
					string item;
					int amt;
					int commaIndex = removeItemString.IndexOf(',');
					if (commaIndex == -1) {
						item = removeItemString.Trim();
						amt = 1;
					} else {
						item = removeItemString.Substring(0, commaIndex).Trim();
						string amtStr = removeItemString.Substring(commaIndex + 1);
						if (!int.TryParse(amtStr, out amt)) {
							throw new ArgumentException("Bad parameter in REMOVEITEM directive: " + removeItemString);
						}
					}
					PlayerInventory.instance.RemoveItem(item, amt);
				} else if (currentTags[a].StartsWith("GRANTITEM:")) {
					string grantItemString = currentTags[a].Substring(10);
					string item;
					int amt;
					int commaIndex = grantItemString.IndexOf(',');
					if (commaIndex == -1) {
						item = grantItemString.Trim();
						amt = 1;
					} else {
						item = grantItemString.Substring(0, commaIndex).Trim();
						string amtStr = grantItemString.Substring(commaIndex + 1);
						if (!int.TryParse(amtStr, out amt)) {
							throw new ArgumentException("Bad parameter in GRANTITEM directive: " + grantItemString);
						}
					}
					PlayerInventory.instance.AddItem(item, amt, true);
				} else if (currentTags[a].StartsWith("ACTIVATETEXT:")) {
					activateStoryText = currentTags[a].Substring(13);
				} else if (currentTags[a].StartsWith("PAUSETIMER:")) {
					string pauseTimeStr = currentTags[a].Substring(11);
					float pauseTime;
					if (float.TryParse(pauseTimeStr, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out pauseTime)) {
						pauseTimer.Set(pauseTime);
					}
				} else if (currentTags[a].StartsWith("FIREEVENT:")) {
					string eventName = currentTags[a].Substring(10);
					eventName = eventName.Trim();
					for (int ev = 0; ev < conversationEvents.Length; ev++) {
						if (conversationEvents[ev].key == eventName) {
							conversationEvents[ev].unityEvent.Invoke();
						}
					}
				} else if (currentTags[a].StartsWith("PLAYSOUND:")) {
					string soundName = currentTags[a].Substring(10);
					soundName = soundName.Trim();
					// Plays through the current talker's emitter when it has one, otherwise
					// through the default emitter, and otherwise through MasterAudio at this
					// object's position.
					AnimEventAudio soundEmitter = defaultSoundEmitter;
					if (!string.IsNullOrEmpty(storyTalker)) {
						for (int sp = 0; sp < speakers.Length; sp++) {
							if (speakers[sp].soundEmitter != null && speakers[sp].ownerName == storyTalker) {
								soundEmitter = speakers[sp].soundEmitter;
								break;
							}
						}
					}
					if (soundEmitter != null) {
						soundEmitter.PlaySound(soundName);
					} else {
						MasterAudio.PlaySound3DAtVector3AndForget(soundName, transform.position);
					}
				}
			} catch(System.Exception e) {
				Debug.LogException(e);
			}
		}
	}

	/// <summary>
	/// Context-menu helper that logs the story state as JSON; it needs a loaded story.
	/// </summary>
	[ContextMenu("test ink serialization")]
	private void TestInkSerialization() {
		string json = story.state.ToJson();
		Debug.Log("Serialized story state: " + json);
	}

	/// <summary>
	/// Text animation of the line being typed out. Options wait for it, and lipflap is cleared when
	/// it finishes.
	/// </summary>
	private ConversationTextAnimation lastTextAnim;

	/// <summary>
	/// Runs in a fixed order: the slide animation first, then restart and load polling, where an
	/// unfinished load ends the frame, then servicing of the continue job. Only after those come
	/// the blocker check, the one-frame skip, options and input.
	/// </summary>
	protected void Update() {
		
		if (moveTalkerIndex > -1 && moveStartTime >= 0f) {
			float xAmt = Time.timeSinceLevelLoad - moveStartTime;
			TextMeshPro tmp = speakers[moveTalkerIndex].textMesh;
			if (tmp.gameObject.activeInHierarchy) {
				// The previous text rises by moveOffset with a SmoothStep ease over 0.25 seconds;
				// at 0.125 seconds it has risen half way.
				float npVal = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(xAmt / 0.25f));
				Vector3 nPos = initialSpeakerTextPosition;
				nPos.y += moveOffset * npVal;
				tmp.transform.localPosition = nPos;
			}
			// lastTalkerIndex already holds the new talker. Its text rises from moveOffset below
			// rest with a square-root ease over 0.15 seconds; at 0.075 seconds it is still about
			// 29 percent of moveOffset below rest.
			TextMeshPro lastTmp = speakers[lastTalkerIndex].textMesh;
			if (lastTmp.gameObject.activeInHierarchy) {
				float opVal = Mathf.Pow(Mathf.Clamp01(xAmt / 0.15f), 0.5f);
				Vector3 lPos = initialSpeakerTextPosition;
				lPos.y -= moveOffset * (1f - opVal);
				lastTmp.transform.localPosition = lPos;
			}
			if (xAmt > 0.25f) {
				moveTalkerIndex = -1;
				moveStartTime = 0f;
			}
		}

		if (waitingForRestart && !WaitingOnConvoCamera) {
			RestartStoryInternal();
		}
		
		// The load is finished once InkManager returns the story by name. Until then, and until
		// the camera switch ends, the rest of Update is skipped.
		if (waitingForLoad) {
			if (WaitingOnConvoCamera) {
				//wait until the camera is ready
				return;
			} else {
				story = InkManager.instance.GetStory(storyName);
				if (story == null) {
					//not loaded yet
					return;
				} else {
					BeginStoryInternal();
				}
			}
		}

		// Each frame either finishes the job, logging any exception it captured, or answers
		// external functions that are blocked waiting for main-thread data.
		if (waitingForContinue) {
			if (InkStoryLoader.instance.IsDone(currentISLJob)) {
				InkStoryLoader.JobOutput jobOutput = InkStoryLoader.instance.GetResults(currentISLJob);
				if (jobOutput.ex != null) {
					Debug.LogException(jobOutput.ex);
				}
				FinishStoryContinue();
			} else {
				//fulfill off thread functions
				for (int a = 0; a < offThreadFunctions.Length; a++) {
					if (offThreadFunctions[a].waiting) {
						offThreadFunctions[a].waiting = false;
						offThreadFunctions[a].parm = offThreadFunctions[a].func(offThreadFunctions[a].parm);
						offThreadFunctions[a].resetEvent.Set();
					}
				}
			}
		}

		// Clears lipflap on every speaker once the typing finishes.
		if (lastTextAnim != null && lastTextAnim.isFinished) {
			SetAnimBoolImpl("lipflap", false);
			lastTextAnim = null;
		}

		// While any blocker is active, options, input and HUD auto-advance are skipped.
		if (unblockAllTime < Time.timeSinceLevelLoad) {
			blockingObjects.Clear();
		}
		if (blockingObjects.Count > 0) {
			return;
		}
		if (skipFrame) {
			skipFrame = false;
			return;
		}

		// Options appear only after the line's text animation finishes.
		if (needsCheckOptions && storyIsRunning && !leaveStory) {
			//wait until its done to see options
			if (lastTextAnim == null || lastTextAnim.isFinished) {
				CheckOptions();
			}
		}
		// A select or interact press on the right hand first finishes a line that is still typing;
		// a second press advances when no choices are pending.
		if (!IsGlobalConvo) {
			HandHandlerBase handRef = PlayerToolHand.rightHand.handHandler;
			if (handRef && (handRef.ConversationSelectDown || handRef.WorldInteractDown)) {
				if (storyIsRunning) {
					//if the text is still going, finish quickly
					if (lastTextAnim != null && !lastTextAnim.isFinished) {
						lastTextAnim.FinishQuickly();
						SetAnimBoolImpl("lipflap", false);
						lastTextAnim = null;
					} else if (currentChoices != null && currentChoices.Count == 0) {
						ContinueStory();
					}
				}
			}
		}
		// HUD conversations advance by themselves once a HUD message id is valid, the HUD has
		// shown all queued messages and no choice is pending.
		if (storyIsRunning && lastTextAnim == null && convoMessageID.IsValid && currentChoices != null && currentChoices.Count == 0 && HudConvoMessageManager.instance.QueueAndCurrentEmpty) {
			ContinueStory();
		}
	}
}
