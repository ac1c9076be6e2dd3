/*
 * Keeps a static list of enabled terrains. Each terrain caches its alphamap textures on first
 * enable and carries a sound type array for those textures. TerrainSoundType lists surface kinds,
 * with NONE at -1 and MAX after the last kind.
 */
using System.Collections.Generic;
using ExtensionMethods;
using UnityEngine;

public class TerrainLoadTracker : MonoBehaviour
{
  public Terrain MyTerrain
  {
    get
    {
      return terrain;
    }
  }
  public Texture2D[] textures { get; private set; }

  /// <summary>
  /// Starts with room for 32 entries.
  /// </summary>
  public static List<TerrainLoadTracker> terrains = new List<TerrainLoadTracker>(32);

  public TerrainSoundType[] soundTypesForTextures;

  [SerializeField]
  protected Terrain terrain;

  protected void OnEnable()
  {
    terrains.Add(this);
    // Textures are read only once; later enables reuse the cached array.
    if(textures == null)
    {
      textures = terrain.terrainData.alphamapTextures;
    }
  }

  protected void OnDisable()
  {
    terrains.RemoveSwap(this);

  }

  public enum TerrainSoundType
  {
    NONE = -1,
    DEFAULT,
    DIRT,
    METAL,
    ROCK,
    WOOD,
    WATER,
    GRASS,
    SAND,
    MAX,
  }
}
