/*
 * Stores a TerrainSoundType chosen in the inspector for this object and exposes it read-only as
 * SoundTypeOverride.
 */
using UnityEngine;

public class WalkableObject : MonoBehaviour 
{
  public TerrainLoadTracker.TerrainSoundType SoundTypeOverride
  {
    get
    {
      return soundTypeOverride;
    }
  }

  [SerializeField]
  protected TerrainLoadTracker.TerrainSoundType soundTypeOverride;
}
