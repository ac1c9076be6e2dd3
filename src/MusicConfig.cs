/*
 * Asset holding the intro, main, outro and action playlist names; FormerlySerializedAs keeps data
 * saved under combatPlaylist.
 */
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "MusicConfig")]
public class MusicConfig : ScriptableObject
{
    public string introPlaylist;
    public string mainPlaylist;
    public string outtroPlaylist;

    [FormerlySerializedAs("combatPlaylist")]
    public string actionPlaylist;
    
}
