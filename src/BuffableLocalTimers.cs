/*
 * Tracks buffs per category with their own start and end times, in seconds since level load, and
 * expires timed ones from Update instead of with external timers. A per-category earliest end time
 * and a global minimum of those let Update skip all work until something is due. AddTimedBuff only
 * lowers these caches, while Update recomputes them for due categories. Every change sets UIDirty,
 * and expiries also refresh the pet's bird buffs. Calculate combines a category's buffs the same
 * way Buffable does.
 */
using System.Collections.Generic;
using ExtensionMethods;
using UnityEngine;

public class BuffableLocalTimers : MonoBehaviour, ISerializationCallbackReceiver
{
    [System.Serializable]
    public struct BuffDefinitionWithTiming
    {
        public BuffDefinition buffDefinition;
        public BuffDefinition.BuffCategory category;
        public float startTime;
        public float endTime;

        public BuffDefinitionWithTiming(BuffDefinition bd, BuffDefinition.BuffCategory category, float startTime, float endTime)
        {
            this.buffDefinition = bd;
            this.category = category;
            this.startTime = startTime;
            this.endTime = endTime;
        }
    }

    private Dictionary<int, List<BuffDefinitionWithTiming>> buffs = new Dictionary<int, List<BuffDefinitionWithTiming>>();
    /// <summary>
    /// Earliest end time per category, indexed by category as int, and infinity when nothing in
    /// that category is scheduled.
    /// </summary>
    private float[] nextBuffExpireTimes = new float[(int)BuffDefinition.BuffCategory.MAX];
    /// <summary>
    /// Update returns early until the current time reaches this value; it can sit below every
    /// category cache after a single category is cleared, and Update then rebuilds it.
    /// </summary>
    private float nextBuffExpireTime = float.PositiveInfinity;
    /// <summary>
    /// Set on every change to the buffs and in OnEnable; nothing in this class clears it.
    /// </summary>
    public bool UIDirty
    {
        get;
        set;
    }

    void ISerializationCallbackReceiver.OnBeforeSerialize()
    {
    }

    void ISerializationCallbackReceiver.OnAfterDeserialize()
    {
        // AddTimedBuff only ever lowers these caches, so they start at infinity.
        for (int i = 0; i < nextBuffExpireTimes.Length; i++)
            nextBuffExpireTimes[i] = float.PositiveInfinity;

        if (buffs.Count != (int)BuffDefinition.BuffCategory.MAX)
        {
            buffs.Clear();
            for (var cat = BuffDefinition.BuffCategory.SPEED; cat < BuffDefinition.BuffCategory.MAX; cat++)
            {
                buffs.Add((int)cat, new List<BuffDefinitionWithTiming>(9));
            }
        }

        List<BuffDefinitionWithTiming> list;
        buffs.TryGetValue((int)BuffDefinition.BuffCategory.SPEED, out list);
        buffs.ListAdd((int)BuffDefinition.BuffCategory.SPEED,
            new BuffDefinitionWithTiming(new BuffDefinition(BuffDefinition.BuffType.ADD, 0.0f), BuffDefinition.BuffCategory.SPEED, 0, 0));
        buffs.ListRemoveKeep((int)BuffDefinition.BuffCategory.SPEED,
            new BuffDefinitionWithTiming(new BuffDefinition(BuffDefinition.BuffType.ADD, 0.0f), BuffDefinition.BuffCategory.SPEED, 0, 0));
        UIDirty = true;
    }

    protected void OnEnable()
    {
        UIDirty = true;
    }

    public void AddBuff(BuffDefinition.BuffCategory category, BuffDefinition definition)
    {
        AddTimedBuff(category, definition, -1f);
    }

    public void AddTimedBuff(BuffDefinition.BuffCategory category, BuffDefinition definition, float time)
    {
        // time elapsed since the level was loaded in seconds
        var newDefinition = new BuffDefinitionWithTiming(definition, category, Time.timeSinceLevelLoad, Time.timeSinceLevelLoad + time);
        // Non-positive or infinite durations make the buff permanent, marked by start and end -1,
        // and AddBuff relies on this by passing -1. A 5 second buff added at level time 20 gets
        // start 20 and end 25.
        if (time <= 0 || float.IsInfinity(time))
        {
            newDefinition.startTime = -1f;
            newDefinition.endTime = -1f;
        }
        List<BuffDefinitionWithTiming> list;
        if (buffs.TryGetValue((int)category, out list))
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].endTime >= 0f) // timed buff, remove timed buff of same category automatically when a new buff is added
                    list.RemoveSwapAt(i);
            }
        }
        else
        {
            // A category missing from the dictionary, as after RemoveAllBuffs(), gets a fresh list
            // here.
            list = new List<BuffDefinitionWithTiming>(4);
            buffs.Add((int)category, list);
        }
        // Permanent buffs fail the first test. A timed buff lowers the caches only when it ends
        // earlier: an end of 25 against a cached 30 sets the category to 25, and sets the global
        // minimum to 25 if that was later.
        if (newDefinition.endTime >= 0f && newDefinition.endTime < nextBuffExpireTimes[(int)category])
        {
            if (newDefinition.endTime < nextBuffExpireTime)
                nextBuffExpireTime = newDefinition.endTime;
            nextBuffExpireTimes[(int)category] = newDefinition.endTime;
        }

        list.Add(newDefinition);
        UIDirty = true;
    }

    public void RemoveBuff(BuffDefinition.BuffCategory category, BuffDefinition definition)
    {
        // The lookup entry carries start and end -1, the values AddTimedBuff stores for permanent
        // buffs.
        var newDefinition = new BuffDefinitionWithTiming(definition, category, -1f, -1f);
        buffs.ListRemoveKeep((int)category, newDefinition);
        UIDirty = true;
    }

    public void RemoveAllBuffs()
    {
        buffs.Clear();
        nextBuffExpireTime = float.PositiveInfinity;
        for(int i = 0, iMax = nextBuffExpireTimes.Length; i < iMax; i++ )
            nextBuffExpireTimes[i] = float.PositiveInfinity;
        UIDirty = true;
    }

    public void RemoveAllBuffs(BuffDefinition.BuffCategory category)
    {
        buffs.ListClear((int)category);
        // The global minimum is left as it is; if it pointed at this category, Update rebuilds it
        // when that time is reached.
        nextBuffExpireTimes[(int)category] = float.PositiveInfinity;
        UIDirty = true;
    }

    public List<BuffDefinitionWithTiming> GetBuffs(BuffDefinition.BuffCategory category)
    {
        List<BuffDefinitionWithTiming> list;
        if (buffs.TryGetValue((int)category, out list))
            return list;

        return null;
    }

    protected void Update()
    {
        // time elapsed since the level was loaded in seconds
        float realTime = Time.timeSinceLevelLoad;
        // Nothing can expire before the earliest cached end time, so most frames stop here.
        if (realTime < nextBuffExpireTime)
            return;

        bool refreshPlayerStats = false;
        // The global minimum is rebuilt below from the untouched categories and from the
        // recomputed due ones.
        nextBuffExpireTime = float.PositiveInfinity;
        for (int l = 0; l < (int)BuffDefinition.BuffCategory.MAX; l++)
        {
            // Categories that are not yet due keep their cache and only contribute it to the new
            // minimum.
            if (realTime < nextBuffExpireTimes[l])
            {
                if (nextBuffExpireTimes[l] < nextBuffExpireTime)
                    nextBuffExpireTime = nextBuffExpireTimes[l];
                continue;
            }
            // A due category's cache is recomputed from the end times of the buffs that survive.
            nextBuffExpireTimes[l] = float.PositiveInfinity;
            List<BuffDefinitionWithTiming> list;
            if (buffs.TryGetValue(l, out list))
            {
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    if (list[i].endTime >= 0f) // timed buff
                    {
                        // The strict comparison keeps a buff whose end equals the current time,
                        // and that end becomes the category's cached time. With end 25 and
                        // realTime 25, the buff is kept and the cache is 25; the next frame, at
                        // 25.02, is due again and removes it.
                        if (list[i].endTime < realTime)
                        {
                            list.RemoveSwapAt(i);
                            UIDirty = true;
                            refreshPlayerStats = true;
                        }
                        else if (list[i].endTime < nextBuffExpireTimes[l])
                        {
                            nextBuffExpireTimes[l] = list[i].endTime;
                            if (nextBuffExpireTimes[l] < nextBuffExpireTime)
                                nextBuffExpireTime = nextBuffExpireTimes[l];
                        }
                    }
                }
            }
        }

        // Runs at most once per frame, after all categories are processed, and only when something
        // expired; FlyingPetBrain.pet must be set at that point.
        if (refreshPlayerStats)
            FlyingPetBrain.pet.UpdateBirdBuffs();
    }

    /// <summary>
    /// Same rule as Buffable.Calculate, with permanent and timed buffs counted alike: base 10 with
    /// ADD 2 and MULTIPLY 1.5 returns 17.
    /// </summary>
    public float Calculate(float baseValue, BuffDefinition.BuffCategory category)
    {
        List<BuffDefinitionWithTiming> list;
        if (buffs.TryGetValue((int)category, out list))
        {
            var countAdd = 0f;
            var countMultiply = 1f;

            for (int i = 0; i < list.Count; i++)
            {
                switch (list[i].buffDefinition.type)
                {
                    case BuffDefinition.BuffType.ADD:
                        countAdd += list[i].buffDefinition.amount;
                        break;
                    case BuffDefinition.BuffType.MULTIPLY:
                        countMultiply *= list[i].buffDefinition.amount;
                        break;
                }
            }
            return (baseValue * countMultiply) + countAdd;
        }
        else
            return baseValue;
    }
}
