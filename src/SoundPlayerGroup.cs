/*
 * Calls Play on each SoundPlayer in the array, in array order, either from code or from the
 * inspector context menu.
 */
using UnityEngine;

public class SoundPlayerGroup : MonoBehaviour
{
    public SoundPlayer[] soundPlayers;

    [ContextMenu("Play")]
    public void Play()
    {
        foreach (var item in soundPlayers)
        {
            item.Play();
        }
    }
}
