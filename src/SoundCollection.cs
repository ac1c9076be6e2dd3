/*
 * A ScriptableObject asset that holds a list of MasterAudio sound names and returns one by index.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SoundCollection")]
public class SoundCollection : ScriptableObject
{
    [SerializeField]
    protected string[] masterAudioSounds;

    public string GetString(int index)
    {
        return masterAudioSounds[index];
    }
}
