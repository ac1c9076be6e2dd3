/*
 * Saves game objects into named save slots by finding, through reflection, the members marked
 * SaveElement and storing each one as a flat key/value entry under the object's GUID. The static
 * GameSave facade passes storage calls to one GameSaveManager. The manager drives a
 * GameSaveReadWriteBase backend and constructs the file backend, which holds a slot in memory as
 * int, float and string tables and writes them to a binary file. A second backend stores the same
 * entries as PlayerPrefs keys. Registered objects are saved either in one pass or spread over
 * frames; the spread save swaps Unity's player loop for one whose Update slot runs OnSaveUpdate.
 * Initialize must run before any save, because it builds both player loops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using UnityEngine;
using UnityEngine.Experimental.LowLevel;
using UnityEngine.SceneManagement;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

public static partial class GameSave {
    /// <summary>
    /// Objects that SaveAll visits. Being a HashSet, registering the same object twice keeps one
    /// entry, and the visiting order is not guaranteed to follow registration order.
    /// </summary>
    private static HashSet<IGameSaveMainObjectBase> allSaveObjects = new HashSet<IGameSaveMainObjectBase>();
    /// <summary>
    /// Built during GameSave's static initialization. Its constructor selects the default slot, and
    /// with the file backend that also reads the slot's file from disk.
    /// </summary>
    private static readonly GameSaveManager manager = new GameSaveManager();
    /// <summary>
    /// Listeners for ReloadAll, called in the order they were added. Nothing here removes them, and
    /// a List keeps duplicates, so an object added twice reloads twice.
    /// </summary>
    private static List<IGameSaveReload> reloadObjects = new List<IGameSaveReload>();

    /// <summary>
    /// Save methods. Returns the object's guidBase64.
    /// </summary>
    public static string Save(byte[] guidBytes, object obj, string guidBase64 = null) {
        // Writes every SaveElement member of obj under the object's GUID into the current slot's
        // in-memory data; nothing reaches disk until WriteToDisk. With the file backend the
        // manager creates, the returned string is the guidBase64 argument unchanged, so it can be
        // null.
        return manager.Save(guidBytes, obj, guidBase64);
    }
    /// <summary>
    /// Load methods. Returns true on success.
    /// </summary>
    public static bool Load(byte[] guidBytes, object obj, string guidBase64 = null) {
        // Reads stored members back into obj and leaves any member with no stored value as it was.
        // Then calls OnLoaded if obj implements IGameSaveNotifyLoad. Returns false when at least
        // one member was missing, even though the other members were still applied.
        return manager.Load(guidBytes, obj, guidBase64);
    }

    public static void AddReload(IGameSaveReload reloadObject) {
        reloadObjects.Add(reloadObject);
    }

    /// <summary>
    /// Registers an object so that every later SaveAll visits it.
    /// </summary>
    public static void AddSaveObject(IGameSaveMainObjectBase newObject) {
        allSaveObjects.Add(newObject);
    }
    public static void RemoveSaveObject(IGameSaveMainObjectBase newObject) {
        allSaveObjects.Remove(newObject);
    }

    /// <summary>
    /// Removes the object's stored data from the current slot in memory only. The file backend
    /// ignores type and guidBase64 and drops every int, float and string entry under the GUID built
    /// from guidBytes.
    /// </summary>
    public static void DeleteSaveObject(Type type, byte[] guidBytes, string guidBase64 = null) {
        manager.DeleteObject(type, guidBytes, guidBase64);
    }

    /// <summary>
    /// Writes one value under fieldName without touching the object's other members. value must not
    /// be null, because its runtime type chooses the writer. A type with no writer that is not a
    /// list or dictionary is written as a nested class under fieldName plus an asterisk.
    /// </summary>
    public static string SaveField(byte[] guidBytes, string guidBase64, string fieldName, object value) {
        return manager.SaveField(guidBytes, guidBase64, fieldName, value);
    }

    /// <summary>
    /// Reads one value of the given type; when nothing is stored under fieldName, val is set to
    /// original. The success flag is not returned: the returned string is the object's guidBase64.
    /// </summary>
    public static string LoadField(byte[] guidBytes, string guidBase64, string fieldName, Type type, out object val, object original) {
        return manager.LoadField(guidBytes, guidBase64, fieldName, type, out val, original);
    }

    /// <summary>
    /// Switches the active slot and turns on explore mode when the prefix is EXPLORE. With the file
    /// backend, a different prefix discards the in-memory data and loads that slot's file. The same
    /// prefix reloads the file over any unsaved changes.
    /// </summary>
    public static void SetSaveSlot(string slotPrefix) {
        manager.SetSaveSlot(slotPrefix);
    }
    /// <summary>
    /// Deletes the slot's file. If it is the active slot, its in-memory data is cleared too, so a
    /// later WriteToDisk writes an empty save.
    /// </summary>
    public static void DeleteSaveSlot(string slotPrefix) {
        manager.DeleteSaveSlot(slotPrefix);
    }
    /// <summary>
    /// True when the slot's file exists on disk; data saved in memory but not yet written does not
    /// count.
    /// </summary>
    public static bool HasSaveInSlot(string slotPrefix) {
        return manager.HasSaveInSlot(slotPrefix);
    }
    public static bool IsExploreSave {
        get {
            return manager.IsExploreSave;
        }
    }
    public static string GetSaveSlot() {
        return manager.GetSaveSlot();
    }
    public static bool IsManagerReady() {
        return manager.IsReady();
    }
    /// <summary>
    /// Reflects the backend's PerformingThreadUnsafeAction flag. While it is set, the reflective
    /// Write and TryRead throw, as do the file backend's slot, disk and delete operations.
    /// </summary>
    public static bool IsBusy {
        get {
            return manager.IsBusy;
        }
    }

    /// <summary>
    /// Calls Reload on each listener in registration order. It loads no data itself; each listener
    /// decides what to re-read.
    /// </summary>
    public static void ReloadAll() {
        for (int i = 0; i < reloadObjects.Count; i++) {
            reloadObjects[i].Reload();
        }
    }

    public static void DeleteAll() {
        manager.DeleteAll();
    }

    /// <summary>
    /// Writes the active slot's in-memory tables to disk. The file backend shown does this
    /// synchronously, on the calling thread.
    /// </summary>
    public static void WriteToDisk() {
        manager.WriteToDisk();
    }

    /// <summary>
    /// Starts a save that also writes to disk once all objects are saved. The result of SaveAll is
    /// dropped, so when CanSave is false this call does nothing and gives no sign of it.
    /// </summary>
    public static void SaveAndWriteToDisk() {
        SaveAll(true);
    }

    #region Async Save
    /// <summary>
    /// Chooses, inside SaveAll, between the save spread over frames and the single-pass save.
    /// </summary>
    private static readonly bool performAsyncSave = true;

    /// <summary>
    /// Walks allSaveObjects across frames during the save phase of an async save. Set to null once
    /// every object has been saved.
    /// </summary>
    private static IEnumerator<IGameSaveMainObjectBase> asyncSaveEnum;
    /// <summary>
    /// Unity's default loop plus the PerfWatch and Updater entries that Initialize adds. Reinstated
    /// when an async save finishes.
    /// </summary>
    private static PlayerLoopSystem defaultPlayerLoop;
    /// <summary>
    /// Loop installed for the length of an async save. FixedUpdate, PreUpdate and PreLateUpdate are
    /// dropped, and Update is replaced by OnSaveUpdate, so the engine's usual Update-phase systems
    /// do not run while saving.
    /// </summary>
    private static PlayerLoopSystem savePlayerLoop;
    private static bool writeAsyncSaveToDisk;
    /// <summary>
    /// Phase marker for OnSaveUpdate: -1 while objects are still being saved, then a countdown of
    /// finishing frames that starts at 6.
    /// </summary>
    private static int finishAsyncFrameCount;
    /// <summary>
    /// Set once the backend reports that the disk write started by the async save has ended, so
    /// OnSaveUpdate stops polling.
    /// </summary>
    private static bool asyncDiskWriteFinished;
    /// <summary>
    /// True from the start of a save until it has fully finished, including an async save's
    /// finishing frames. CanSave refuses a new save while it is set.
    /// </summary>
    private static bool performingSave;

    // How many frames should the save time take. Only used in the editor to see how long an async save takes
    private static int fakeAsyncTakesAtLeastFrames = 0;
    // How many copies of the save should we copy async? For profiling/stress testing
    private static int testAsyncSaveCopies = 0;
    // Has the current object completed its save? 
    private static bool currentObjectComplete;

    /// <summary>
    /// Raised at the start of every frame of the save phase, before any object is saved that frame.
    /// It is not raised during the finishing frames.
    /// </summary>
    public static event Action AsyncSaveUpdates;

    /// <summary>
    /// Starts an async save; the actual work happens in OnSaveUpdate on later frames. Requires
    /// Initialize to have run, because savePlayerLoop is the loop installed here.
    /// </summary>
    private static void PerformAsyncSave(bool writeToDisk) {
        writeAsyncSaveToDisk = writeToDisk;
        performingSave = true;
        // The TimeManager and ExpensiveOperationManager registrations made here are removed in
        // OnSaveUpdate on the last finishing frame.
        TimeManager.instance.AddMod(manager, 0);
        PlayerLoop.SetPlayerLoop(savePlayerLoop);
        asyncSaveEnum = allSaveObjects.GetEnumerator();
        ExpensiveOperationManager.instance.AddExpensiveOperation(manager, 1000);
        // -1 puts OnSaveUpdate into its save phase.
        finishAsyncFrameCount = -1;
        // Marking the previous object complete makes the first loop test call MoveNext. Without
        // it, asyncSaveEnum.Current would be saved before the enumerator had started.
        currentObjectComplete = true;
    }

    /// <summary>
    /// Measures the per-frame time budget of the save phase; it is restarted on each save-phase
    /// frame.
    /// </summary>
    static System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();

    /// <summary>
    /// Runs each frame in place of Update while an async save is active. While
    /// finishAsyncFrameCount is below zero, it saves objects until the time budget is spent, and a
    /// frame that saves nothing ends the save phase. After that it counts frames down: it waits for
    /// any disk write, forces a collection at count 3 and puts the default loop back at 0.
    /// </summary>
    private static void OnSaveUpdate() {
        if (HudConvoMessageManager.instance != null) {
            HudConvoMessageManager.instance.SaveUpdate();
        }
        // While this is positive, each frame only decrements it and returns, delaying the whole
        // save by that many frames. The HUD update above still runs on those frames.
        if (fakeAsyncTakesAtLeastFrames > 0) {
            fakeAsyncTakesAtLeastFrames--;
            return;
        }
        if (finishAsyncFrameCount < 0) {
            stopWatch.Restart();
            // Budget in Stopwatch ticks, compared against ElapsedTicks. Its length in seconds is
            // 60000 divided by Stopwatch.Frequency, so it varies by platform.
            long stopWatchDuration = 60000;

            // Stays false only if no object was visited this frame; that is how the end of the set
            // is detected.
            bool hasObjectsToSave = false;
            DateTime utc = DateTime.UtcNow;
            if (AsyncSaveUpdates != null) AsyncSaveUpdates();

            do {
                // An incomplete object (a manual save object whose OnSaveAll returned false) is
                // saved again without advancing; otherwise MoveNext advances. Example: with
                // objects A and B, where A returns false once, the order is A (incomplete), A
                // again (complete), B, then MoveNext fails.
                while (!currentObjectComplete || asyncSaveEnum.MoveNext()) {
                    currentObjectComplete = SaveObjectInternal(asyncSaveEnum.Current, true);
                    hasObjectsToSave = true;

                    // Stop the copy for this frame if it's taking too long
                    if (stopWatch.ElapsedTicks > stopWatchDuration) {
                        stopWatch.Stop();
                        // Returning keeps asyncSaveEnum and currentObjectComplete as they are. The
                        // next frame resumes with the same enumerator and, if the object was
                        // incomplete, the same object. The budget is checked only after an object
                        // is saved, so one slow object can run past it.
                        return;
                    }
                }
                // For stress testing: each extra copy restarts the enumerator and saves the whole
                // set again within the same save phase.
                if (testAsyncSaveCopies > 0) {
                    testAsyncSaveCopies--;
                    // if there are more async save copies to do, reset the enumerator
                    if (testAsyncSaveCopies > 0) {
                        asyncSaveEnum.Dispose();
                        asyncSaveEnum = allSaveObjects.GetEnumerator();
                    }
                }
            } while (testAsyncSaveCopies > 0);
            stopWatch.Stop();

            // if we did not process anything, that means we are done
            if (!hasObjectsToSave) {
                // Reached on the first frame that visits no object. That is immediate for an empty
                // set; otherwise it is the frame after the last object was saved, when MoveNext
                // fails before anything is visited.
                asyncSaveEnum.Dispose();
                asyncSaveEnum = null;

                // Six finishing frames; the trace below shows how they are spent.
                finishAsyncFrameCount = 6;
                // The disk write starts on this frame. The following frames poll the backend until
                // it reports the write finished.
                if (writeAsyncSaveToDisk) {
                    asyncDiskWriteFinished = false;
                    WriteToDisk();
                }
            }
        } else {
            // While the backend reports a write in progress, the count is lowered to 4 but no
            // further. This makes the collection at 3 and the teardown wait for the write to end.
            if (writeAsyncSaveToDisk && !asyncDiskWriteFinished) {
                if (manager.UpdateAsyncWriteInProgress()) {
                    if (finishAsyncFrameCount > 4) {
                        finishAsyncFrameCount--;
                    }
                    return;
                }
                asyncDiskWriteFinished = true;
            }
            // Trace with no disk write: the counter goes 5, 4, 3 (collection), 2, 1, 0 (teardown),
            // one step per frame. With a long write it goes 5, 4, holds at 4 while polling, then
            // reaches 3 on the frame the write is seen as finished.
            finishAsyncFrameCount--;
            if (finishAsyncFrameCount == 3) {
                // The collection is forced during the finishing phase, while the save loop is
                // still installed.
                GCManager.GCNow();
            } else if (finishAsyncFrameCount <= 0) {
                // Undoes PerformAsyncSave: removes the ExpensiveOperationManager and TimeManager
                // registrations, makes CanSave true again and reinstates the default loop.
                ExpensiveOperationManager.instance.RemoveExpensiveOperation(manager);
                performingSave = false;
                TimeManager.instance.RemoveMod(manager);
                PlayerLoop.SetPlayerLoop(defaultPlayerLoop);
            }
        }
    }
    #endregion

    #region Player Loop Insertion
    /// <summary>
    /// Wraps the first EarlyUpdate subsystem whose type name contains UpdatePreloading between
    /// PerfWatch.OnPreUpdatePreloading and PerfWatch.OnPostUpdatePreloading. sys is the parent's
    /// subsystem array, so assigning sys[i].subSystemList changes the caller's struct in place.
    /// </summary>
    private static void ModifyEarlyUpdate(PlayerLoopSystem[] sys, int i) {
        // Two slots larger than the original, one for each inserted callback; the other subsystems
        // are copied in their original order.
        PlayerLoopSystem[] newSubSystem = new PlayerLoopSystem[sys[i].subSystemList.Length + 2];

        bool foundUpdateMousePosition = false;
        int newIndex = 0;
        for (int j = 0; j < (sys[i].subSystemList.Length); j++) {
            if (sys[i].subSystemList[j].type.ToString().Contains("UpdatePreloading") && !foundUpdateMousePosition) {
                foundUpdateMousePosition = true;
                newSubSystem[newIndex] = new PlayerLoopSystem {
                    type = typeof(PerfWatch),
                    updateDelegate = PerfWatch.OnPreUpdatePreloading
                };
                newIndex++;
                newSubSystem[newIndex] = sys[i].subSystemList[j];
                newIndex++;
                newSubSystem[newIndex] = new PlayerLoopSystem {
                    type = typeof(PerfWatch),
                    updateDelegate = PerfWatch.OnPostUpdatePreloading
                };
                newIndex++;
            } else {
                newSubSystem[newIndex] = sys[i].subSystemList[j];
                newIndex++;
            }
        }
        // With no match, an error is logged and the subsystem list is not replaced.
        if (!foundUpdateMousePosition) {
            Debug.LogError("Did not find mouse update subsystem");
        } else {
            sys[i].subSystemList = newSubSystem;
        }
    }

    /// <summary>
    /// Drops the first PreUpdate subsystem whose type name contains SendMouseEvents, keeps the
    /// others in order, and writes the shorter array back through sys[i].
    /// </summary>
    private static void ModifyPreUpdate(PlayerLoopSystem[] sys, int i) {
        PlayerLoopSystem[] newSubSystem = new PlayerLoopSystem[sys[i].subSystemList.Length - 1];
        // remove the mouse update
        bool foundSendMouseEvents = false;
        int newIndex = 0;
        for (int j = 0; j < (sys[i].subSystemList.Length); j++) {
            if (sys[i].subSystemList[j].type.ToString().Contains("SendMouseEvents") && !foundSendMouseEvents) {
                foundSendMouseEvents = true;
            } else {
                newSubSystem[newIndex] = sys[i].subSystemList[j];
                newIndex++;
            }
        }
        if (!foundSendMouseEvents) {
            Debug.LogError("Did not find mouse update subsystem");
        } else {
            sys[i].subSystemList = newSubSystem;
        }
    }

    /// <summary>
    /// Rebuilds PostLateUpdate so the subsystem whose type name contains UpdateAudio runs first.
    /// The one containing PlayerSendFrameStarted is bracketed by PerfWatch.OnWaitForLastFrame
    /// before it and PerfWatch.OnAfterFrameStart after it, both under the Updater type. Example:
    /// [X, PlayerSendFrameStarted, UpdateAudio] becomes [UpdateAudio, X, OnWaitForLastFrame,
    /// PlayerSendFrameStarted, OnAfterFrameStart].
    /// </summary>
    private static void ModifyLateUpdate(PlayerLoopSystem[] sys, int i) {
        PlayerLoopSystem[] newSubSystem = new PlayerLoopSystem[sys[i].subSystemList.Length + 2];

        // Next free index. It starts at 1 because index 0 is kept for the audio subsystem,
        // wherever that appears in the original list.
        int skipFirst = 1;
        for (int j = 0; j < (sys[i].subSystemList.Length); j++) {
            if (sys[i].subSystemList[j].type.ToString().Contains("UpdateAudio")) {
                newSubSystem[0] = sys[i].subSystemList[j];
                continue;
            }
            bool insertAfter = false;
            if (sys[i].subSystemList[j].type.ToString().Contains("PlayerSendFrameStarted")) {
                insertAfter = true;
                newSubSystem[skipFirst] = new PlayerLoopSystem {
                    type = typeof(Updater),
                    updateDelegate = PerfWatch.OnWaitForLastFrame
                };
                skipFirst++;
            }
            newSubSystem[skipFirst] = sys[i].subSystemList[j];
            skipFirst++;
            if (insertAfter) {
                newSubSystem[skipFirst] = new PlayerLoopSystem {
                    type = typeof(Updater),
                    updateDelegate = PerfWatch.OnAfterFrameStart
                };
                skipFirst++;
            }
        }
        sys[i].subSystemList = newSubSystem;
    }
    #endregion

    /// <summary>
    /// Prepares the two player loops and installs the default one; call it once before the first
    /// SaveAll. It first wipes PlayerPrefs when the build options ask for that.
    /// </summary>
    public static void Initialize() {

        #region Player Loop Insertion
        if (CustomBuildOptions.instance != null && CustomBuildOptions.instance.DeleteSaveDataOnStartup) {
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();
        }

        // Both loops start from the engine default, not the current loop, so the SetPlayerLoop
        // call below replaces any loop set earlier by other code.
        defaultPlayerLoop = PlayerLoop.GetDefaultPlayerLoop();
        savePlayerLoop = PlayerLoop.GetDefaultPlayerLoop(); // also save the player loop that is used during the soft save
        List<PlayerLoopSystem> newSystems = new List<PlayerLoopSystem>();

        // Modify save playerloop by replacing the Update() with our save manager
        for (int i = 0; i < savePlayerLoop.subSystemList.Length; i++) {
            // FixedUpdate, PreUpdate and PreLateUpdate are left out of the save loop entirely.
            if (savePlayerLoop.subSystemList[i].type == typeof(UnityEngine.Experimental.PlayerLoop.FixedUpdate)) {
                continue;
            }
            if (savePlayerLoop.subSystemList[i].type == typeof(UnityEngine.Experimental.PlayerLoop.PreUpdate)) {
                continue;
            }
            // Update is replaced, not wrapped, by a single OnSaveUpdate entry.
            if (savePlayerLoop.subSystemList[i].type == typeof(UnityEngine.Experimental.PlayerLoop.Update)) {
                newSystems.Add(new PlayerLoopSystem {
                    type = typeof(GameSave),
                    updateDelegate = OnSaveUpdate
                });
                continue;
            } else if (savePlayerLoop.subSystemList[i].type == typeof(UnityEngine.Experimental.PlayerLoop.PreLateUpdate)) {
                continue;
            } else if (savePlayerLoop.subSystemList[i].type == typeof(UnityEngine.Experimental.PlayerLoop.PostLateUpdate)) {
                // Edits the element in subSystemList in place. This must happen before the Add
                // below, because PlayerLoopSystem is a struct and Add copies the element as it is
                // at that moment.
                ModifyLateUpdate(savePlayerLoop.subSystemList, i);
            }
            newSystems.Add(savePlayerLoop.subSystemList[i]);
        }
        // The top-level array is replaced as a whole, and newSystems is then reused for the
        // default loop.
        savePlayerLoop.subSystemList = newSystems.ToArray();
        newSystems.Clear();

        // The default loop keeps every phase. EarlyUpdate and PostLateUpdate get the profiling
        // edits, and an Updater.PreLateUpdate entry is inserted right after Update as its own
        // top-level phase.
        for (int i = 0; i < defaultPlayerLoop.subSystemList.Length; i++) {
            if (defaultPlayerLoop.subSystemList[i].type == typeof(UnityEngine.Experimental.PlayerLoop.EarlyUpdate)) {
                ModifyEarlyUpdate(defaultPlayerLoop.subSystemList, i);
            }
            if (defaultPlayerLoop.subSystemList[i].type == typeof(UnityEngine.Experimental.PlayerLoop.PostLateUpdate)) {
                ModifyLateUpdate(defaultPlayerLoop.subSystemList, i);
            }
            newSystems.Add(defaultPlayerLoop.subSystemList[i]);
            if (defaultPlayerLoop.subSystemList[i].type == typeof(UnityEngine.Experimental.PlayerLoop.Update)) {
                newSystems.Add(new PlayerLoopSystem {
                    type = typeof(Updater),
                    updateDelegate = Updater.PreLateUpdate
                });
            }
        }
        defaultPlayerLoop.subSystemList = newSystems.ToArray();
        // From here the game runs on the modified default loop; PerformAsyncSave and the end of
        // OnSaveUpdate switch between it and savePlayerLoop.
        PlayerLoop.SetPlayerLoop(defaultPlayerLoop);
        #endregion
    }

    /// <summary>
    /// Saves every registered object without writing to disk; returns false when CanSave is false.
    /// </summary>
    public static bool SaveAll() {
        return SaveAll(false);
    }

    /// <summary>
    /// Any entry in this list blocks saving. Being a List, the same object can be added more than
    /// once, and each RemoveBlocker call removes only one occurrence, matched with Equals.
    /// </summary>
    private static List<object> SaveBlockers = new List<object>(4);
    public static void AddBlocker(object obj) {
        SaveBlockers.Add(obj);
    }

    public static void RemoveBlocker(object obj) {
        SaveBlockers.Remove(obj);
    }

    /// <summary>
    /// False during a save, including an async save's finishing frames, and while any blocker is
    /// registered.
    /// </summary>
    public static bool CanSave {
        get {
            return !performingSave && SaveBlockers.Count == 0;
        }
    }

    /// <summary>
    /// Returns true once a save has been started, not when it is done. On the async path the
    /// objects are saved on later frames, and CanSave turns true again only after the last
    /// finishing frame.
    /// </summary>
    public static bool SaveAll(bool writeToDisk) {
        if (!CanSave) return false;
        WriteConsole.Log("Saving");

        if (performAsyncSave) {
            PerformAsyncSave(writeToDisk);
        } else {
            // The single-pass path saves every object in one frame, ignoring the completion flag
            // SaveObjectInternal returns. It then writes to disk if asked and logs the elapsed
            // real time.
            performingSave = true;
            float stopWatch = Time.realtimeSinceStartup;

            foreach (IGameSaveMainObjectBase obj in allSaveObjects) {
                SaveObjectInternal(obj, false);
            }

            if (writeToDisk) {
                WriteToDisk();
            }
            float diff = Time.realtimeSinceStartup - stopWatch;
            WriteConsole.WriteLine("savetime " + (diff));
            Debug.Log("Save time: " + diff);
            performingSave = false;
        }
        return true;
    }
    /// <summary>
    /// Saves one registered object. A manual object runs its own OnSaveAll(isAsync) first; an auto
    /// object is then written by reflection under its guidBytes, and the returned guidBase64 is
    /// stored back on it. An object may implement both interfaces.
    /// </summary>
    private static bool SaveObjectInternal(IGameSaveMainObjectBase obj, bool isAsync) {
        IGameSaveMainObjectBase baseObj = obj;
        IGameSaveMainObjectManual saveObject1 = baseObj as IGameSaveMainObjectManual;
        bool complete = true;
        if (saveObject1 != null) {
            complete = saveObject1.OnSaveAll(isAsync);
        }
        IGameSaveMainObjectAuto saveObject2 = baseObj as IGameSaveMainObjectAuto;
        if (saveObject2 != null) {
            //automatically save all defined save elements
            saveObject2.guidBase64 = Save(saveObject2.guidBytes, saveObject2, saveObject2.guidBase64);
        }
        // Only the manual part can report incomplete; an object that is only auto always returns
        // true.
        return complete;
    }

    #region GameSaveClassData
    /// <summary>
    /// Caches, per type, the members marked SaveElement, so reflection over a type runs once. The
    /// cache is never cleared.
    /// </summary>
    static class GameSaveClassData {
        /// <summary>
        /// A saved field plus its declared type, which chooses the writer and the reader.
        /// </summary>
        public struct FieldData {
            public FieldInfo fieldInfo;
            public Type fieldType;
            public FieldData(FieldInfo fieldInfo) {
                this.fieldInfo = fieldInfo;
                fieldType = fieldInfo.FieldType;
            }

        }

        /// <summary>
        /// A saved property, held as its getter and setter; the declared type comes from the
        /// getter's return type.
        /// </summary>
        public struct PropertyData {
            public MethodInfo getMethod;
            public MethodInfo setMethod;
            public Type propertyType;
            public PropertyData(MethodInfo getMethod, MethodInfo setMethod) {
                this.propertyType = getMethod.ReturnType;
                this.getMethod = getMethod;
                this.setMethod = setMethod;
            }
        }

        /// <summary>
        /// Members are kept in the order reflection returns them, keyed by member name. That name,
        /// with any prefix, becomes the storage key, so renaming a saved member loses its stored
        /// value.
        /// </summary>
        public class ClassTypeData {
            public List<KeyValuePair<string, FieldData>> fields;
            public List<KeyValuePair<string, PropertyData>> properties;

            public ClassTypeData(Type type) {
                fields = new List<KeyValuePair<string, FieldData>>();
                properties = new List<KeyValuePair<string, PropertyData>>();

                var saveElementType = typeof(SaveElement);
                var saveClassType = typeof(SaveHierarchy);

                BindingFlags flags = 0;
                // A type marked SaveHierarchy adds FlattenHierarchy to the lookup flags.
                if (Attribute.IsDefined(type, saveClassType)) {
                    flags |= BindingFlags.FlattenHierarchy;
                }

                // Public and non-public instance fields are scanned; only those marked SaveElement
                // are kept.
                var typeFields = type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | flags);
                for (int i = 0; i < typeFields.Length; i++) {
                    if (Attribute.IsDefined(typeFields[i], saveElementType)) {
                        fields.Add(new KeyValuePair<string, FieldData>(typeFields[i].Name, new FieldData(typeFields[i])));
                    }
                }
                var typeProperties = type.GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | flags);
                for (int i = 0; i < typeProperties.Length; i++) {
                    if (Attribute.IsDefined(typeProperties[i], saveElementType)) {
                        MethodInfo getMethod = typeProperties[i].GetGetMethod(true);
                        MethodInfo setMethod = typeProperties[i].GetSetMethod(true);
                        // A property lacking either accessor, public or not, is skipped, because
                        // saving uses the getter and loading uses the setter.
                        if (getMethod != null && setMethod != null) {
                            properties.Add(new KeyValuePair<string, PropertyData>(typeProperties[i].Name, new PropertyData(getMethod, setMethod)));
                        }
                    }
                }
            }
        }
        static Dictionary<Type, ClassTypeData> classTypeData = new Dictionary<Type, ClassTypeData>();
        /// <summary>
        /// Returns the cached data, building and caching it on first request and logging the type
        /// name. With doNotAdd set, an uncached type returns null instead.
        /// </summary>
        public static ClassTypeData GetClassData(Type type, bool doNotAdd = false) {
            ClassTypeData data = null;
            if (!classTypeData.TryGetValue(type, out data)) {
                if (doNotAdd) return null;
                WriteConsole.Write("Adding class def ");
                WriteConsole.WriteLine(type.Name);
                data = new ClassTypeData(type);
                classTypeData.Add(type, data);
            }
            return data;
        }
    }
    #endregion

    #region GameSaveManager
    /// <summary>
    /// Facade over one backend that also tracks the current slot name. Every read and write goes
    /// through a Begin/End pair on the backend, which sets the object that the following field
    /// calls act on.
    /// </summary>
    class GameSaveManager {
        GameSaveReadWriteBase readWrite;

        string currentSaveSlot;

        bool isExploreMode;

        public GameSaveManager() {
            readWrite = new GameSaveReadWriteFile();
            // Picks the default slot (NORMAL in the base implementation); with the file backend
            // this also loads that slot's file.
            currentSaveSlot = readWrite.SelectDefaultSlot();
            UpdateExploreMode();
        }

        /// <summary>
        /// Begin, write all members, End. The backend keeps only one current object, so this must
        /// not be interleaved with another Save or Load.
        /// </summary>
        public string Save(byte[] guidBytes, object obj, string guidBase64 = null) {
            guidBase64 = readWrite.BeginWriteObject(guidBytes, guidBase64);
            readWrite.WriteClass(obj);
            readWrite.EndWriteObject();
            return guidBase64;
        }

        public bool Load(byte[] guidBytes, object obj, string guidBase64 = null) {
            readWrite.BeginReadObject(guidBytes, guidBase64);
            bool gotEverything = readWrite.TryReadClass(obj);
            readWrite.EndReadObject();
            // OnLoaded is called even when some members were missing.
            IGameSaveNotifyLoad notifyObject = obj as IGameSaveNotifyLoad;
            if (notifyObject != null) {
                notifyObject.OnLoaded();
            }
            return gotEverything;
        }

        public void DeleteAll() {
            readWrite.DeleteAll();
        }
        public void WriteToDisk() {
            readWrite.WriteToDisk();
        }
        public bool UpdateAsyncWriteInProgress() {
            return readWrite.UpdateAsyncWriteInProgress();
        }

        public void DeleteObject(Type type, byte[] guidBytes, string guidBase64 = null) {
            readWrite.DeleteObject(type, guidBytes, guidBase64);
        }

        /// <summary>
        /// Same Begin/End bracket as Save, but for one entry only. Dispatch uses value.GetType(),
        /// so a value of a derived type is written as that type.
        /// </summary>
        public string SaveField(byte[] guidBytes, string guidBase64, string fieldName, object value) {
            guidBase64 = readWrite.BeginWriteObject(guidBytes, guidBase64);
            readWrite.Write(fieldName, value, value.GetType());
            readWrite.EndWriteObject();
            return guidBase64;
        }

        public string LoadField(byte[] guidBytes, string guidBase64, string fieldName, Type type, out object val, object original) {
            guidBase64 = readWrite.BeginReadObject(guidBytes, guidBase64);
            readWrite.TryRead(fieldName, type, out val, original);
            readWrite.EndReadObject();
            return guidBase64;
        }

        /// <summary>
        /// The name is set before the backend switches, so IsExploreSave and GetSaveSlot already
        /// report the new slot while its file loads.
        /// </summary>
        public void SetSaveSlot(string slotPrefix) {
            currentSaveSlot = slotPrefix;
            UpdateExploreMode();
            readWrite.SetSlot(slotPrefix);
        }

        public void DeleteSaveSlot(string slotPrefix) {
            readWrite.DeleteSlot(slotPrefix);
        }

        public bool HasSaveInSlot(string slotPrefix) {
            return readWrite.HasSaveInSlot(slotPrefix);
        }

        void UpdateExploreMode() {
            // Explore mode is just the slot name EXPLORE, compared case-sensitively.
            isExploreMode = currentSaveSlot == "EXPLORE";
        }
        public bool IsExploreSave {
            get {
                return isExploreMode;
            }
        }
        public string GetSaveSlot() {
            return currentSaveSlot;
        }
        public bool IsReady() {
            return readWrite.IsReady();
        }
        public bool IsBusy {
            get {
                return readWrite.PerformingThreadUnsafeAction;
            }
        }
    }
    #endregion

    #region GameSaveReadWrite
    /// <summary>
    /// Backend base class. Subclasses store five scalar kinds (string, int, float, byte, bool)
    /// under a field name for the current object. This class builds arrays, lists, dictionaries and
    /// nested classes out of those scalars by naming rules, and walks the reflection cache to save
    /// whole objects.
    /// </summary>
    private abstract class GameSaveReadWriteBase 
    {
        Dictionary<Type, Action<string, object, Type>> writeActions; // Used to simplify the code, so we don't have to write so many else-if statements
        public abstract bool IsReady(); // Does it have all required resources to read/write, like loaded default save files
        public abstract void DeleteAll(); // Delete everything from this save slot.
        public abstract string BeginWriteObject(byte[] guid, string guidBase64); // Start writing to an object and return it's guidBase64. 
        public abstract void Write(string fieldName, string val);
        public abstract void Write(string fieldName, int val);
        public abstract void Write(string fieldName, float val); 
        public abstract void Write(string fieldName, byte val);
        public abstract void Write(string fieldName, Boolean val);
        public abstract void EndWriteObject(); // Stop writing to an object.
        public abstract void DeleteObject(Type objType, byte[] guid, string guidBase64);
        public abstract void WriteToDisk(); // Write to disk.
        public abstract void SetSlot(string slotPrefix);  // Set the save slot, so we don't always have to read/write to the same file/playerprefs.
        public abstract void DeleteSlot(string slotPrefix); // Delete the save slot.
        public abstract bool HasSaveInSlot(string slotPrefix); // Check whether the save slot has a save.
        public abstract void ReadFromDisk(); // Read from disk.
        public abstract string BeginReadObject(byte[] guid, string guidBase64); // Start reading from an object and return the object's guidBase64. 
        public abstract bool TryRead(string fieldName, out string val);
        public abstract bool TryRead(string fieldName, out int val);
        public abstract bool TryRead(string fieldName, out float val);
        public abstract bool TryRead(string fieldName, out byte val);
        public abstract bool TryRead(string fieldName, out Boolean val);
        public abstract void EndReadObject(); // Stop reading from an object. 

        /// <summary>
        /// Remove one scalar entry, or the entry named by field plus index, from the current
        /// object; used to drop list items beyond a shortened length.
        /// </summary>
        protected abstract void DeleteSimpleField(string field);
        protected abstract void DeleteSimpleFieldWithIndex(string field, int index);

        /// <summary>
        /// Re-usable array to avoid so many new allocations.
        /// </summary>
        protected object[] singleObject = new object[1];

        /// <summary>
        /// Maps each exactly matching declared type to its typed overload. Types not listed,
        /// including subclasses of these, fall through to the IList, IDictionary or class cases in
        /// Write.
        /// </summary>
        public GameSaveReadWriteBase() {
            writeActions = new Dictionary<Type, Action<string, object, Type>>();
            writeActions.Add(typeof(string), delegate (string fn, object obj, Type tp) {
                Write(fn, obj as string);
            });
            writeActions.Add(typeof(int), delegate (string fn, object obj, Type tp) {
                Write(fn, (int)obj);
            });
            writeActions.Add(typeof(float), delegate (string fn, object obj, Type tp) {
                Write(fn, (float)obj);
            });
            writeActions.Add(typeof(byte), delegate (string fn, object obj, Type tp) {
                Write(fn, (byte)obj);
            });
            writeActions.Add(typeof(bool), delegate (string fn, object obj, Type tp) {
                Write(fn, (bool)obj);
            });

            writeActions.Add(typeof(string[]), delegate (string fn, object obj, Type tp) {
                Write(fn, obj as string[]);
            });
            writeActions.Add(typeof(int[]), delegate (string fn, object obj, Type tp) {
                Write(fn, obj as int[]);
            });
            writeActions.Add(typeof(float[]), delegate (string fn, object obj, Type tp) {
                Write(fn, obj as float[]);
            });
            writeActions.Add(typeof(byte[]), delegate (string fn, object obj, Type tp) {
                Write(fn, obj as byte[]);
            });
            writeActions.Add(typeof(bool[]), delegate (string fn, object obj, Type tp) {
                Write(fn, obj as bool[]);
            });

            writeActions.Add(typeof(List<string>), delegate (string fn, object obj, Type tp) {
                Write(fn, obj as List<string>);
            });
            writeActions.Add(typeof(List<int>), delegate (string fn, object obj, Type tp) {
                Write(fn, obj as List<int>);
            });
            writeActions.Add(typeof(List<float>), delegate (string fn, object obj, Type tp) {
                Write(fn, obj as List<float>);
            });
            writeActions.Add(typeof(List<byte>), delegate (string fn, object obj, Type tp) {
                Write(fn, obj as List<byte>);
            });
            writeActions.Add(typeof(List<bool>), delegate (string fn, object obj, Type tp) {
                Write(fn, obj as List<bool>);
            });
        }

        /// <summary>
        /// Lets OnSaveUpdate wait for a disk write after an async save; the base version reports no
        /// write in progress.
        /// </summary>
        public virtual bool UpdateAsyncWriteInProgress() {
            return false;
        }

        /// <summary>
        /// When true, Write and TryRead by type throw, as do the file backend's slot, disk and
        /// delete operations.
        /// </summary>
        public bool PerformingThreadUnsafeAction { get; protected set; }

        /// <summary>
        /// Selects and loads the NORMAL slot, then returns its name.
        /// </summary>
        public virtual string SelectDefaultSlot() {
            SetSlot("NORMAL");
            return "NORMAL";
        }

        #region Write
        /// <summary>
        /// Saves every cached member of obj, fields first and then properties, each under prefix
        /// plus its name. prefix is non-null for nested classes: a member hp inside a field stats
        /// is stored as stats*hp.
        /// </summary>
        public void WriteClass(object obj, string prefix = null) {
            var classType = GameSaveClassData.GetClassData(obj.GetType());
            for (int i = 0; i < classType.fields.Count; i++) {
                object value = classType.fields[i].Value.fieldInfo.GetValue(obj);
                Write(prefix != null ? prefix + classType.fields[i].Key : classType.fields[i].Key, value, classType.fields[i].Value.fieldType);
            }
            for (int i = 0; i < classType.properties.Count; i++) {
                object value = classType.properties[i].Value.getMethod.Invoke(obj, null);
                Write(prefix != null ? prefix + classType.properties[i].Key : classType.properties[i].Key, value, classType.properties[i].Value.propertyType);
            }
        }

        /// <summary>
        /// Routes a value by its declared type. Exact matches use writeActions; otherwise a list or
        /// dictionary instance is expanded into indexed entries. Anything else is treated as a
        /// class, and its members are written under fieldName plus an asterisk. A null class value
        /// writes nothing, so the old nested entries stay.
        /// </summary>
        public void Write(string fieldName, object val, Type type) {
            if (PerformingThreadUnsafeAction) throw new Exception("GameSaveReadWriteBase.Write: PerformingThreadUnsafeAction is true " + fieldName);
            Action<string, object, Type> action;
            bool foundWriteType = writeActions.TryGetValue(type, out action);
            if (foundWriteType) {
                action(fieldName, val, type);
            } else if (val is IList) {
                var list = val as IList;
                Write(fieldName, list);
            } else if (val is IDictionary) {
                var list = val as IDictionary;
                Write(fieldName, list);
            } else {
                // GetClassData is called without doNotAdd, so an unknown type is cached here on
                // its first write.
                GameSaveClassData.ClassTypeData classType = GameSaveClassData.GetClassData(type);
                if (classType != null && val != null) {
                    // Assume anything not yet typed is a class
                    WriteClass(val, fieldName + "*");
                }
            }
        }

        /// <summary>
        /// Reads the length previously stored under fieldName and removes the indexed entries past
        /// the new length. Example: a list stored with 5 items and now written with 3 loses
        /// fieldName3 and fieldName4 before the new length and items are written.
        /// </summary>
        private void DeleteExtraListElements(string fieldName, int newLength) {
            int oldValue;
            if (TryRead(fieldName, out oldValue)) {
                if (oldValue > newLength) {
                    for (int i = newLength; i < oldValue; i++) {
                        DeleteSimpleFieldWithIndex(fieldName, i);
                    }
                }
            }
        }
        
        /// <summary>
        /// Layout: the length goes under fieldName, and item i goes under fieldName followed by i.
        /// Example: a field ids = [4, 9] writes ids = 2, ids0 = 4, ids1 = 9.
        /// </summary>
        public virtual void Write(string fieldName, string[] val) {
            // null is stored as length 0 and the old items are not removed, so a null array reads
            // back as an empty array, not null.
            if (val == null) {
                Write(fieldName, 0);
                return;
            }
            DeleteExtraListElements(fieldName, val.Length);
            Write(fieldName, val.Length); // Length of array
            for (int i = 0; i < val.Length; i++) {
                Write(fieldName + i, val[i]);
            }
        }
        public virtual void Write(string fieldName, int[] val) {
            if (val == null) {
                Write(fieldName, 0);
                return;
            }
            DeleteExtraListElements(fieldName, val.Length);
            Write(fieldName, val.Length); // Length of array
            for (int i = 0; i < val.Length; i++) {
                Write(fieldName + i, val[i]);
            }
        }
        public virtual void Write(string fieldName, float[] val) {
            if (val == null) {
                Write(fieldName, 0);
                return;
            }
            DeleteExtraListElements(fieldName, val.Length);
            Write(fieldName, val.Length); // Length of array
            for (int i = 0; i < val.Length; i++) {
                Write(fieldName + i, val[i]);
            }
        }
        public virtual void Write(string fieldName, byte[] val) {
            if (val == null) {
                Write(fieldName, 0);
                return;
            }
            DeleteExtraListElements(fieldName, val.Length);
            Write(fieldName, val.Length); // Length of array
            for (int i = 0; i < val.Length; i++) {
                Write(fieldName + i, val[i]);
            }
        }
        public virtual void Write(string fieldName, Boolean[] val) {
            if (val == null) {
                Write(fieldName, 0);
                return;
            }
            DeleteExtraListElements(fieldName, val.Length);
            Write(fieldName, val.Length); // Length of array
            for (int i = 0; i < val.Length; i++) {
                Write(fieldName + i, val[i]);
            }
        }

        /// <summary>
        /// The List overloads use the same layout as arrays. val must not be null, since Count is
        /// read unconditionally.
        /// </summary>
        public virtual void Write(string fieldName, List<string> val) {
            DeleteExtraListElements(fieldName, val.Count);
            Write(fieldName, val.Count); // Length of array
            for (int i = 0; i < val.Count; i++) {
                Write(fieldName + i, val[i]);
            }
        }
        public virtual void Write(string fieldName, List<int> val) {
            DeleteExtraListElements(fieldName, val.Count);
            Write(fieldName, val.Count); // Length of array
            for (int i = 0; i < val.Count; i++) {
                Write(fieldName + i, val[i]);
            }
        }
        public virtual void Write(string fieldName, List<float> val) {
            DeleteExtraListElements(fieldName, val.Count);
            Write(fieldName, val.Count); // Length of array
            for (int i = 0; i < val.Count; i++) {
                Write(fieldName + i, val[i]);
            }
        }
        public virtual void Write(string fieldName, List<byte> val) {
            DeleteExtraListElements(fieldName, val.Count);
            Write(fieldName, val.Count); // Length of array
            for (int i = 0; i < val.Count; i++) {
                Write(fieldName + i, val[i]);
            }
        }
        public virtual void Write(string fieldName, List<bool> val) {
            DeleteExtraListElements(fieldName, val.Count);
            Write(fieldName, val.Count); // Length of array
            for (int i = 0; i < val.Count; i++) {
                Write(fieldName + i, val[i]);
            }
        }

        /// <summary>
        /// Horrible horribly inefficient, should go to class/array if performance matters. Is also super confusing when nested in classes.
        /// </summary>
        public virtual void Write(string fieldName, IList val) {
            // Handles lists with no typed overload. Each item is routed through Write by its
            // runtime type, so items must be non-null.
            DeleteExtraListElements(fieldName, val.Count);
            Write(fieldName, val.Count); // Length of array
            int valCount = val.Count;
            for (int i = 0; i < valCount; i++) {
                object obj = val[i];
                Write(fieldName + i, obj, obj.GetType());
            }
        }

        /// <summary>
        /// Horrible horribly inefficient, should go to class/array if performance matters. Is also super confusing when nested in classes.
        /// </summary>
        public virtual void Write(string fieldName, IDictionary dict) {
            // The count goes under fieldName; key i and value i go under fieldName_KEYSi and
            // fieldName_VALUESi, numbered in the dictionary's enumeration order. Example: d = {a:
            // 1} writes d = 1, d_KEYS0 = a, d_VALUES0 = 1.
            string keyString = fieldName + "_KEYS";
            string valueString = fieldName + "_VALUES";
            int count = dict.Count;
            DeleteExtraListElements(keyString, count);
            DeleteExtraListElements(valueString, count);
            Write(fieldName, count);
            int index = 0;
            foreach (object key in dict.Keys) {
                object value = dict[key];
                Write(keyString + index, key, key.GetType());
                Write(valueString + index, value, value.GetType());
                index++;
            }
        }
        #endregion

        #region Read

        /// <summary>
        /// Loads each cached member of obj, fields then properties, using the member's current
        /// value as the fallback. A member with nothing stored is not assigned.
        /// </summary>
        public bool TryReadClass(object obj, string prefix = null) {
            var classType = GameSaveClassData.GetClassData(obj.GetType());
            // Set when any member is missing; the method returns its negation, so true means every
            // member was read.
            bool gotEverything = false;
            for (int i = 0; i < classType.fields.Count; i++) {
                object val;
                if (!TryRead(prefix != null ? prefix + classType.fields[i].Key : classType.fields[i].Key, classType.fields[i].Value.fieldType, out val, original: classType.fields[i].Value.fieldInfo.GetValue(obj))) {
                    gotEverything = true;
                    continue;
                }
                classType.fields[i].Value.fieldInfo.SetValue(obj, val);
            }
            for (int i = 0; i < classType.properties.Count; i++) {
                object val;
                if (!TryRead(prefix != null ? prefix + classType.properties[i].Key : classType.properties[i].Key, classType.properties[i].Value.propertyType, out val, original: classType.properties[i].Value.getMethod.Invoke(obj, null))) {
                    gotEverything = true;
                    continue;
                }
                // Filled right before each Invoke, after any nested reads for this member have
                // finished, so the shared array is not overwritten while it is in use.
                singleObject[0] = val;
                classType.properties[i].Value.setMethod.Invoke(obj, singleObject);
            }

            return !gotEverything;
        }

        /// <summary>
        /// Reads one value of the given type. obj starts as original, so when nothing is stored the
        /// caller gets its existing value back together with false. Scalars and arrays produce new
        /// values, and the typed Lists are filled in place in original. Other generic lists,
        /// dictionaries and classes are filled into original, or into a new instance from the
        /// parameterless constructor when original is null.
        /// </summary>
        public bool TryRead(string fieldName, Type type, out object obj, object original) {
            if (PerformingThreadUnsafeAction) throw new Exception("GameSaveReadWriteBase.TryRead: PerformingThreadUnsafeAction is true " + fieldName);
            obj = original;
            if (type == typeof(string)) {
                string value;
                if (TryRead(fieldName, out value)) {
                    obj = value; return true;
                }
            } else if (type == typeof(int)) {
                int value;
                if (TryRead(fieldName, out value)) {
                    obj = value; return true;
                }
            } else if (type == typeof(float)) {
                float value;
                if (TryRead(fieldName, out value)) {
                    obj = value; return true;
                }
            } else if (type == typeof(byte)) {
                byte value;
                if (TryRead(fieldName, out value)) {
                    obj = value; return true;
                }
            } else if (type == typeof(bool)) {
                bool value;
                if (TryRead(fieldName, out value)) {
                    obj = value; return true;
                }
            } else if (type == typeof(string[])) {
                string[] value;
                if (TryRead(fieldName, out value)) {
                    obj = value; return true;
                }
            } else if (type == typeof(int[])) {
                int[] value;
                if (TryRead(fieldName, out value)) {
                    obj = value; return true;
                }
            } else if (type == typeof(float[])) {
                float[] value;
                if (TryRead(fieldName, out value)) {
                    obj = value; return true;
                }
            } else if (type == typeof(byte[])) {
                byte[] value;
                if (TryRead(fieldName, out value)) {
                    obj = value; return true;
                }
            } else if (type == typeof(bool[])) {
                bool[] value;
                if (TryRead(fieldName, out value)) {
                    obj = value; return true;
                }
            } else if (type == typeof(List<string>)) {
                // Fills the caller's existing list. On a missing length or item, the typed reader
                // clears the list, so a List member whose data is absent ends up emptied, not
                // kept.
                var value = original as List<string>;
                if (TryRead(fieldName, value)) {
                    obj = value; return true;
                }
            } else if (type == typeof(List<int>)) {
                var value = original as List<int>;
                if (TryRead(fieldName, value)) {
                    obj = value; return true;
                }
            } else if (type == typeof(List<float>)) {
                var value = original as List<float>;
                if (TryRead(fieldName, value)) {
                    obj = value; return true;
                }
            } else if (type == typeof(List<byte>)) {
                var value = original as List<byte>;
                if (TryRead(fieldName, value)) {
                    return true;
                }
            } else if (type == typeof(List<bool>)) {
                var value = original as List<bool>;
                if (TryRead(fieldName, value)) {
                    return true;
                }
            } else {
                // Generic list types without a typed branch; the element type taken from IList<T>
                // is used to read each item.
                Type listInterface = type.GetInterface("IList`1");
                if (listInterface != null) {
                    if (obj == null) obj = Activator.CreateInstance(type);
                    var value = obj as IList;
                    Type[] arguments = listInterface.GetGenericArguments();
                    if (TryRead(fieldName, value, arguments[0])) return true;
                } else {
                    Type dictInterface = type.GetInterface("IDictionary`2");
                    if (dictInterface != null) {
                        if (obj == null) obj = Activator.CreateInstance(type);
                        var value = obj as IDictionary;
                        Type[] arguments = dictInterface.GetGenericArguments();
                        if (TryRead(fieldName, value, arguments[0], arguments[1])) return true;
                    } else {
                        // Any remaining type is read as a nested class under fieldName plus an
                        // asterisk.
                        GameSaveClassData.ClassTypeData classType = GameSaveClassData.GetClassData(type);
                        // Assume anything not yet typed is a class
                        if (classType != null) {
                            if (obj == null) obj = Activator.CreateInstance(type);
                            // Returns true only if every nested member was found. Otherwise the
                            // partly filled instance is still left in obj.
                            if (TryReadClass(obj, fieldName + "*")) return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the length under fieldName, then each item i under fieldName followed by i. A
        /// missing item fails the whole read and yields null, and a stored length of 0 gives an
        /// empty array.
        /// </summary>
        public virtual bool TryRead(string fieldName, out string[] val) {
            int length;
            if (!TryRead(fieldName, out length)) {
                val = null;
                return false;
            }
            string[] results = new string[length];
            for (int i = 0; i < length; i++) {
                if (!TryRead(fieldName + i, out results[i])) {
                    val = null;
                    return false;
                }
            }
            val = results;
            return true;
        }
        public virtual bool TryRead(string fieldName, out int[] val) {
            int length;
            if (!TryRead(fieldName, out length)) {
                val = null;
                return false;
            }
            int[] results = new int[length];
            for (int i = 0; i < length; i++) {
                if (!TryRead(fieldName + i, out results[i])) {
                    val = null;
                    return false;
                }
            }
            val = results;
            return true;
        }
        public virtual bool TryRead(string fieldName, out float[] val) {
            int length;
            if (!TryRead(fieldName, out length)) {
                val = null;
                return false;
            }
            float[] results = new float[length];
            for (int i = 0; i < length; i++) {
                if (!TryRead(fieldName + i, out results[i])) {
                    val = null;
                    return false;
                }
            }
            val = results;
            return true;
        }
        public virtual bool TryRead(string fieldName, out byte[] val) {
            int length;
            if (!TryRead(fieldName, out length)) {
                val = null;
                return false;
            }
            byte[] results = new byte[length];
            for (int i = 0; i < length; i++) {
                if (!TryRead(fieldName + i, out results[i])) {
                    val = null;
                    return false;
                }
            }
            val = results;
            return true;
        }
        public virtual bool TryRead(string fieldName, out bool[] val) {
            int length;
            if (!TryRead(fieldName, out length)) {
                val = null;
                return false;
            }
            bool[] results = new bool[length];
            for (int i = 0; i < length; i++) {
                if (!TryRead(fieldName + i, out results[i])) {
                    val = null;
                    return false;
                }
            }
            val = results;
            return true;
        }

        /// <summary>
        /// Refills val in place: grows its capacity to the stored length if needed, then clears it
        /// and adds the items. Any missing entry leaves val empty and returns false; val must not
        /// be null.
        /// </summary>
        public virtual bool TryRead(string fieldName, List<string> val) {
            int length;
            if (!TryRead(fieldName, out length)) {
                val.Clear();
                return false;
            }
            if (val.Capacity < length) val.Capacity = length;
            val.Clear();
            for (int i = 0; i < length; i++) {
                string ii;
                if (!TryRead(fieldName + i, out ii)) {
                    val.Clear();
                    return false;
                }
                val.Add(ii);
            }
            return true;
        }
        public virtual bool TryRead(string fieldName, List<int> val) {
            int length;
            if (!TryRead(fieldName, out length)) {
                val.Clear();
                return false;
            }
            if (val.Capacity < length) val.Capacity = length;
            val.Clear();
            for (int i = 0; i < length; i++) {
                int ii;
                if (!TryRead(fieldName + i, out ii)) {
                    val.Clear();
                    return false;
                }
                val.Add(ii);
            }
            return true;
        }
        public virtual bool TryRead(string fieldName, List<float> val) {
            int length;
            if (!TryRead(fieldName, out length)) {
                val.Clear();
                return false;
            }
            if (val.Capacity < length) val.Capacity = length;
            val.Clear();
            for (int i = 0; i < length; i++) {
                float ii;
                if (!TryRead(fieldName + i, out ii)) {
                    val.Clear();
                    return false;
                }
                val.Add(ii);
            }
            return true;
        }
        public virtual bool TryRead(string fieldName, List<byte> val) {
            int length;
            if (!TryRead(fieldName, out length)) {
                val.Clear();
                return false;
            }
            if (val.Capacity < length) val.Capacity = length;
            val.Clear();
            for (int i = 0; i < length; i++) {
                byte ii;
                if (!TryRead(fieldName + i, out ii)) {
                    val.Clear();
                    return false;
                }
                val.Add(ii);
            }
            return true;
        }
        public virtual bool TryRead(string fieldName, List<bool> val) {
            int length;
            if (!TryRead(fieldName, out length)) {
                val.Clear();
                return false;
            }
            if (val.Capacity < length) val.Capacity = length;
            val.Clear();
            for (int i = 0; i < length; i++) {
                bool ii;
                if (!TryRead(fieldName + i, out ii)) {
                    val.Clear();
                    return false;
                }
                val.Add(ii);
            }
            return true;
        }

        /// <summary>
        /// Horrible horribly inefficient, should go to class/array if performance matters. Is also super confusing when nested in classes.
        /// </summary>
        public virtual bool TryRead(string fieldName, IList val, Type listType) {
            // Each item is read with a null fallback, so class-typed items are created fresh
            // through their parameterless constructors.
            int length;
            if (!TryRead(fieldName, out length)) {
                val.Clear();
                return false;
            }
            val.Clear();
            for (int i = 0; i < length; i++) {
                object ii = null;
                if (!TryRead(fieldName + i, listType, out ii, original: ii)) {
                    val.Clear();
                    return false;
                }
                val.Add(ii);
            }
            return true;
        }

        /// <summary>
        /// Horrible horribly inefficient, should go to class/array if performance matters. Is also super confusing when nested in classes.
        /// </summary>
        public virtual bool TryRead(string fieldName, IDictionary val, Type keyType, Type valType) {
            // Mirrors the dictionary writer's layout. Keys are added with IDictionary.Add, which
            // throws if two stored keys are equal.
            int length;
            if (!TryRead(fieldName, out length)) {
                val.Clear();
                return false;
            }
            val.Clear();
            string keyString = fieldName + "_KEYS";
            string valueString = fieldName + "_VALUES";
            for (int i = 0; i < length; i++) {
                object ii = null;
                object jj = null;
                if (!TryRead(keyString + i, keyType, out ii, original: ii)) {
                    val.Clear();
                    return false;
                }
                if (!TryRead(valueString + i, valType, out jj, original: jj)) {
                    val.Clear();
                    return false;
                }
                val.Add(ii, jj);
            }
            return true;
        }
        #endregion
    }
    #endregion

    #region GameSaveReadWriteFile
    private partial class GameSaveReadWriteFile : GameSaveReadWriteBase {

        /// <summary>
        /// Set between Begin and End. A second Begin while it is set only logs an error, then
        /// replaces the current object.
        /// </summary>
        bool hasObject;
        /// <summary>
        /// GUID whose per-object tables the scalar reads and writes use. Nested classes share their
        /// owner's GUID and differ only by key prefix.
        /// </summary>
        Guid currentObject;
        /// <summary>
        /// Whole contents of the active slot, held in memory. Its struct fields hold dictionary
        /// references, so changes made through this field persist; a slot switch replaces it with a
        /// fresh value.
        /// </summary>
        protected SaveSlotData currentSlot;

        public GameSaveReadWriteFile() { }

        /// <summary>
        /// Nothing needs loading beforehand; SetSlot reads the file synchronously.
        /// </summary>
        public override bool IsReady() {
            return true;
        }

        public override string SelectDefaultSlot() {
            return base.SelectDefaultSlot();
        }

        public override string BeginReadObject(byte[] guid, string guidBase64) {
            if (hasObject) {
                Debug.LogError("BeginRead when already reading or writing " + currentObject.ToString());
            }
            hasObject = true;
            // Only the raw bytes identify the object here; guidBase64 is passed back unchanged and
            // never computed. new Guid requires exactly 16 bytes.
            currentObject = new Guid(guid);
            return guidBase64;
        }

        public override string BeginWriteObject(byte[] guid, string guidBase64) {
            if (hasObject) {
                Debug.LogError("BeginWrite when already reading or writing " + currentObject.ToString());
            }
            hasObject = true;
            currentObject = new Guid(guid);
            return guidBase64;
        }

        /// <summary>
        /// Clears the active slot in memory only; the file keeps its contents until WriteToDisk.
        /// </summary>
        public override void DeleteAll() {
            if (PerformingThreadUnsafeAction) throw new Exception("GameSaveReadWriteFile.DeleteObject: PerformingThreadUnsafeAction is true");
            currentSlot.intFields.Clear();
            currentSlot.floatFields.Clear();
            currentSlot.stringFields.Clear();
        }

        public override void DeleteObject(Type objType, byte[] guidBytes, string guidBase64) {
            if (PerformingThreadUnsafeAction) throw new Exception("GameSaveReadWriteFile.DeleteObject: PerformingThreadUnsafeAction is true");
            currentSlot.intFields.Remove(new Guid(guidBytes));
            currentSlot.floatFields.Remove(new Guid(guidBytes));
            currentSlot.stringFields.Remove(new Guid(guidBytes));
        }

        /// <summary>
        /// Builds the same folder path as GetSavePath, under the Documents folder, creating the
        /// folder if needed. Deleting a missing file does not throw.
        /// </summary>
        public override void DeleteSlot(string slotPrefix) {
            if (PerformingThreadUnsafeAction) throw new Exception("GameSaveReadWriteFile.DeleteSlot: PerformingThreadUnsafeAction is true");
            var tempfileName = slotPrefix + ".sav";
            string myDocsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments, System.Environment.SpecialFolderOption.Create);
            myDocsPath = Path.Combine(myDocsPath, "My Games\\Falcon Age");
            if (!Directory.Exists(myDocsPath)) {
                Directory.CreateDirectory(myDocsPath);
            }
            string dataPath = Path.Combine(myDocsPath, tempfileName);

            File.Delete(dataPath);
            if (currentSlot.prefix == slotPrefix) {
                DeleteAll();
            }
        }

        /// <summary>
        /// Checks only that the file exists; its contents may be empty or unreadable. Like the
        /// other path code, it creates the save folder as a side effect.
        /// </summary>
        public override bool HasSaveInSlot(string slotPrefix) {
            var tempfileName = slotPrefix + ".sav";
            string myDocsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments, System.Environment.SpecialFolderOption.Create);
            myDocsPath = Path.Combine(myDocsPath, "My Games\\Falcon Age");
            if (!Directory.Exists(myDocsPath)) {
                Directory.CreateDirectory(myDocsPath);
            }
            string dataPath = Path.Combine(myDocsPath, tempfileName);
            return File.Exists(dataPath);
        }

        public override void EndReadObject() {
            hasObject = false;
        }

        public override void EndWriteObject() {
            hasObject = false;
        }

        /// <summary>
        /// Combines the Documents folder, a fixed subfolder and currentSlot.fileName, which is the
        /// slot prefix plus .sav.
        /// </summary>
        protected string GetSavePath(string filename) {
            string myDocsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments, System.Environment.SpecialFolderOption.Create);
            myDocsPath = Path.Combine(myDocsPath, "My Games\\Falcon Age");
            if (!Directory.Exists(myDocsPath)) {
                Directory.CreateDirectory(myDocsPath);
            }
            string dataPath = Path.Combine(myDocsPath, currentSlot.fileName);
            return dataPath;
        }

        /// <summary>
        /// Replaces the in-memory tables with the file's contents. A missing file leaves the tables
        /// as they are, which for a newly selected slot means empty.
        /// </summary>
        public override void ReadFromDisk() {
            if (PerformingThreadUnsafeAction) throw new Exception("GameSaveReadWriteFile.ReadFromDisk: PerformingThreadUnsafeAction is true");
            string dataPath = GetSavePath(currentSlot.fileName);
            if (File.Exists(dataPath)) {
                using (var fs = File.OpenRead(dataPath)) {
                    using (var reader = new BinaryReader(fs)) {
                        currentSlot.LoadFromFile(reader);
                    }
                }
            }
        }

        /// <summary>
        /// A new prefix gets fresh empty tables. In every case the file is then read, so selecting
        /// the current slot again replaces unsaved changes with the disk copy when the file exists.
        /// </summary>
        public override void SetSlot(string slotPrefix) {
            if (PerformingThreadUnsafeAction) throw new Exception("GameSaveReadWriteFile.SetSlot: PerformingThreadUnsafeAction is true");
            if (slotPrefix != currentSlot.prefix) {
                currentSlot = new SaveSlotData(slotPrefix);
            }
            ReadFromDisk();
        }

        [StructLayout(LayoutKind.Explicit)]
        private partial struct GuidBuffer {
            /// <summary>
            /// A Guid and a fixed buffer of two longs share offset 0, so the same 16 bytes can be
            /// viewed either way.
            /// </summary>
            [FieldOffset(0)]
            private unsafe fixed long buffer[2];
            [FieldOffset(0)]
            public Guid Guid;
            public GuidBuffer(Guid guid) {
                Guid = guid;
            }
        }

        /// <summary>
        /// One slot's data: three tables keyed first by object GUID, then by field name. Bytes and
        /// bools live in the int table, so ints, bytes and bools share one namespace of field
        /// names.
        /// </summary>
        protected struct SaveSlotData {
            public string prefix;
            public string fileName;
            public Dictionary<Guid, Dictionary<string, int>> intFields;
            public Dictionary<Guid, Dictionary<string, float>> floatFields;
            public Dictionary<Guid, Dictionary<string, string>> stringFields;

            public SaveSlotData(string prefix) {
                this.prefix = prefix;
                this.fileName = prefix + ".sav";
                intFields = new Dictionary<Guid, Dictionary<string, int>>();
                floatFields = new Dictionary<Guid, Dictionary<string, float>>();
                stringFields = new Dictionary<Guid, Dictionary<string, string>>();
            }

            /// <summary>
            /// Format: three Int32 group counts (int, float, string). Then, for each group, a GUID,
            /// an Int32 entry count and that many pairs of a length-prefixed key and a value;
            /// string values are preceded by a byte, 0 meaning null. Any exception is logged and
            /// empties all three tables, so a damaged file loads as an empty slot, not a partial
            /// one.
            /// </summary>
            public void LoadFromFile(BinaryReader fs) {
                try {
                    intFields.Clear();
                    floatFields.Clear();
                    stringFields.Clear();

                    int key1Count = fs.ReadInt32();
                    int key2Count = fs.ReadInt32();
                    int key3Count = fs.ReadInt32();

                    for (int i = 0; i < key1Count; i++) {
                        GuidBuffer guidBuffer = new GuidBuffer(fs);
                        int valueCount = fs.ReadInt32();
                        // GUIDs with zero entries are read but not added, so they disappear after
                        // a load.
                        if (valueCount != 0) {
                            var values = new Dictionary<string, int>(valueCount);
                            intFields.Add(guidBuffer.Guid, values);
                            for (int j = 0; j < valueCount; j++) {
                                var key2 = fs.ReadString();
                                int val = fs.ReadInt32();
                                values.Add(key2, val);
                            }
                        }
                    }

                    for (int i = 0; i < key2Count; i++) {
                        GuidBuffer guidBuffer = new GuidBuffer(fs);
                        int key2Length = fs.ReadInt32();
                        if (key2Length != 0) {
                            var values = new Dictionary<string, float>(key2Length);
                            floatFields.Add(guidBuffer.Guid, values);
                            for (int j = 0; j < key2Length; j++) {
                                var key2 = fs.ReadString();
                                float val = fs.ReadSingle();
                                values.Add(key2, val);
                            }
                        }
                    }

                    for (int i = 0; i < key3Count; i++) {
                        GuidBuffer guidBuffer = new GuidBuffer(fs);
                        int key2Length = fs.ReadInt32();
                        if (key2Length != 0) {
                            var values = new Dictionary<string, string>(key2Length);
                            stringFields.Add(guidBuffer.Guid, values);
                            for (int j = 0; j < key2Length; j++) {
                                var key2 = fs.ReadString();

                                string val = null;
                                byte valueExists = fs.ReadByte();
                                if (valueExists != 0) {
                                    val = fs.ReadString();
                                }
                                values.Add(key2, val);
                            }
                        }
                    }
                } catch (Exception ex) {
                    Debug.LogException(ex);
                    intFields.Clear();
                    floatFields.Clear();
                    stringFields.Clear();
                }
            }

            /// <summary>
            /// Writes the layout LoadFromFile expects, in dictionary enumeration order; empty
            /// per-object tables are written with count 0.
            /// </summary>
            public void WriteToFile(BinaryWriter fs) {
                fs.Write(intFields.Count);
                fs.Write(floatFields.Count);
                fs.Write(stringFields.Count);

                foreach (var key1 in intFields) {
                    GuidBuffer guidBuffer = new GuidBuffer(key1.Key);
                    guidBuffer.WriteToStream(fs);

                    var intField = key1.Value;
                    fs.Write(intField.Count);

                    foreach (var key2 in intField) {
                        fs.Write(key2.Key);
                        fs.Write(key2.Value);
                    }
                }

                foreach (var key1 in floatFields) {
                    GuidBuffer guidBuffer = new GuidBuffer(key1.Key);
                    guidBuffer.WriteToStream(fs);

                    var floatField = key1.Value;
                    fs.Write(floatField.Count);

                    foreach (var key2 in floatField) {
                        fs.Write(key2.Key);
                        fs.Write(key2.Value);
                    }
                }

                foreach (var key1 in stringFields) {
                    GuidBuffer guidBuffer = new GuidBuffer(key1.Key);
                    guidBuffer.WriteToStream(fs);

                    var stringField = key1.Value;
                    fs.Write(stringField.Count);

                    foreach (var key2 in stringField) {
                        fs.Write(key2.Key);
                        if (key2.Value == null) {
                            fs.Write((byte)0);
                        } else {
                            fs.Write((byte)1);
                            fs.Write(key2.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The scalar writers create the object's table on first use and overwrite any existing
        /// key.
        /// </summary>
        public override void Write(string fieldName, string val) {
            Dictionary<string, string> dict;
            if (!currentSlot.stringFields.TryGetValue(currentObject, out dict)) {
                dict = new Dictionary<string, string>();
                currentSlot.stringFields.Add(currentObject, dict);
            }
            dict[fieldName] = val;
        }
        public override void Write(string fieldName, int val) {
            Dictionary<string, int> dict;
            if (!currentSlot.intFields.TryGetValue(currentObject, out dict)) {
                dict = new Dictionary<string, int>();
                currentSlot.intFields.Add(currentObject, dict);
            }
            dict[fieldName] = val;
        }
        public override void Write(string fieldName, float val) {
            Dictionary<string, float> dict;
            if (!currentSlot.floatFields.TryGetValue(currentObject, out dict)) {
                dict = new Dictionary<string, float>();
                currentSlot.floatFields.Add(currentObject, dict);
            }
            dict[fieldName] = val;
        }
        /// <summary>
        /// Bytes share the int table, so a byte field and an int field with the same name overwrite
        /// each other.
        /// </summary>
        public override void Write(string fieldName, byte val) {
            Dictionary<string, int> dict;
            if (!currentSlot.intFields.TryGetValue(currentObject, out dict)) {
                dict = new Dictionary<string, int>();
                currentSlot.intFields.Add(currentObject, dict);
            }
            dict[fieldName] = val;
        }
        /// <summary>
        /// Stored as 1 or 0 in the int table; reading treats any nonzero int as true.
        /// </summary>
        public override void Write(string fieldName, bool val) {
            Dictionary<string, int> dict;
            if (!currentSlot.intFields.TryGetValue(currentObject, out dict)) {
                dict = new Dictionary<string, int>();
                currentSlot.intFields.Add(currentObject, dict);
            }
            dict[fieldName] = val ? 1 : 0;
        }
        /// <summary>
        /// Writes synchronously; disposing the BinaryWriter at the end of the using blocks flushes
        /// it and closes the file stream.
        /// </summary>
        public override void WriteToDisk() {
            if (PerformingThreadUnsafeAction) throw new Exception("GameSaveReadWriteFile.WriteToDisk: PerformingThreadUnsafeAction is true");
            string dataPath = GetSavePath(currentSlot.fileName);
            using (var fs = File.OpenWrite(dataPath)) {
                using (var writer = new BinaryWriter(fs)) {
                    currentSlot.WriteToFile(writer);
                }
            }
            
        }

        /// <summary>
        /// Removes the name from all three tables of the current object, because the caller does
        /// not know which kind of entry it was.
        /// </summary>
        protected override void DeleteSimpleField(string field) {
            if (PerformingThreadUnsafeAction) throw new Exception("GameSaveReadWriteFile.DeleteSimpleField: PerformingThreadUnsafeAction is true");
            Dictionary<string, int> tempIntDict;
            if (currentSlot.intFields.TryGetValue(currentObject, out tempIntDict)) {
                tempIntDict.Remove(field);
            }
            Dictionary<string, float> tempFloatDict;
            if (currentSlot.floatFields.TryGetValue(currentObject, out tempFloatDict)) {
                tempFloatDict.Remove(field);
            }
            Dictionary<string, string> tempStringDict;
            if (currentSlot.stringFields.TryGetValue(currentObject, out tempStringDict)) {
                tempStringDict.Remove(field);
            }
        }

        /// <summary>
        /// Deletes the entry named by field followed by index, e.g. items3.
        /// </summary>
        protected override void DeleteSimpleFieldWithIndex(string field, int index) {
            if (PerformingThreadUnsafeAction) throw new Exception("GameSaveReadWriteFile.DeleteSimpleField: PerformingThreadUnsafeAction is true");
            string tempField = field + index;
            DeleteSimpleField(tempField);
        }

        /// <summary>
        /// Both the object's table and the key must exist; otherwise val is null (or 0 in the
        /// numeric readers).
        /// </summary>
        public override bool TryRead(string fieldName, out string val) {
            Dictionary<string, string> dict;
            if (currentSlot.stringFields.TryGetValue(currentObject, out dict)) {
                return dict.TryGetValue(fieldName, out val);
            }
            val = null;
            return false;
        }
        public override bool TryRead(string fieldName, out int val) {
            Dictionary<string, int> dict;
            if (currentSlot.intFields.TryGetValue(currentObject, out dict)) {
                return dict.TryGetValue(fieldName, out val);
            }
            val = 0;
            return false;
        }
        public override bool TryRead(string fieldName, out float val) {
            Dictionary<string, float> dict;
            if (currentSlot.floatFields.TryGetValue(currentObject, out dict)) {
                return dict.TryGetValue(fieldName, out val);
            }
            val = 0;
            return false;
        }
        /// <summary>
        /// The stored int is cast to byte, keeping only its low 8 bits: an int of 300 under this
        /// name would read as 44.
        /// </summary>
        public override bool TryRead(string fieldName, out byte val) {
            Dictionary<string, int> dict;
            if (currentSlot.intFields.TryGetValue(currentObject, out dict)) {
                int ii;
                if (dict.TryGetValue(fieldName, out ii)) {
                    val = (byte)ii;
                    return true;
                }
            }
            val = 0;
            return false;
        }
        public override bool TryRead(string fieldName, out Boolean val) {
            Dictionary<string, int> dict;
            if (currentSlot.intFields.TryGetValue(currentObject, out dict)) {
                int ii;
                if (dict.TryGetValue(fieldName, out ii)) {

                    val = ii != 0;
                    return true;
                }
            }
            val = false;
            return false;
        }
    }
    #endregion

    #region GameSaveReadWritePlayerPrefs
    /// <summary>
    /// Alternative backend that stores each scalar as its own PlayerPrefs key, built from slot
    /// prefix, object id and field name. It does not track slots on disk: DeleteSlot, HasSaveInSlot
    /// and ReadFromDisk throw. DeleteAll wipes every PlayerPrefs key, not just one slot's.
    /// </summary>
    private class GameSaveReadWritePlayerPrefs : GameSaveReadWriteBase {
        /// <summary>
        /// Length of the slot prefix at the start of builder; whatever follows is the object id
        /// and, briefly, a field name.
        /// </summary>
        int endSlotIndex;
        string slot = "";
        StringBuilder builder = new StringBuilder(256);
        /// <summary>
        /// True when builder may not yet end with the current object id.
        /// </summary>
        private bool builderDirty = true;
        string _currentObject;

        public GameSaveReadWritePlayerPrefs() { }
        
        /// <summary>
        /// Setting a non-null id rewrites builder as prefix plus id. Setting null leaves builder as
        /// it is, to be rebuilt on the next non-null id.
        /// </summary>
        string currentObject {
            get {
                return _currentObject;
            }
            set {
                _currentObject = value;
                builderDirty = true;
                if (_currentObject != null) {
                    builder.Length = endSlotIndex;
                    builder.Append(_currentObject);
                }
            }
        }

        /// <summary>
        /// Makes builder read prefix plus current object id before a key is built; does nothing
        /// when no object is current.
        /// </summary>
        void UpdateBuilder() {
            if (currentObject != null && builderDirty) {
                if (builder.Length > endSlotIndex) {
                    builder.Remove(endSlotIndex, builder.Length - endSlotIndex);
                }
                builder.Append(currentObject);
                builderDirty = false;
            }
        }
        
        public override bool IsReady() {
            return true;
        }

        /// <summary>
        /// Only changes the key prefix; no data is loaded, because PlayerPrefs is read key by key.
        /// </summary>
        public override void SetSlot(string slotPrefix) {
            builder.Clear();
            builder.Append(slotPrefix);
            endSlotIndex = slotPrefix.Length;
            builderDirty = true;
        }

        public override void DeleteSlot(string slotPrefix) {
            throw new Exception("This is practically impossible with PlayerPrefs");
        }
        public override bool HasSaveInSlot(string slotPrefix) {
            throw new Exception("This is practically impossible with PlayerPrefs");
        }
        public override void ReadFromDisk() {
            throw new Exception("This is absolutely impossible with PlayerPrefs");
        }

        public override string BeginReadObject(byte[] guid, string guidBase64) {
            if (currentObject != null) {
                Debug.LogError("BeginRead when already reading or writing " + currentObject);
            }
            // An empty or null guidBase64 is computed from the GUID bytes. The id used is
            // returned, and SaveObjectInternal stores it on auto objects.
            if (String.IsNullOrEmpty(guidBase64)) {
                currentObject = Convert.ToBase64String(guid);    
            } else {
                currentObject = guidBase64;
            }
            return currentObject;
        }

        public override string BeginWriteObject(byte[] guid, string guidBase64) {
            if (currentObject != null) {
                Debug.LogError("BeginWrite when already reading or writing");
            }
            if (String.IsNullOrEmpty(guidBase64)) {
                currentObject = Convert.ToBase64String(guid);
            } else {
                currentObject = guidBase64;
            }
            return currentObject;
        }

        public override void DeleteAll() {
            PlayerPrefs.DeleteAll();
        }

        protected override void DeleteSimpleField(string field) {
            string tempField = GetFieldString(field);
            PlayerPrefs.DeleteKey(tempField);
        }

        protected override void DeleteSimpleFieldWithIndex(string field, int index) {
            string tempField = GetFieldString(field, index);
            PlayerPrefs.DeleteKey(tempField);
        }

        /// <summary>
        /// For array or IList types, removes items fieldName0 up to the stored length; then removes
        /// the length or scalar key itself.
        /// </summary>
        void DeleteFieldInternal(string fieldName, GameSaveClassData.FieldData fieldData) {
            if (fieldData.fieldType.IsArray || fieldData.fieldType.GetInterface("IList") != null) {
                int tempVal = 0;
                if (TryRead(fieldName, out tempVal)) {
                    for (int i = 0; i < tempVal; i++) {
                        DeleteSimpleField(fieldName + i);
                    }
                }
            }
            DeleteSimpleField(fieldName);
        }

        void DeletePropertyInternal(string fieldName, GameSaveClassData.PropertyData fieldData) {
            if (fieldData.propertyType.IsArray || fieldData.propertyType.GetInterface("IList") != null) {
                int tempVal = 0;
                if (TryRead(fieldName, out tempVal)) {
                    for (int i = 0; i < tempVal; i++) {
                        DeleteSimpleField(fieldName + i);
                    }
                }
            }
            DeleteSimpleField(fieldName);
        }

        /// <summary>
        /// Deletes the stored members of objType for one object id. It sets currentObject itself
        /// and clears it afterwards, so it must not run inside a Begin/End pair.
        /// </summary>
        public override void DeleteObject(Type objType, byte[] guid, string guidBase64) {
            if (String.IsNullOrEmpty(guidBase64)) {
                guidBase64 = Convert.ToBase64String(guid);
            }
            currentObject = guidBase64;

            var tempClassType = GameSaveClassData.GetClassData(objType);
            if (tempClassType != null) {
                for (int i = 0; i < tempClassType.fields.Count; i++) {
                    DeleteFieldInternal(tempClassType.fields[i].Key, tempClassType.fields[i].Value);
                }
                for (int i = 0; i < tempClassType.properties.Count; i++) {
                    DeletePropertyInternal(tempClassType.properties[i].Key, tempClassType.properties[i].Value);
                }
            }
            currentObject = null;
        }

        public override void EndReadObject() {
            currentObject = null;
        }

        public override void EndWriteObject() {
            currentObject = null;
        }

        public override bool TryRead(string fieldName, out Boolean val) {
            string tempField = GetFieldString(fieldName);
            if (PlayerPrefs.HasKey(tempField)) {
                // Only the low 8 bits of the stored int decide the result, so 256 reads as false.
                val = (byte)PlayerPrefs.GetInt(tempField) != 0;
                return true;
            }
            val = false;
            return false;
        }
        public override bool TryRead(string fieldName, out byte val) {
            string tempField = GetFieldString(fieldName);
            if (PlayerPrefs.HasKey(tempField)) {
                val = (byte)PlayerPrefs.GetInt(tempField);
                return true;
            }
            val = 0;
            return false;
        }
        public override bool TryRead(string fieldName, out int val) {
            string tempField = GetFieldString(fieldName);
            if (PlayerPrefs.HasKey(tempField)) {
                val = PlayerPrefs.GetInt(tempField);
                return true;
            }
            val = 0;
            return false;
        }
        public override bool TryRead(string fieldName, out float val) {
            string tempField = GetFieldString(fieldName);
            if (PlayerPrefs.HasKey(tempField)) {
                val = PlayerPrefs.GetFloat(tempField);
                return true;
            }
            val = 0;
            return false;
        }
        public override bool TryRead(string fieldName, out string val) {
            string tempField = GetFieldString(fieldName);
            if (PlayerPrefs.HasKey(tempField)) {
                val = PlayerPrefs.GetString(tempField);
                return true;
            }
            val = null;
            return false;
        }

        public override void Write(string fieldName, Boolean val) {
            string tempField = GetFieldString(fieldName);
            PlayerPrefs.SetInt(tempField, val ? 1 : 0);
        }
        public override void Write(string fieldName, byte val) {
            string tempField = GetFieldString(fieldName);
            PlayerPrefs.SetInt(tempField, (int)val);
        }
        public override void Write(string fieldName, float val) {
            string tempField = GetFieldString(fieldName);
            PlayerPrefs.SetFloat(tempField, (float)val);
        }
        public override void Write(string fieldName, int val) {
            string tempField = GetFieldString(fieldName);
            PlayerPrefs.SetInt(tempField, (int)val);
        }
        public override void Write(string fieldName, string val) {
            string tempField = GetFieldString(fieldName);
            PlayerPrefs.SetString(tempField, val);
        }

        public override void WriteToDisk() {
            PlayerPrefs.Save();
        }

        /// <summary>
        /// The key is prefix + object id + fieldName: slot NORMAL, id Q1 and field hp give
        /// NORMALQ1hp. builder is then cut back so it keeps ending with the object id.
        /// </summary>
        private string GetFieldString(string fieldName) {
            UpdateBuilder();
            int oldLength = builder.Length;
            builder.Append(fieldName);
            string s = builder.ToString();
            builder.Length = oldLength;
            return s;
        }

        /// <summary>
        /// Same as above with the index appended: field items and index 2 give prefix + id +
        /// items2.
        /// </summary>
        private string GetFieldString(string fieldName, int index) {
            UpdateBuilder();
            int oldLength = builder.Length;
            builder.Append(fieldName);
            builder.Append(index);
            string s = builder.ToString();
            builder.Length = oldLength;
            return s;
        }
    }
    #endregion

    /// <summary>
    /// Implemented by objects that want a callback after Load has applied the stored values.
    /// </summary>
    public interface IGameSaveNotifyLoad {
        void OnLoaded();
    }
    /// <summary>
    /// Called by ReloadAll for every object registered through AddReload.
    /// </summary>
    public interface IGameSaveReload {
        void Reload();
    }
    /// <summary>
    /// Marker type for registration with AddSaveObject. An object must also implement the Auto or
    /// Manual interface, or SaveAll does nothing with it.
    /// </summary>
    public interface IGameSaveMainObjectBase {

    }
    /// <summary>
    /// Saved by reflection during SaveAll under guidBytes, which must be 16 bytes for the file
    /// backend. guidBase64 receives the id the backend returns.
    /// </summary>
    public interface IGameSaveMainObjectAuto : IGameSaveMainObjectBase {
        byte[] guidBytes { get; }
        string guidBase64 { get; set; }
    }
    /// <summary>
    /// OnSaveAll does the object's own saving. Returning false during an async save makes the next
    /// step call it again for the same object, possibly on a later frame; the single-pass save
    /// ignores the result.
    /// </summary>
    public interface IGameSaveMainObjectManual : IGameSaveMainObjectBase {
        bool OnSaveAll(bool async);
    }
    /// <summary>
    /// Builds the reflection cache entry for a type ahead of time, so the first save of that type
    /// does not have to.
    /// </summary>
    public static void AddClassType(Type newType) {
        GameSaveClassData.GetClassData(newType);
    }

}
