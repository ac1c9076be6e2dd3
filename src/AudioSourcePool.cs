/*
 * Pre-builds numSources copies of the prefab under this object in Awake and disables their
 * SoundGroupVariation and its updater. Free sources are handed out from the end of a free list,
 * and GetAudioSource returns null once none are left. Sources come back through
 * PooledAudioSource.ReturnToPool, which adds them to the free list.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioSourcePool : MonoBehaviour
{
    [SerializeField]
    protected int numSources;
    [SerializeField]
    protected PooledAudioSource sourcePrefab;

    PooledAudioSource[] pool;
    List<PooledAudioSource> freeList;

    public static AudioSourcePool instance
    {
        get;
        private set;
    }

    private void Awake()
    {
        // Set in every Awake, so with more than one pool, instance is the one that woke last.
        instance = this;

        pool = new PooledAudioSource[numSources];
        freeList = new List<PooledAudioSource>(numSources);

        for (int i=0;i<numSources;i++)
        {
            pool[i] = Instantiate(sourcePrefab.gameObject, transform).GetComponent<PooledAudioSource>();
            freeList.Add(pool[i]);
            pool[i].Variation.enabled = false;
            pool[i].Variation.VariationUpdater.enabled = false;
        }            
    }

    public PooledAudioSource GetAudioSource()
    {
        if (freeList.Count == 0)
        {
            return null;
        }
        else
        {
            // Taking from the end means RemoveAt shifts no elements.
            PooledAudioSource source = freeList[freeList.Count - 1];
            freeList.RemoveAt(freeList.Count - 1);

            source.OnTakeFromPool();
            return source;
        }
    }

    public void ReturnToPool(PooledAudioSource pas)
    {
        // There is no duplicate check here; PooledAudioSource's inPool flag keeps a source from
        // being added twice.
        freeList.Add(pas);
    }

}
