/*
 * Singleton that keeps a millisecond clock running across app sessions and sets Unity's time scale
 * from a list of multipliers. Initialize registers the save types, reads a 64-bit base time stored
 * as two int fields and registers for save and reload. OnSaveAll writes base plus time since level
 * load back, and Reload reads the stored base again. Multipliers are keyed by source object, and
 * their product becomes Time.timeScale.
 */
using ExtensionMethods;
using static GameSave;
using System;
using System.Collections.Generic;
using UnityEngine;

// Persistent tiem across app reloads
public class TimeManager : IGameSaveMainObjectManual, IGameSaveReload
{
    private string guidBase64;
    private static readonly TimeManager _instance = new TimeManager();
    public static TimeManager instance
    {
        get {
            return _instance;
        }
    }

    /// <summary>
    /// Milliseconds carried over from earlier sessions; 0 until a saved value is loaded.
    /// </summary>
    private ulong globalBaseTime = 0;

    private List<KeyValuePair<object, float>> timescaleMods = new List<KeyValuePair<object, float>>();

    private float gameTimeScale = 1.0f;
    public float timeScale
    {
        get { return gameTimeScale; }
        private set {
            gameTimeScale = value;
            UpdateTimeScale();
        }
    }

    private byte[] guid = new System.Guid("02cf167c-63dd-467d-8bf5-6aa30b0db6ab").ToByteArray();

    public void Initialize ()
    {
        GameSave.AddClassType(typeof(TimeManager));
        GameSave.AddClassType(typeof(SaveableGlobalTime));
        // guidBase64 is only assigned here, and Reload and OnSaveAll pass it to every load and
        // save too.
        guidBase64 = System.Convert.ToBase64String(guid);

        // Load current save data
        object temp0;
        object temp1;
        // With no saved fields the zero defaults make the base time 0.
        int default0 = 0;
        int default1 = 0;
        temp0 = default0;
        temp1 = default1;
        GameSave.LoadField(guid, guidBase64, "baseTime0", typeof(int), out temp0, temp0);
        GameSave.LoadField(guid, guidBase64, "baseTime1", typeof(int), out temp1, temp1);

        // Add this save object and reload object to start listening to save and reloads
        GameSave.AddSaveObject(this);
        GameSave.AddReload(this);

        // Casting through uint stops sign extension: low -1 and high 1 give 0xFFFFFFFF | 1 << 32 =
        // 8589934591 ms rather than all bits set. The shift binds tighter than |.
        globalBaseTime = (ulong)(uint)(int)temp0 | ((ulong)(uint)(int)temp1) << 32;
    }

    void IGameSaveReload.Reload ()
    {
        // Load current save data
        object temp0;
        object temp1;
        int default0 = 0;
        int default1 = 0;
        temp0 = default0;
        temp1 = default1;
        GameSave.LoadField(guid, guidBase64, "baseTime0", typeof(int), out temp0, temp0);
        GameSave.LoadField(guid, guidBase64, "baseTime1", typeof(int), out temp1, temp1);

        globalBaseTime = (ulong)(uint)(int)temp0 | ((ulong)(uint)(int)temp1) << 32;
    }

    bool IGameSaveMainObjectManual.OnSaveAll (bool async)
    {
        // Get global time and store in 2 parts
        ulong globalTime = globalBaseTime + (ulong)(Time.timeSinceLevelLoad * 1000.0f);

        // The saved value is base plus elapsed level time in ms, added as ulong: a base of 5000
        // with 2.5 s elapsed stores 7500 as low 7500, high 0.
        GameSave.SaveField(guid, guidBase64, "baseTime0", (int)(globalTime & 0xFFFFFFFF));
        GameSave.SaveField(guid, guidBase64, "baseTime1", (int)((globalTime & 0xFFFFFFFF00000000) >> 32));

        return true;
    }

    // Make sure to only call this from the main thread
    public ulong GetGlobalTimeMilliseconds ()
    {
        // Here the sum is formed in float before the cast, so it carries float rounding once the
        // base grows large.
        return (ulong)(Time.timeSinceLevelLoad * 1000.0f + (float)globalBaseTime);
    }

    public void AddMod (object source, float multiplier)
    {
        // Duplicate sources are allowed and each multiplies in.
        timescaleMods.Add(new KeyValuePair<object, float>(source, multiplier));
        UpdateTimescaleMods();
    }

    public void RemoveMod (object source)
    {
        // Only the first entry for the source is removed.
        int found = FindMod(source);
        if (found >= 0) {
            timescaleMods.RemoveSwapAt(found);
            UpdateTimescaleMods();
        }
    }

    /// <summary>
    /// Replaces the first entry for the source, or adds one if none exists.
    /// </summary>
    public void UpdateMod (object source, float multiplier)
    {
        int found = FindMod(source);
        if (found >= 0) {
            timescaleMods[found] = new KeyValuePair<object, float>(source, multiplier);
            UpdateTimescaleMods();
        } else {
            AddMod(source, multiplier);
        }
    }

    private int FindMod (object source)
    {
        for (int i = 0; i < timescaleMods.Count; ++i) {
            if (timescaleMods[i].Key == source) {
                return i;
            }
        }
        return -1;
    }

    private void UpdateTimescaleMods ()
    {
        // Product of all multipliers, 1.0 when the list is empty: 0.5 and 2 give 1.0, and 0.5
        // alone halves Time.timeScale.
        float newScale = 1.0f;
        for (int i = 0; i < timescaleMods.Count; ++i) {
            newScale *= timescaleMods[i].Value;
        }

        gameTimeScale = newScale;
        UpdateTimeScale();
    }

    private void UpdateTimeScale ()
    {
        float currentScale = gameTimeScale;
        Time.timeScale = currentScale;
    }

    /// <summary>
    /// Two-int form of a 64-bit time; GlobalTime rebuilds it with the same unsigned casts, so
    /// splitting and rebuilding round-trip.
    /// </summary>
    public struct SaveableGlobalTime
    {
        [SaveElement]
        public int lowInt;
        [SaveElement]
        public int highInt;

        public SaveableGlobalTime (ulong time)
        {
            lowInt = ((int)(time & 0xFFFFFFFF));
            highInt = ((int)((time & 0xFFFFFFFF00000000) >> 32));
        }
        public SaveableGlobalTime (int lowInt, int highInt)
        {
            this.lowInt = lowInt;
            this.highInt = highInt;
        }

        public ulong GlobalTime
        {
            get { return ((ulong)(uint)lowInt) | ((ulong)(uint)highInt) << 32; }
        }
    }
}
