/*
 * Measures frame timing through static hooks and reacts to sustained overload. OnWaitForLastFrame
 * starts a wait stopwatch that OnAfterFrameStart stops, and OnAfterFrameStart also times the gap
 * since its own previous call, pushing both into a 70-frame buffer whose microsecond total it
 * keeps as a running sum. When that total passes rising thresholds, it first registers an
 * expensive-operation entry and flags vegetation panic, then sets globalPanic and turns shadows
 * off, each state held by a 0.25 s timer. The thresholds are only checked once a PerfWatch has run
 * Awake, and OnQualityChange keeps the shadow setting that ending a panic restores.
 */
using System;
using System.Diagnostics;
using AwesomeTechnologies;
using TMPro;
using UnityEngine;
using UnityEngine.XR;

public class PerfWatch : MonoBehaviour
{
	// (get) Token: 0x060004F8 RID: 1272 RVA: 0x00011301 File Offset: 0x0000F501
	// (set) Token: 0x060004F9 RID: 1273 RVA: 0x00011308 File Offset: 0x0000F508
	public static string onscreenError { get; set; }

	// (get) Token: 0x060004FA RID: 1274 RVA: 0x00011310 File Offset: 0x0000F510
	// (set) Token: 0x060004FB RID: 1275 RVA: 0x00011317 File Offset: 0x0000F517
	public static long LastPreloadingTicks { get; private set; }

	// (get) Token: 0x060004FC RID: 1276 RVA: 0x0001131F File Offset: 0x0000F51F
	// (set) Token: 0x060004FD RID: 1277 RVA: 0x00011326 File Offset: 0x0000F526
	public static long PrevPreloadingTicks { get; private set; }

	// (get) Token: 0x060004FE RID: 1278 RVA: 0x0001132E File Offset: 0x0000F52E
	public static float TimeSinceStartLastRender
	{
		get
		{
			// Reads the wait stopwatch live, so between OnWaitForLastFrame and the next
			// OnAfterFrameStart the value grows; afterwards it holds the last measured wait.
			return (float)PerfWatch.waitForFrameStopwatch.ElapsedTicks / 10000f;
		}
	}

	public static CircularBuffer<PerfWatch.FrameData> GetFrameDeltas()
	{
		return PerfWatch.frameDeltas;
	}

	// (get) Token: 0x06000500 RID: 1280 RVA: 0x0001134B File Offset: 0x0000F54B
	public static float PrevFrameWaitTimeMS
	{
		get
		{
			return PerfWatch.prevWaitForFrameFinishTime;
		}
	}

	// (get) Token: 0x06000501 RID: 1281 RVA: 0x00011352 File Offset: 0x0000F552
	public static float LastFrameWaitTimeMS
	{
		get
		{
			return PerfWatch.waitForFrameFinishTime;
		}
	}

	public static void OnAfterFrameStart()
	{
		// The first call finds the stopwatch stopped and records a zero delta. Every later call
		// measures the time since the previous call, because the stopwatch is restarted right
		// below.
		if (PerfWatch.stopWatch.IsRunning)
		{
			PerfWatch.stopWatch.Stop();
			PerfWatch.lastFrameDelta = (float)PerfWatch.stopWatch.ElapsedTicks / 10000f;
		}
		else
		{
			PerfWatch.lastFrameDelta = 0f;
		}
		PerfWatch.stopWatch.Reset();
		PerfWatch.stopWatch.Start();
		// The previous wait is shifted before it is overwritten, so PrevFrameWaitTimeMS and
		// LastFrameWaitTimeMS describe two consecutive frames.
		PerfWatch.prevWaitForFrameFinishTime = PerfWatch.waitForFrameFinishTime;
		if (PerfWatch.waitForFrameStopwatch.IsRunning)
		{
			PerfWatch.waitForFrameStopwatch.Stop();
			PerfWatch.waitForFrameFinishTime = (float)PerfWatch.waitForFrameStopwatch.ElapsedTicks / 10000f;
		}
		else
		{
			PerfWatch.waitForFrameFinishTime = 0f;
		}
		// A frame flagged by IgnoreNextFrame is left out of the buffer and the total, and the flag
		// clears after that one frame.
		if (!PerfWatch.ignoringNextFrame)
		{
			// The running total is adjusted by subtracting the entry read at Get(0) before Insert
			// and adding the entry read at Get(-1) after it, rather than re-summing all 70 entries
			// each frame.
			long prevTotal = PerfWatch.totalUsecInBuffer;
			PerfWatch.FrameData frameData = PerfWatch.frameDeltas.Get(0);
			PerfWatch.totalUsecInBuffer = prevTotal - (long)frameData.frameDelta;
			PerfWatch.frameDeltas.Insert(new PerfWatch.FrameData(PerfWatch.lastFrameDelta, PerfWatch.waitForFrameFinishTime));
			long trimmedTotal = PerfWatch.totalUsecInBuffer;
			frameData = PerfWatch.frameDeltas.Get(-1);
			PerfWatch.totalUsecInBuffer = trimmedTotal + (long)frameData.frameDelta;
		}
		else
		{
			PerfWatch.ignoringNextFrame = false;
		}
		// Panic is held off until the player has spawned, while the loading screen was shown last
		// frame, and when selfDisable is set. Holding it off also ends any active panic in the
		// checks below.
		bool allowPanic = true;
		if (!PlayerSpawning.SpawnSucceeded)
		{
			allowPanic = false;
		}
		if (LoadingScreen.instance.screenOnLastFrame)
		{
			allowPanic = false;
		}
		if (PerfWatch.instance != null)
		{
			if (PerfWatch.instance.selfDisable)
			{
				allowPanic = false;
			}
			// For example, 68 frames at 16,666 µs plus 2 frames at 33,332 µs total 1,199,952 µs,
			// which starts compensation.
			if (PerfWatch.totalUsecInBuffer >= 1199952L && allowPanic)
			{
				// The entry actions run only when the timer is not yet set. Each further
				// over-threshold frame just re-arms it for 0.25 s, so the state is released only
				// once the timer can finish without being re-armed.
				if (!PerfWatch.compensationTimer.IsSet)
				{
					ExpensiveOperationManager.instance.AddExpensiveOperation(PerfWatch.instance.perfWatchOverload, 20f);
					VegetationSystem.PerfPanic = true;
				}
				PerfWatch.compensationTimer.Set(0.25f);
			}
			if (PerfWatch.totalUsecInBuffer >= 1233284L && allowPanic)
			{
				if (!PerfWatch.panicTimer.IsSet)
				{
					PerfWatch.globalPanic = true;
					QualitySettings.shadows = ShadowQuality.Disable;
				}
				PerfWatch.panicTimer.Set(0.25f);
				// The fail flag is cleared only when the panic timer is released below.
				if (PerfWatch.totalUsecInBuffer >= 1266616L)
				{
					PerfWatch.currentPanicIsFail = true;
				}
			}
			// Shadows are restored from defaultShadowQuality, the value OnQualityChange recorded,
			// rather than from a fixed setting.
			if (PerfWatch.panicTimer.IsSet && (PerfWatch.panicTimer.finished || !allowPanic))
			{
				PerfWatch.globalPanic = false;
				PerfWatch.panicTimer.Clear();
				PerfWatch.currentPanicIsFail = false;
				QualitySettings.shadows = PerfWatch.defaultShadowQuality;
			}
			if (PerfWatch.compensationTimer.IsSet && (PerfWatch.compensationTimer.finished || !allowPanic))
			{
				VegetationSystem.PerfPanic = false;
				ExpensiveOperationManager.instance.RemoveExpensiveOperation(PerfWatch.instance.perfWatchOverload);
				PerfWatch.compensationTimer.Clear();
			}
		}
	}

	public static void OnWaitForLastFrame()
	{
		PerfWatch.waitForFrameStopwatch.Reset();
		PerfWatch.waitForFrameStopwatch.Start();
	}

	public static void IgnoreNextFrame()
	{
		PerfWatch.ignoringNextFrame = true;
	}

	public static void OnPreUpdatePreloading()
	{
		PerfWatch.preloadStopwatch.Reset();
		PerfWatch.preloadStopwatch.Start();
	}

	public static void OnPostUpdatePreloading()
	{
		// Pairs with OnPreUpdatePreloading, and the prior reading moves to PrevPreloadingTicks.
		PerfWatch.PrevPreloadingTicks = PerfWatch.LastPreloadingTicks;
		PerfWatch.LastPreloadingTicks = PerfWatch.preloadStopwatch.ElapsedTicks;
		float preloadMs = (float)PerfWatch.LastPreloadingTicks / 10000f;
		// Preload times of 1 ms or less are reported as zero expense; for example, 0.8 ms sends 0
		// and 2.5 ms sends 2.5.
		if (preloadMs > 1f)
		{
			ExpensiveOperationManager.instance.SetPreloadExpense(preloadMs);
			return;
		}
		ExpensiveOperationManager.instance.SetPreloadExpense(0f);
	}

	private void Awake()
	{
		if (this.textMesh != null)
		{
			this.textMesh.gameObject.SetActive(false);
		}
		PerfWatch.instance = this;
		// Running the after-change branch once captures the starting shadow setting before any
		// panic can disable shadows.
		VRModeManager.instance.OnQualityChange += this.OnQualityChange;
		this.OnQualityChange(false, false);
	}

	private void OnQualityChange(bool before, bool vr)
	{
		// Before a quality change, shadows that a panic disabled are put back to the recorded
		// default. After the change, the new setting becomes the default, and shadows are switched
		// off again while wasLoading is set.
		if (before && PerfWatch.shadowsSet)
		{
			QualitySettings.shadows = PerfWatch.defaultShadowQuality;
		}
		if (!before)
		{
			PerfWatch.shadowsSet = true;
			PerfWatch.defaultShadowQuality = QualitySettings.shadows;
			if (this.wasLoading)
			{
				QualitySettings.shadows = ShadowQuality.Disable;
			}
		}
	}

	private void Update()
	{
		float ms;
		// The last GPU time is kept when XR reports none for this frame.
		if (XRStats.TryGetGPUTimeLastFrame(out ms))
		{
			this.gpuTimeLastFrame = ms;
		}
	}

	private static Stopwatch preloadStopwatch = new Stopwatch();

	public static Stopwatch stopWatch = new Stopwatch();

	public static Stopwatch waitForFrameStopwatch = new Stopwatch();

	[SerializeField]
	private bool alwaysShow;

	[SerializeField]
	private TextMeshPro textMesh;

	private static PerfWatch instance;

	private const int secToUsec = 1000000;

	private const int msecToUsec = 1000;

	private const int secToMsec = 1000;

	private const int framesInBuffer = 70;

	private const int dropFramesBeforeCompensation = 2;

	private const int dropFramesBeforePanic = 4;

	private const int dropFramesBeforeFail = 6;

	private const int usecPerFrameMax = 16666;

	private const float fullSpeedTime = 1166666.6f;

	/// <summary>
	/// 70 frames at 16,666 µs come to 1,166,620 µs. This threshold and the two below add 2, 4 and 6
	/// frames' worth (33,332, 66,664 and 99,996 µs), matching the dropFrames constants.
	/// </summary>
	private const int compensateAtTime = 1199952;

	private const int panicAtTime = 1233284;

	private const int failAtTime = 1266616;

	/// <summary>
	/// Holds per-frame data in microseconds; totalUsecInBuffer is the running sum of its frameDelta
	/// values.
	/// </summary>
	private static CircularBuffer<PerfWatch.FrameData> frameDeltas = new CircularBuffer<PerfWatch.FrameData>(70);

	private static long totalUsecInBuffer = 0L;

	private const float secondsToClear = 0.25f;

	private static long frameStartTicks = 0L;

	private static float lastFrameDelta = 0f;

	private static long waitForFrameFinishStartTicks = 0L;

	private static float waitForFrameFinishTime = 0f;

	private static float prevWaitForFrameFinishTime = 0f;

	private static SimpleTimerReal compensationTimer;

	private static SimpleTimerReal panicTimer;

	private static bool ignoringNextFrame = false;

	private bool wasLoading;

	protected bool selfDisable;

	public static bool KeepPostProcessForLoading = true;

	public static bool KeepShadowsForLoading = true;

	public static bool globalPanic;

	private static bool currentPanicIsFail;

	public static ShadowQuality defaultShadowQuality;

	private static bool shadowsSet;

	private static bool setExpensiveOp;

	private PerfWatch.PerfWatchOverload perfWatchOverload = new PerfWatch.PerfWatchOverload();

	private Color currentColor = Color.white;

	private float gpuTimeLastFrame;

	private int droppedCount;

	private int totalCount;

	private class PerfWatchOverload
	{
		public override string ToString()
		{
			return "PerfWatchOverload";
		}
	}

	[Serializable]
	public struct FrameData
	{
		public FrameData(float delta, float wait)
		{
			// Converts milliseconds to whole microseconds; for example, 16.7 ms becomes 16700.
			this.frameDelta = Mathf.RoundToInt(delta * 1000f);
			this.frameWait = Mathf.RoundToInt(wait * 1000f);
		}

		public int frameDelta;

		public int frameWait;
	}
}
