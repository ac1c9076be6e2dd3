/*
 * Switches a fixed set of terrains between layers: this object's own layer marks a terrain as
 * ground, the first terrain's saved layer hides it, and Default holds all of them for the first
 * few updates. ActivateTerrain, DeactivateTerrain and DeactivateAllExcept find terrains by
 * TerrainData reference. FindTerrainForPoint searches only ground-layer terrains and maps a world
 * point into splat-map coordinates.
 */
using UnityEngine;

public class AlwaysOnTerrain : MonoBehaviour
{
	[SerializeField]
	protected Terrain[] terrains;

	private TerrainLoadTracker[] loadTrackers;

	public static AlwaysOnTerrain instance { get; private set; }

	int groundLayer;
	int invisibleLayer;
	int defaultLayer;

	protected void Awake()
	{
		instance = this;

		groundLayer = gameObject.layer;
		// Read before the loop below overwrites it, so terrains needs at least one entry.
		invisibleLayer = terrains[0].gameObject.layer;
		defaultLayer = LayerMask.NameToLayer("Default");
		loadTrackers = new TerrainLoadTracker[terrains.Length];

		for(int i = 0; i < terrains.Length; i++) {
			terrains[i].gameObject.layer = defaultLayer;
			loadTrackers[i] = terrains[i].GetComponent<TerrainLoadTracker>();
		}

		// Counted down on each OnUpdate call, so the third call (3, 2, 1, 0) runs the hiding pass.
		updateCount = 3;
		Updater.instance.AddUpdate(OnUpdate);
	}

	int updateCount;
	void OnUpdate()
	{
		--updateCount;

		if(updateCount <= 0) {
			//Once all the terrains are loaded, toggle them all off
			for(int i = 0; i < terrains.Length; i++) {
				// Terrains that ActivateTerrain has already moved to the ground layer stay there.
				if(terrains[i].gameObject.layer == defaultLayer) {
					terrains[i].gameObject.layer = invisibleLayer;
				}
			}
			Updater.instance.RemoveCurrentUpdate();
		}
	}

	public void ActivateTerrain(TerrainData terrainData)
	{
		for(int i = 0; i < terrains.Length; i++) {
			if(terrains[i].terrainData == terrainData) {
				if(terrains[i].gameObject.layer != groundLayer) {
					terrains[i].gameObject.layer = groundLayer;
				}
				return;
			}
		}
	}

	public void DeactivateTerrain(TerrainData terrainData)
	{
		for(int i = 0; i < terrains.Length; i++) {
			if(terrains[i].terrainData == terrainData) {
				terrains[i].gameObject.layer = invisibleLayer;
				return;
			}
		}
	}

	public void DeactivateAllExcept(TerrainData terrainData)
	{
		for(int i = 0; i < terrains.Length; i++) {
			if(terrains[i].terrainData != terrainData) {
				terrains[i].gameObject.layer = invisibleLayer;
			}
		}
	}

	public Vector2 FindTerrainForPoint(out TerrainLoadTracker terrain, Vector3 pos)
	{
		terrain = null;

		for(int i = 0; i < loadTrackers.Length; i++) {
			if(loadTrackers[i] == null || loadTrackers[i].gameObject.layer != groundLayer) { continue; }

			Vector3 size = terrains[i].terrainData.size;
			Vector3 tPos = terrains[i].transform.position;

			//Check if the point is inside the terrain bounds
			if(pos.x >= tPos.x && pos.z >= tPos.z &&
				pos.x <= tPos.x + size.x && pos.z <= tPos.z + size.z) {

				//Adjust the point relative to the terrain
				Vector3 rel = pos - tPos;
				//Figure out the ratio, basing it on your alphamap
				int alphaW = terrains[i].terrainData.alphamapWidth;
				// Example: a terrain at x 100 with width 200 and alphamap width 512 maps a point
				// at x 150 to 50 * 512 / 200 = 128.
				int alphaH = terrains[i].terrainData.alphamapHeight;
				//Calculate the position in the splatmap
				Vector2 splatPosition = new Vector2((rel.x * alphaW) / size.x, (rel.z * alphaH) / size.z);

				terrain = loadTrackers[i];

				//Return value in terrain splat map
				return splatPosition;
			}
		}

		// With no match terrain stays null, and callers must check it because (0,0) is also a
		// valid corner result.
		return Vector2.zero;
	}
}
