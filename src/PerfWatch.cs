using System;
using System.Diagnostics;
using AwesomeTechnologies;
using TMPro;
using UnityEngine;
using UnityEngine.XR;

// Token: 0x020000A5 RID: 165
public class PerfWatch : MonoBehaviour
{
	// Token: 0x17000082 RID: 130
	// (get) Token: 0x060004F8 RID: 1272 RVA: 0x00011301 File Offset: 0x0000F501
	// (set) Token: 0x060004F9 RID: 1273 RVA: 0x00011308 File Offset: 0x0000F508
	public static string onscreenError { get; set; }

	// Token: 0x17000083 RID: 131
	// (get) Token: 0x060004FA RID: 1274 RVA: 0x00011310 File Offset: 0x0000F510
	// (set) Token: 0x060004FB RID: 1275 RVA: 0x00011317 File Offset: 0x0000F517
	public static long LastPreloadingTicks { get; private set; }

	// Token: 0x17000084 RID: 132
	// (get) Token: 0x060004FC RID: 1276 RVA: 0x0001131F File Offset: 0x0000F51F
	// (set) Token: 0x060004FD RID: 1277 RVA: 0x00011326 File Offset: 0x0000F526
	public static long PrevPreloadingTicks { get; private set; }

	// Token: 0x17000085 RID: 133
	// (get) Token: 0x060004FE RID: 1278 RVA: 0x0001132E File Offset: 0x0000F52E
	public static float TimeSinceStartLastRender
	{
		get
		{
			// Ticks divided by 10000 give milliseconds only when Stopwatch ticks are 100 ns, as on
			// Mono/Unity.
			return (float)PerfWatch.waitForFrameStopwatch.ElapsedTicks / 10000f;
		}
	}

	// Token: 0x060004FF RID: 1279 RVA: 0x00011344 File Offset: 0x0000F544
	public static CircularBuffer<PerfWatch.FrameData> GetFrameDeltas()
	{
		return PerfWatch.frameDeltas;
	}

	// Token: 0x17000086 RID: 134
	// (get) Token: 0x06000500 RID: 1280 RVA: 0x0001134B File Offset: 0x0000F54B
	public static float PrevFrameWaitTimeMS
	{
		get
		{
			return PerfWatch.prevWaitForFrameFinishTime;
		}
	}

	// Token: 0x17000087 RID: 135
	// (get) Token: 0x06000501 RID: 1281 RVA: 0x00011352 File Offset: 0x0000F552
	public static float LastFrameWaitTimeMS
	{
		get
		{
			return PerfWatch.waitForFrameFinishTime;
		}
	}

	// Token: 0x06000502 RID: 1282 RVA: 0x00011359 File Offset: 0x0000F559
	public static void OnAfterFrameStart()
	{
		if (PerfWatch.stopWatch.IsRunning)
		{
			PerfWatch.stopWatch.Stop();
			// The first frame, with no running watch, counts as zero.
			PerfWatch.lastFrameDelta = (float)PerfWatch.stopWatch.ElapsedTicks / 10000f;
		}
		else
		{
			PerfWatch.lastFrameDelta = 0f;
		}
		PerfWatch.stopWatch.Reset();
		PerfWatch.stopWatch.Start();
		// The previous wait is kept so PrevFrameWaitTimeMS reports one frame back.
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
		if (!PerfWatch.ignoringNextFrame)
		{
			long num = PerfWatch.totalUsecInBuffer;
			PerfWatch.FrameData frameData = PerfWatch.frameDeltas.Get(0);
			// Running sum: the oldest entry's delta is subtracted before insert and the newest
			// added after, so the total covers the last 70 frames in microseconds.
			PerfWatch.totalUsecInBuffer = num - (long)frameData.frameDelta;
			PerfWatch.frameDeltas.Insert(new PerfWatch.FrameData(PerfWatch.lastFrameDelta, PerfWatch.waitForFrameFinishTime));
			long num2 = PerfWatch.totalUsecInBuffer;
			frameData = PerfWatch.frameDeltas.Get(-1);
			PerfWatch.totalUsecInBuffer = num2 + (long)frameData.frameDelta;
		}
		else
		{
			PerfWatch.ignoringNextFrame = false;
		}
		bool flag = true;
		if (!PlayerSpawning.SpawnSucceeded)
		{
			flag = false;
		}
		if (LoadingScreen.instance.screenOnLastFrame)
		{
			flag = false;
		}
		if (PerfWatch.instance != null)
		{
			if (PerfWatch.instance.selfDisable)
			{
				flag = false;
			}
			// 1199952 us over 70 frames is about 2 frames over 16666 us each, so compensation adds
			// an expensive operation and a vegetation panic.
			if (PerfWatch.totalUsecInBuffer >= 1199952L && flag)
			{
				if (!PerfWatch.compensationTimer.IsSet)
				{
					ExpensiveOperationManager.instance.AddExpensiveOperation(PerfWatch.instance.perfWatchOverload, 20f);
					VegetationSystem.PerfPanic = true;
				}
				// Rearmed every frame while over the limit, so it clears 0.25 s after the load
				// drops.
				PerfWatch.compensationTimer.Set(0.25f);
			}
			// About 4 dropped frames: shadows are turned off until the panic clears.
			if (PerfWatch.totalUsecInBuffer >= 1233284L && flag)
			{
				if (!PerfWatch.panicTimer.IsSet)
				{
					PerfWatch.globalPanic = true;
					QualitySettings.shadows = ShadowQuality.Disable;
				}
				PerfWatch.panicTimer.Set(0.25f);
				// About 6 dropped frames marks the panic as a failure.
				if (PerfWatch.totalUsecInBuffer >= 1266616L)
				{
					PerfWatch.currentPanicIsFail = true;
				}
			}
			if (PerfWatch.panicTimer.IsSet && (PerfWatch.panicTimer.finished || !flag))
			{
				PerfWatch.globalPanic = false;
				PerfWatch.panicTimer.Clear();
				PerfWatch.currentPanicIsFail = false;
				// Shadows return to the quality level saved in OnQualityChange.
				QualitySettings.shadows = PerfWatch.defaultShadowQuality;
			}
			if (PerfWatch.compensationTimer.IsSet && (PerfWatch.compensationTimer.finished || !flag))
			{
				VegetationSystem.PerfPanic = false;
				ExpensiveOperationManager.instance.RemoveExpensiveOperation(PerfWatch.instance.perfWatchOverload);
				PerfWatch.compensationTimer.Clear();
			}
		}
	}

	// Token: 0x06000503 RID: 1283 RVA: 0x0001139B File Offset: 0x0000F59B
	public static void OnWaitForLastFrame()
	{
		PerfWatch.waitForFrameStopwatch.Reset();
		PerfWatch.waitForFrameStopwatch.Start();
	}

	// Token: 0x06000504 RID: 1284 RVA: 0x000113B1 File Offset: 0x0000F5B1
	public static void IgnoreNextFrame()
	{
		PerfWatch.ignoringNextFrame = true;
	}

	// Token: 0x06000505 RID: 1285 RVA: 0x000113B9 File Offset: 0x0000F5B9
	public static void OnPreUpdatePreloading()
	{
		PerfWatch.preloadStopwatch.Reset();
		PerfWatch.preloadStopwatch.Start();
	}

	// Token: 0x06000506 RID: 1286 RVA: 0x000113D0 File Offset: 0x0000F5D0
	public static void OnPostUpdatePreloading()
	{
		// Keeps the previous value so callers can compare two preload passes.
		PerfWatch.PrevPreloadingTicks = PerfWatch.LastPreloadingTicks;
		PerfWatch.LastPreloadingTicks = PerfWatch.preloadStopwatch.ElapsedTicks;
		float num = (float)PerfWatch.LastPreloadingTicks / 10000f;
		// Preloads of 1 ms or less are reported as no cost.
		if (num > 1f)
		{
			ExpensiveOperationManager.instance.SetPreloadExpense(num);
			return;
		}
		ExpensiveOperationManager.instance.SetPreloadExpense(0f);
	}

	// Token: 0x06000507 RID: 1287 RVA: 0x00011428 File Offset: 0x0000F628
	private void Awake()
	{
		if (this.textMesh != null)
		{
			this.textMesh.gameObject.SetActive(false);
		}
		PerfWatch.instance = this;
		VRModeManager.instance.OnQualityChange += this.OnQualityChange;
		// Called directly once so the default shadow quality is captured at startup.
		this.OnQualityChange(false, false);
	}

	// Token: 0x06000508 RID: 1288 RVA: 0x00011474 File Offset: 0x0000F674
	private void OnQualityChange(bool before, bool vr)
	{
		// Before a quality change, shadows the panic may have disabled are restored so the new
		// level starts from the real setting.
		if (before && PerfWatch.shadowsSet)
		{
			QualitySettings.shadows = PerfWatch.defaultShadowQuality;
		}
		if (!before)
		{
			PerfWatch.shadowsSet = true;
			// After a change the new shadow setting becomes the default panic recovery restores.
			PerfWatch.defaultShadowQuality = QualitySettings.shadows;
			if (this.wasLoading)
			{
				QualitySettings.shadows = ShadowQuality.Disable;
			}
		}
	}

	// Token: 0x06000509 RID: 1289 RVA: 0x00011498 File Offset: 0x0000F698
	private void Update()
	{
		float ms;
		if (XRStats.TryGetGPUTimeLastFrame(out ms))
		{
			this.gpuTimeLastFrame = ms;
		}
	}

	// Token: 0x0400048A RID: 1162
	private static Stopwatch preloadStopwatch = new Stopwatch();

	// Token: 0x0400048B RID: 1163
	public static Stopwatch stopWatch = new Stopwatch();

	// Token: 0x0400048C RID: 1164
	public static Stopwatch waitForFrameStopwatch = new Stopwatch();

	// Token: 0x0400048D RID: 1165
	[SerializeField]
	private bool alwaysShow;

	// Token: 0x0400048E RID: 1166
	[SerializeField]
	private TextMeshPro textMesh;

	// Token: 0x0400048F RID: 1167
	private static PerfWatch instance;

	// Token: 0x04000490 RID: 1168
	private const int secToUsec = 1000000;

	// Token: 0x04000491 RID: 1169
	private const int msecToUsec = 1000;

	// Token: 0x04000492 RID: 1170
	private const int secToMsec = 1000;

	// Token: 0x04000493 RID: 1171
	private const int framesInBuffer = 70;

	// Token: 0x04000494 RID: 1172
	private const int dropFramesBeforeCompensation = 2;

	// Token: 0x04000495 RID: 1173
	private const int dropFramesBeforePanic = 4;

	// Token: 0x04000496 RID: 1174
	private const int dropFramesBeforeFail = 6;

	// Token: 0x04000497 RID: 1175
	private const int usecPerFrameMax = 16666;

	// Token: 0x04000498 RID: 1176
	private const float fullSpeedTime = 1166666.6f;

	// Token: 0x04000499 RID: 1177
	private const int compensateAtTime = 1199952;

	// Token: 0x0400049A RID: 1178
	private const int panicAtTime = 1233284;

	// Token: 0x0400049B RID: 1179
	private const int failAtTime = 1266616;

	// Token: 0x0400049C RID: 1180
	private static CircularBuffer<PerfWatch.FrameData> frameDeltas = new CircularBuffer<PerfWatch.FrameData>(70);

	// Token: 0x0400049D RID: 1181
	private static long totalUsecInBuffer = 0L;

	// Token: 0x0400049E RID: 1182
	private const float secondsToClear = 0.25f;

	// Token: 0x0400049F RID: 1183
	private static long frameStartTicks = 0L;

	// Token: 0x040004A0 RID: 1184
	private static float lastFrameDelta = 0f;

	// Token: 0x040004A1 RID: 1185
	private static long waitForFrameFinishStartTicks = 0L;

	// Token: 0x040004A2 RID: 1186
	private static float waitForFrameFinishTime = 0f;

	// Token: 0x040004A3 RID: 1187
	private static float prevWaitForFrameFinishTime = 0f;

	// Token: 0x040004A4 RID: 1188
	private static SimpleTimerReal compensationTimer;

	// Token: 0x040004A5 RID: 1189
	private static SimpleTimerReal panicTimer;

	// Token: 0x040004A8 RID: 1192
	private static bool ignoringNextFrame = false;

	// Token: 0x040004A9 RID: 1193
	private bool wasLoading;

	// Token: 0x040004AA RID: 1194
	protected bool selfDisable;

	// Token: 0x040004AB RID: 1195
	public static bool KeepPostProcessForLoading = true;

	// Token: 0x040004AC RID: 1196
	public static bool KeepShadowsForLoading = true;

	// Token: 0x040004AD RID: 1197
	public static bool globalPanic;

	// Token: 0x040004AE RID: 1198
	private static bool currentPanicIsFail;

	// Token: 0x040004AF RID: 1199
	public static ShadowQuality defaultShadowQuality;

	// Token: 0x040004B0 RID: 1200
	private static bool shadowsSet;

	// Token: 0x040004B1 RID: 1201
	private static bool setExpensiveOp;

	// Token: 0x040004B2 RID: 1202
	private PerfWatch.PerfWatchOverload perfWatchOverload = new PerfWatch.PerfWatchOverload();

	// Token: 0x040004B3 RID: 1203
	private Color currentColor = Color.white;

	// Token: 0x040004B4 RID: 1204
	private float gpuTimeLastFrame;

	// Token: 0x040004B5 RID: 1205
	private int droppedCount;

	// Token: 0x040004B6 RID: 1206
	private int totalCount;

	// Token: 0x0200019E RID: 414
	private class PerfWatchOverload
	{
		// Token: 0x06000967 RID: 2407 RVA: 0x0001D685 File Offset: 0x0001B885
		public override string ToString()
		{
			return "PerfWatchOverload";
		}
	}

	// Token: 0x0200019F RID: 415
	[Serializable]
	public struct FrameData
	{
		// Token: 0x06000968 RID: 2408 RVA: 0x0001D68C File Offset: 0x0001B88C
		public FrameData(float delta, float wait)
		{
			// Milliseconds are stored as whole microseconds, e.g. 16.6666 ms becomes 16667.
			this.frameDelta = Mathf.RoundToInt(delta * 1000f);
			this.frameWait = Mathf.RoundToInt(wait * 1000f);
		}

		// Token: 0x04000C67 RID: 3175
		public int frameDelta;

		// Token: 0x04000C68 RID: 3176
		public int frameWait;
	}
}
