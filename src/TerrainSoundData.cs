/*
 * An asset type that links a TerrainData to a table of Sounds values indexed by map index, plus a
 * hidden soundData array; it holds fields only.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "TerrainSoundData", menuName = "TerrainSoundData")]
public class TerrainSoundData : ScriptableObject
{
  [SerializeField]
  protected TerrainData terrain;

  [Serializable]
  public struct MapIndexToSound
  {
    [SerializeField]
    public int mapIndex;

    [SerializeField]
    public Sounds sound;
  }

  [SerializeField]
  protected Sounds[] mapIndexToSound;

  public enum Sounds : byte
  {
    DEFAULT = 0,
    SAND,
    STONE,
    METAL,
    MOSS,
  }

  [SerializeField][HideInInspector]
  protected Sounds[] soundData;
}
