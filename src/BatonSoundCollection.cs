/*
 * Plays a sound through the animation audio component, taking the name from the hammer array once
 * the hammer is unlocked and from the baton array otherwise.
 */
using UnityEngine;

public class BatonSoundCollection : MonoBehaviour
{
    [SerializeField]
    protected AnimEventAudio animAudio;
    [SerializeField]
    [MasterAudioProperty]
    protected string[] BatonArray;

    [SerializeField]
    [MasterAudioProperty]
    protected string[] HammerArray;

    /// <summary>
    /// The same index is used for whichever array applies, so both arrays need an entry at each
    /// index callers pass.
    /// </summary>
    public void PlayBatonCollectionSound(int index)
    {
        if (PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.HAMMER))
        {
            animAudio.PlaySound(this.HammerArray[index]);
        }
        else
        {
            animAudio.PlaySound(this.BatonArray[index]);
        }
    }
}
