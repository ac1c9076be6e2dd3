/*
 * At Awake, logs the size of each assigned terrain data asset to the console.
 */
using UnityEngine;

public class TerrainLoader : MonoBehaviour
{
	[SerializeField]
	protected TerrainData[] terrains;

	protected void Awake()
	{
		for (int i = 0; i < terrains.Length; i++)
		{
			WriteConsole.Write("Initializing Terrain ");
			WriteConsole.WriteLine(terrains[i].size.ToString());
		}
	}
}
