/*
 * Caches the terrain's alphamap textures on Awake; each Update reads the 1x1 alphamap block at
 * (5,5) and pixel (5,5) of every cached texture.
 */
using UnityEngine;

public class TestTerrainDataStuff : MonoBehaviour
{
	[SerializeField]
	protected TerrainData terrain;

	protected Texture2D[] textures;

	protected void Awake()
	{
		textures = terrain.alphamapTextures;
	}

	protected void Update()
	{
		float[,,] alphamaps = terrain.GetAlphamaps(5, 5, 1, 1);
		for (int i = 0; i < textures.Length; i++)
		{
			Color pixel = textures[i].GetPixel(5, 5);
		}
	}
}
