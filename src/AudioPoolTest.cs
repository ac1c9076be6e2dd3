/*
 * Exercises AudioSourcePool each frame. It returns sources that have stopped playing, then takes
 * one more source, applies configs[index] and plays the clip. While sources are still playing, the
 * pool drains until GetAudioSource returns null.
 */
using UnityEngine;
using System.Collections.Generic;
using ExtensionMethods;

public class AudioPoolTest : MonoBehaviour {
    [SerializeField]
    protected AudioSourceConfig[] configs;
    [SerializeField]
    protected AudioClip clip;

    int index = 0;

    List<PooledAudioSource> sources = new List<PooledAudioSource>();

    private void Update() {
        if (AudioSourcePool.instance != null) {
            if (index >= configs.Length) {
                index = 0;
            }

            // Walks backward, so removing entry i does not skip entries not yet visited.
            for (int i = sources.Count - 1; i >= 0; i--) {
                if (!sources[i].Source.isPlaying) {
                    sources[i].ReturnToPool();
                    sources.RemoveSwapAt(i);
                }
            }

            PooledAudioSource src = AudioSourcePool.instance.GetAudioSource();

            // Null means the pool is empty, and nothing new plays this frame.
            if (src != null) {                
                src.ApplyConfig(configs[index]);
                src.Source.clip = clip;
                src.Source.Play();

                sources.Add(src);
            }
        }
    }
}
