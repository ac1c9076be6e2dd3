/*
 * Holds a list of buff definitions per category and folds them into a modified stat value. Buffs
 * are added either permanently or with a timer that removes them later. Calculate applies every
 * buff in a category to a base value, with all multipliers applied before all additions. After
 * deserialization the dictionary is rebuilt with one empty list per category when its count
 * differs from the category count.
 */
using System.Collections.Generic;
using ExtensionMethods;
using UnityEngine;

public class Buffable : MonoBehaviour, ISerializationCallbackReceiver
{
	/// <summary>
	/// Keys are BuffCategory values cast to int.
	/// </summary>
	protected Dictionary<int, List<BuffDefinition>> buffs = new Dictionary<int, List<BuffDefinition>>();

    void ISerializationCallbackReceiver.OnBeforeSerialize()
    {
    }

    void ISerializationCallbackReceiver.OnAfterDeserialize()
    {
        if(buffs.Count != (int)BuffDefinition.BuffCategory.MAX)
        {
            buffs.Clear();
            for(var cat = BuffDefinition.BuffCategory.SPEED; cat < BuffDefinition.BuffCategory.MAX; cat++)
            {
                buffs.Add((int)cat, new List<BuffDefinition>(9));
            }
        }

        List<BuffDefinition> list;
        buffs.TryGetValue((int)BuffDefinition.BuffCategory.SPEED, out list);
        buffs.ListAdd((int)BuffDefinition.BuffCategory.SPEED, new BuffDefinition(BuffDefinition.BuffType.ADD, 0f));
        buffs.ListRemoveKeep((int)BuffDefinition.BuffCategory.SPEED, new BuffDefinition(BuffDefinition.BuffType.ADD, 0f));
    }

    public void AddBuff(BuffDefinition.BuffCategory category, BuffDefinition definition)
    {
        buffs.ListAdd((int)category, definition);
    }

    public void AddTimedBuff(BuffDefinition.BuffCategory category, BuffDefinition definition, float time)
    {
        AddBuff(category, definition);

        // Zero, negative or infinite durations leave the buff in place with no timer.
        if (time <= 0 || float.IsInfinity(time))
            return;

        // The callback tests bb with Unity's overloaded bool check, so a timer that fires after
        // this component is destroyed does nothing.
        var bb = this;
        TimerManager.AddTimer(time, delegate { if (bb) bb.RemoveTimedBuff(category, definition); }, null);
    }

    public void RemoveBuff(BuffDefinition.BuffCategory category, BuffDefinition definition)
    {
        buffs.ListRemoveKeep((int)category, definition);
    }

    public void RemoveTimedBuff(BuffDefinition.BuffCategory category, BuffDefinition definition)
    {
        buffs.ListRemoveKeep((int)category, definition);
    }

    public void RemoveAllBuffs()
    {
        buffs.Clear();
    }

    /// <summary>
    /// Only this category's list is cleared; other categories keep their buffs.
    /// </summary>
    public void RemoveAllBuffs(BuffDefinition.BuffCategory category)
    {
        buffs.ListClear((int)category);
    }

    /// <summary>
    /// Returns the live list, so a caller that modifies it changes the stored buffs; null when the
    /// category has no entry, such as right after RemoveAllBuffs().
    /// </summary>
    public List<BuffDefinition> GetBuffs(BuffDefinition.BuffCategory category)
    {
        List<BuffDefinition> list;
        if (buffs.TryGetValue((int)category, out list))
            return list;

        return null;
    }

    /// <summary>
    /// Additions and multipliers are summed and multiplied separately, so order does not matter:
    /// base 10 with ADD 2 and MULTIPLY 1.5 gives 10 * 1.5 + 2 = 17. An empty list gives base * 1 +
    /// 0, and a missing category returns the base unchanged.
    /// </summary>
    public float Calculate(float baseValue, BuffDefinition.BuffCategory category)
    {
        List<BuffDefinition> list;
        if (buffs.TryGetValue((int)category, out list))
        {
            var countAdd = 0f;
            var countMultiply = 1f;

            for (int i = 0; i < list.Count; i++)
            {
                switch (list[i].type)
                {
                    case BuffDefinition.BuffType.ADD:
                        countAdd += list[i].amount;
                        break;
                    case BuffDefinition.BuffType.MULTIPLY:
                        countMultiply *= list[i].amount;
                        break;
                }
            }

            return baseValue * countMultiply + countAdd;
        }
        else
            return baseValue;
    }
}
