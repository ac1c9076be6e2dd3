/*
 * Caches ink stories by name, keeps their JSON state for the save system, and loads them on a
 * background thread. InkManager keeps parallel name and state lists for persistence and shares
 * global int and string variables with InkConversation. An uncached story is queued on
 * InkStoryLoader and polled each frame through Updater until it finishes. The loader runs one job
 * at a time on one worker thread and advances its queue only when the main thread submits a job or
 * calls IsDone or GetResults.
 */
using Ink.Runtime;
using System;
using System.Collections.Generic;
using ExtensionMethods;
using I2.Loc;
using UnityEngine.Playables;

public class InkManager : GameSave.IGameSaveMainObjectManual, GameSave.IGameSaveReload
{
	/// <summary>
	/// A key mapped to null marks a load still in progress and blocks a second load for that name.
	/// </summary>
	private Dictionary<string, Story> savedStories;
    /// <summary>
    /// Parallel with persistentStoryData; a null state there means the live Story is newer and is
    /// serialized at save time.
    /// </summary>
    [SaveElement]
    private List<string> storiesToPersist = new List<string>();
    [SaveElement]
    private List<string> persistentStoryData = new List<string>();
    [SaveElement]
    private Dictionary<string, int> inkGlobalInts = new Dictionary<string, int>();
    [SaveElement]
    private Dictionary<string, string> inkGlobalStrings = new Dictionary<string, string>();

    private List<InkStoryLoader.JobID> loadingStoryJobs;

    /// <summary>
    /// Field initializers run before this body, so guid is already set when its Base64 form is
    /// computed.
    /// </summary>
    private InkManager()
    {
        savedStories = new Dictionary<string, Story>();
        guidBase64 = Convert.ToBase64String(guid);
        loadingStoryJobs = new List<InkStoryLoader.JobID>();
        Options.OnOptionChanged += OnOptionChanged;
    }


    //Handle for the global task scheduler
    private Updater.UpdateHandle updateHandle;

    public static readonly InkManager instance = new InkManager();

    /// <summary>
    /// Fixed key for this manager's save block; guidBase64 is replaced by whatever GameSave.Save
    /// returns.
    /// </summary>
    private byte[] guid = new Guid("afea143f-e0f2-4d9d-aa2f-1bcfce2422a3").ToByteArray();

    private string guidBase64;

    /// <summary>
    /// Hands the global dictionaries to InkConversation, then loads saved data and registers for
    /// future saves and reloads.
    /// </summary>
    public void Initialize()
    {
        InkConversation.SetGlobalVars(inkGlobalInts, inkGlobalStrings);
        GameSave.Load(guid, this, guidBase64);
        GameSave.AddSaveObject(this);
        GameSave.AddReload(this);
    }

    private void OnOptionChanged(Options.AllOptions opt)
    {
        if (opt == Options.AllOptions.LANGUAGE)
        {
            HandleLanguageChange();
        }
    }

    void GameSave.IGameSaveReload.Reload()
    {
        ClearAll();
        GameSave.Load(guid, this, guidBase64);
    }

    /// <summary>
    /// Serializes each live persisted story that has no stored state, then empties the cache so the
    /// next load call rebuilds it from the source it is given, with that state applied.
    /// </summary>
    public void HandleLanguageChange()
    {
        //We need to gather all extant stories' states, then clear the saved stories to generate new stories with translations
        for(int i = 0; i < storiesToPersist.Count; i++)
        {
            if(persistentStoryData[i] == null && savedStories.ContainsKey(storiesToPersist[i]))
            {
                persistentStoryData[i] = savedStories[storiesToPersist[i]].state.ToJson();
            }
        }
        savedStories.Clear();
    }

    /// <summary>
    /// New names are registered with a null state to keep both lists equal in length; the state is
    /// nulled for known names too, so the live story is what gets saved.
    /// </summary>
    public void SaveStory(string storyName, Story story)
    {
        savedStories[storyName] = story;
        int saveableStory = FindPersistStory(storyName);
        if (saveableStory == -1)
        {
            saveableStory = storiesToPersist.Count;
            storiesToPersist.Add(storyName);
            persistentStoryData.Add(null);
        }
        persistentStoryData[saveableStory] = null;
    }

    private int FindPersistStory(string name)
    {
        for(int i=0;i<storiesToPersist.Count;i++)
        {
            if(storiesToPersist[i] == name)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Null for unknown names and for loads still running.
    /// </summary>
    public Story GetStory(string storyName)
    {
        Story ret = null;
        savedStories.TryGetValue(storyName, out ret);
        return ret;
    }

    /// <summary>
    /// No-op when cached or loading; otherwise the job gets the name's persisted state, if the name
    /// is registered.
    /// </summary>
    public void LoadStoryAsync(string storyName, string storyText)
    {
        Story story = null;
        InkStoryLoader.JobID id = new InkStoryLoader.JobID();
        //Check our saved stories
        if (!savedStories.TryGetValue(storyName, out story))
        {
            //No saved stories found, check if we're persisting this story
            int persist = FindPersistStory(storyName);
            if(persist == -1)
            {
                id = InkStoryLoader.instance.Load(storyText, storyName);
            }
            else
            {
                //We are persisting this story
                string jsonState = persistentStoryData[persist];
                id = InkStoryLoader.instance.Load(storyText, storyName, jsonState);
            }
            // Replaced by CheckStoryFinished when the job completes.
            savedStories.Add(storyName, null); //We are loading this story already, so dont try to re-load on next set of assets
            loadingStoryJobs.Add(id);
            // One Updater callback serves all pending jobs.
            if (!updateHandle.IsValid)
            {
                updateHandle = Updater.instance.AddUpdate(CheckStoryFinished);
            }
        }
    }

    /// <summary>
    /// Same flow as LoadStoryAsync, but the worker reads the source from a file.
    /// </summary>
    public void LoadStoryStreamAsync(string storyName, string storyPath)
    {
        Story story = null;
        InkStoryLoader.JobID id = new InkStoryLoader.JobID();
        //Check our saved stories
        if (!savedStories.TryGetValue(storyName, out story))
        {
            //No saved stories found, check if we're persisting this story
            int persist = FindPersistStory(storyName);
            if (persist == -1)
            {
                id = InkStoryLoader.instance.LoadStream(storyPath, storyName);
            }
            else
            {
                //We are persisting this story
                string jsonState = persistentStoryData[persist];
                id = InkStoryLoader.instance.LoadStream(storyPath, storyName, jsonState);
            }
            savedStories.Add(storyName, null); //We are loading this story already, so dont try to re-load on next set of assets
            loadingStoryJobs.Add(id);
            if (!updateHandle.IsValid)
            {
                updateHandle = Updater.instance.AddUpdate(CheckStoryFinished);
            }
        }
    }


    /// <summary>
    /// Stores each finished job's story, null if the load failed, so a failed name stays cached as
    /// null.
    /// </summary>
    private void CheckStoryFinished()
    {
        for (int i = 0; i < loadingStoryJobs.Count; i++)
        {
            if (InkStoryLoader.instance.IsDone(loadingStoryJobs[i]))
            {
                InkStoryLoader.JobOutput job = InkStoryLoader.instance.GetResults(loadingStoryJobs[i]);
                savedStories[job.storyName] = job.story;
                // Step back so the entry now at index i is not skipped.
                loadingStoryJobs.RemoveSwapAt(i);
                i--;
            }
        }
        // Invalidating lets the next load register a fresh callback.
        if (loadingStoryJobs.Count == 0)
        {
            updateHandle.Invalidate();
            Updater.instance.RemoveCurrentUpdate();

        }
    }

    /// <summary>
    /// The same removal at the same index in both lists keeps names and states aligned; unknown
    /// names are ignored.
    /// </summary>
    public void DeletePersistentStory(string sourceName)
    {
        int index = FindPersistStory(sourceName);
        if(index >= 0)
        {
            storiesToPersist.RemoveSwapAt(index);
            persistentStoryData.RemoveSwapAt(index);
        }
    }

    /// <summary>
    /// The name stays registered in the persistence lists.
    /// </summary>
    public void RemoveLoadedStory(string sourceName)
    {
        //This story has been ended, we should remove it from our dictionay 
        savedStories.Remove(sourceName);
    }

    /// <summary>
    /// Cursor of the next story to serialize during an async save, kept between calls.
    /// </summary>
    private int saveCurrentIndex;

    /// <summary>
    /// Async saves serialize one story per call and return false; once all are collected the next
    /// call writes the save, resets the cursor and returns true. With two stories, calls one and
    /// two serialize and call three saves.
    /// </summary>
    bool GameSave.IGameSaveMainObjectManual.OnSaveAll(bool isAsync)
    {
        if (isAsync)
        {
            if (saveCurrentIndex < storiesToPersist.Count)
            {
                if (persistentStoryData[saveCurrentIndex] == null)
                {
                    //Save the current story!
                    persistentStoryData[saveCurrentIndex] = savedStories[storiesToPersist[saveCurrentIndex]].state.ToJson();
                }
                saveCurrentIndex++;
            }
            else
            {
                //All stories are collected, we can save now
                guidBase64 = GameSave.Save(guid, this, guidBase64);
                saveCurrentIndex = 0;
                return true;
            }
            return false;
        }
        else
        {
            //Go through each story and collect json - these could have changed
            for (int i = 0; i < storiesToPersist.Count; i++)
            {
                if (persistentStoryData[i] == null)
                {
                    //Save the current story!
                    persistentStoryData[i] = savedStories[storiesToPersist[i]].state.ToJson();
                }
            }
            guidBase64 = GameSave.Save(guid, this, guidBase64);
        }
        return true;
    }

    /// <summary>
    /// False with val 0 when missing.
    /// </summary>
    public bool TryGetInkInt(string varName, out int val)
    {
        return inkGlobalInts.TryGetValue(varName, out val);
    }

    public void SetInkInt(string varName, int val)
    {
        inkGlobalInts[varName] = val;
    }

    public bool RemoveInkInt(string varName)
    {
        return inkGlobalInts.Remove(varName);
    }

    /// <summary>
    /// Clears in place, so the dictionaries given to InkConversation keep their identity.
    /// </summary>
    public void ClearAll()
    {
        savedStories.Clear();
        storiesToPersist.Clear();
        persistentStoryData.Clear();
        inkGlobalInts.Clear();
        inkGlobalStrings.Clear();
    }
}

/// <summary>
/// Runs story loads, story continuation and director graph rebuilds one at a time on a dedicated
/// thread. Jobs get rising IDs and finish in order, so an ID is done once it is at most
/// completedJobID.
/// </summary>
public class InkStoryLoader
{
    /// <summary>
    /// Default ID 0 is never returned by the submit methods, so IsDone is true for it and
    /// GetResults gives an empty output.
    /// </summary>
    public struct JobID
    {
        public int ID;
        public JobID(int id)
        {
            ID = id;
        }
    }

    private enum ActionType
    {
        NONE,
        LOAD,
        CONTINUE,
        TERMINATE,
        PREBUILDDIRECTOR,
        LOADSTREAMING,
    }

    /// <summary>
    /// LOAD and LOADSTREAMING use param0 as text or path, param1 as story name and param2 as saved
    /// state; otherParam holds the Story or PlayableDirector.
    /// </summary>
    private struct JobInfo
    {
        public int JobID;
        public ActionType actionType;
        public string param0;
        public string param1;
        public string param2;
        public System.Object otherParam;

        public JobInfo(int id, ActionType actionType, string param0 = null, string param1 = null, string param2 = null, System.Object otherParam = null)
        {
            this.JobID = id;
            this.actionType = actionType;
            this.param0 = param0;
            this.param1 = param1;
            this.param2 = param2;
            this.otherParam = otherParam;
        }
    }

    /// <summary>
    /// story is null for continue, director and failed jobs; ex holds any exception the worker
    /// caught.
    /// </summary>
    public struct JobOutput
    {
        public int JobID;
        public Story story;
        public string storyName;
        public Exception ex;

        public JobOutput(int jobid, Story story, string storyName, Exception ex = null)
        {
            this.JobID = jobid;
            this.story = story;
            this.storyName = storyName;
            this.ex = ex;
        }
    }

    /// <summary>
    /// The worker counts as idle before any job starts or once done is set.
    /// </summary>
    private bool working { get; set; }
    private string loadedStoryName { get; set; }

    /// <summary>
    /// Starts at 1 so no submitted job has the default ID.
    /// </summary>
    private int nextJobID = 1;
    private System.Threading.Thread loadingThread;
    private Queue<JobInfo> pendingJobs = new Queue<JobInfo>(10);

    /// <summary>
    /// IDs at or below completedJobID are finished; kept outputs wait in jobOutput.
    /// </summary>
    private int runningJobID;
    private int completedJobID;

    
    /// <summary>
    /// Set by the worker after currentJobOutput, so seeing done means the output is readable.
    /// </summary>
    private volatile bool done = false;
    private JobOutput currentJobOutput;
    private System.Threading.ManualResetEvent resetEvent;
    

    private JobInfo runningJobInfo;
    private List<JobOutput> jobOutput = new List<JobOutput>(10);

    /// <summary>
    /// Queued ones are skipped at dequeue; a running one has its output dropped on completion.
    /// </summary>
    private List<int> discardedJobs = new List<int>(10);

    private InkStoryLoader()
    {
        resetEvent = new System.Threading.ManualResetEvent(false);
        loadingThread = new System.Threading.Thread(ThreadRun);
        loadingThread.Start();
    }

    public void Initialize() 
    {
        
    }

    /// <summary>
    /// Drops queued work and results and releases a continue's save block. A running job is
    /// aborted; otherwise a TERMINATE job with ID 0 makes the worker leave its loop.
    /// </summary>
    public void Destroy()
    {
        discardedJobs.Clear();
        pendingJobs.Clear();
        jobOutput.Clear();
        if(runningJobInfo.actionType == ActionType.CONTINUE)
        {
            GameSave.RemoveBlocker(this);
        }
        if (working && !done)
        {
            //We are forceably stopping the thread. This is not ideal, but dont call destroy on the InkLoader while running jobs without good reason
            loadingThread.Abort();
        }
        else
        {
            runningJobInfo = new JobInfo(0, ActionType.TERMINATE);
            ProcessJob();
        }
        loadingThread = null;
    }

    public static readonly InkStoryLoader instance = new InkStoryLoader();

    /// <summary>
    /// When idle, records a newly finished job and keeps its output unless discarded, then starts
    /// the next job; raising completedJobID first ends the recursion with CheckJobs.
    /// </summary>
    private void CheckCompletion()
    {
        if (!working || done)
        {
            if (runningJobID > completedJobID)
            {
                completedJobID = runningJobID;
                bool foundDiscard = false;
                //Check for any discarded jobs
                for (int i = 0; i < discardedJobs.Count; i++)
                {
                    if (discardedJobs[i] == completedJobID)
                    {
                        foundDiscard = true;
                        discardedJobs.RemoveSwapAt(i);
                        break;
                    }
                }
                //No discarded job, add to our job list
                if (!foundDiscard)
                {
                    jobOutput.Add(currentJobOutput);
                }
            }
            CheckJobs();
        }
    }

    /// <summary>
    /// Stays true after the job finishes, until another starts.
    /// </summary>
    public bool IsRunningJob(JobID jobId)
    {
        return runningJobID == jobId.ID;
    }

    /// <summary>
    /// Finished jobs have their output fetched and dropped; others are listed once so their output
    /// is never stored.
    /// </summary>
    public void DiscardJob(JobID id)
    {
        //Make sure job hasnt been already completed
        if (id.ID <= completedJobID)
        {
            //Job has been completed, clear the results
            GetResults(id);
            return;
        }
        for (int i = 0; i < discardedJobs.Count; i++)
        {
            if (discardedJobs[i] == id.ID)
            {
                //Job already discarded, do nothing
                return;
            }
        }
        discardedJobs.Add(id.ID);
    }

    /// <summary>
    /// Polling this is what moves finished jobs along and starts the next one.
    /// </summary>
    public bool IsDone(JobID id)
    {
        CheckCompletion();
        return (id.ID <= completedJobID);
    }

    /// <summary>
    /// Removes the output, so repeat calls and discarded or unfinished jobs get a default output
    /// with a null story.
    /// </summary>
    public JobOutput GetResults(JobID id)
    {
        if (IsDone(id))
        {
            for (int i = 0; i < jobOutput.Count; i++)
            {
                if (jobOutput[i].JobID == id.ID)
                {
                    JobOutput returnVal = jobOutput[i];
                    jobOutput.RemoveSwapAt(i);
                    return returnVal;
                }
            }
        }
        //No job ID with that number, must be a discarded ID
        return new JobOutput();
    }

    /// <summary>
    /// Starts at once if the worker is idle.
    /// </summary>
    public JobID Load(string inkStoryJson, string storyName, string storyStateJSON = null)
    {
        int myJobId = nextJobID;
        nextJobID++;
        pendingJobs.Enqueue(new JobInfo(myJobId, ActionType.LOAD, inkStoryJson, storyName, storyStateJSON));
        CheckJobs();
        return new JobID(myJobId);
    }

    public JobID LoadStream(string storyPath, string storyName, string storyStateJSON = null)
    {
        int myJobId = nextJobID;
        nextJobID++;
        pendingJobs.Enqueue(new JobInfo(myJobId, ActionType.LOADSTREAMING, storyPath, storyName, storyStateJSON));
        CheckJobs();
        return new JobID(myJobId);
    }

    public JobID PrebuildDirectorGraph(PlayableDirector director)
    {
        int myJobId = nextJobID;
        nextJobID++;
        pendingJobs.Enqueue(new JobInfo(myJobId, ActionType.PREBUILDDIRECTOR, null, null, null, director));
        CheckJobs();
        return new JobID(myJobId);
    }

    /// <summary>
    /// Acts only when idle. An unrecorded finished job is recorded first; then a finished
    /// continue's save block is released and the queue is popped past discarded jobs, which are
    /// marked completed. If nothing runnable remains, runningJobInfo's ID equals runningJobID and
    /// no work starts.
    /// </summary>
    private void CheckJobs()
    {
        if (!working || done)
        {
            if (runningJobID > completedJobID)
            {
                CheckCompletion();
                return;
            }
            if (runningJobInfo.actionType == ActionType.CONTINUE)
            {
                GameSave.RemoveBlocker(this);
            }
            while (pendingJobs.Count > 0)
            {
                runningJobInfo = pendingJobs.Dequeue();
                bool foundDiscard = false;
                //Check for any discarded jobs
                for (int i = 0; i < discardedJobs.Count; i++)
                {
                    if (discardedJobs[i] == runningJobInfo.JobID)
                    {
                        runningJobID = runningJobInfo.JobID;
                        completedJobID = runningJobID;
                        foundDiscard = true;
                        discardedJobs.RemoveSwapAt(i);
                        break;
                    }
                }
                //No discarded job, add to our job list
                if (!foundDiscard)
                {
                    break;
                }
            }
            if (runningJobInfo.JobID > runningJobID)
            {
                ProcessJob();
            }
        }
    }

    /// <summary>
    /// Saving is blocked from start until CheckJobs sees this job finished.
    /// </summary>
    public JobID Continue(Story storyToContinue)
    {
        int myJobID = nextJobID;
        nextJobID++;
        pendingJobs.Enqueue(new JobInfo(myJobID, ActionType.CONTINUE, null, null, null, storyToContinue));
        CheckJobs();
        return new JobID(myJobID);
    }

    /// <summary>
    /// done is cleared and the job fields set before the event wakes the worker, so it never sees
    /// the previous job's state.
    /// </summary>
    private void ProcessJob()
    {
        working = true;
        done = false;
        runningJobID = runningJobInfo.JobID;
        if (runningJobInfo.actionType == ActionType.CONTINUE)
        {
            //Block saving until we have finished this job!
            GameSave.AddBlocker(this);
        }
        resetEvent.Set();
    }

    private void ThreadRun()
    {
        while(true)
        {
            // Resetting at once means each job needs its own Set.
            resetEvent.WaitOne();
            resetEvent.Reset();
            //We were signalled to do work
            try
            {
            if (runningJobInfo.actionType == ActionType.LOAD)
            {
                //Loading Job
                Story loadedStory = new Story(runningJobInfo.param0, true);
                if (!string.IsNullOrEmpty(runningJobInfo.param2))
                {
                    // Saved progress is applied to the fresh story.
                    loadedStory.state.LoadJson(runningJobInfo.param2);
                }
                currentJobOutput = new JobOutput(runningJobID, loadedStory, runningJobInfo.param1);
            }
            else if (runningJobInfo.actionType == ActionType.LOADSTREAMING)
            {
                string path = runningJobInfo.param0;
                System.IO.StreamReader reader = System.IO.File.OpenText(path);
                
                // File.OpenText decodes UTF-8, where a character takes at least one byte, so byte
                // length bounds the character count and the extra slot holds a zero: a 100-byte
                // file gets 101 slots.
                int maxLength = (int)(new System.IO.FileInfo(path).Length) + 1;
                Unity.Collections.NativeArray<ushort> nativeArr = new Unity.Collections.NativeArray<ushort>(maxLength, Unity.Collections.Allocator.Persistent, Unity.Collections.NativeArrayOptions.UninitializedMemory);
                try
                {
                    int curChar = reader.Read();
                    int nativeArrIndex = 0;
                    while (curChar != -1 && nativeArrIndex < maxLength)
                    {
                        nativeArr[nativeArrIndex] = (ushort)curChar;
                        nativeArrIndex++;
                        curChar = reader.Read();
                    }
                    // Characters remain after the buffer filled, so no story is built.
                    if(curChar != -1 && nativeArrIndex + 1 >= maxLength)
                    {
                        WriteConsole.WriteLine("File longer than buffer error");
                        currentJobOutput = new JobOutput(runningJobID, null,null);
                    }
                    else
                    {
                        // A zero follows the last character before the buffer goes to
                        // ArrayString.TrimFrom.
                        nativeArr[nativeArrIndex] = (ushort)0;
                        ArrayString arrayStr = ArrayString.TrimFrom(nativeArr, Unity.Collections.Allocator.Persistent);
                        Story loadedStory = new Story(arrayStr, true);
                        if (!string.IsNullOrEmpty(runningJobInfo.param2))
                        {
                            loadedStory.state.LoadJson(runningJobInfo.param2);
                        }
                        currentJobOutput = new JobOutput(runningJobID, loadedStory, runningJobInfo.param1);
                    }
                }
                finally
                {
                    // Runs on success and failure, after any Story has been built.
                    nativeArr.Dispose();
                    reader.Dispose();
                }
            }
            else if (runningJobInfo.actionType == ActionType.CONTINUE)
            {
                //code for continuing a story goes here
                Exception ex = null;
                try
                {
                    (runningJobInfo.otherParam as Story).Continue();
                }
                catch(Exception e)
                { //Catch and save the error to avoid abort signal killing the thread
                    ex = e;
                }
                // Only the caught exception, if any, is returned.
                currentJobOutput = new JobOutput(runningJobID, null,null,ex);
            }
            else if (runningJobInfo.actionType == ActionType.TERMINATE)
            {
                //Escape the while loop, so thread will terminate
                break;
            }
            else if (runningJobInfo.actionType == ActionType.PREBUILDDIRECTOR)
            {
                (runningJobInfo.otherParam as PlayableDirector).RebuildGraph();
                currentJobOutput = new JobOutput(runningJobID, null, null);
            }
            }
            catch (Exception e)
            {
                // Failures still yield an output keyed to the job, with the story name for load
                // jobs.
                currentJobOutput = new JobOutput(runningJobID, null, runningJobInfo.param1, e);
            }

            //Set signal after finished working
            done = true;
        }
    }
}
