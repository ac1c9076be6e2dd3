// Stand-in for the Vegetation Studio library (AwesomeTechnologies): VegetationSystem, VegetationPackage, UnityTerrainData, VegetationCell. Plain: nothing is drawn; settings keep the values set on them and the set-up stages advance as the callers drive them. Only what src/ calls.
using System.Collections.Generic;
using UnityEngine;

namespace AwesomeTechnologies
{
	public class VegetationSystem : MonoBehaviour
	{
		public enum SetupStageType
		{
			NONE,
			HOTSWAPTERRAIN,
			INITPACKAGE,
			SETSTORAGE0,
			SETSTORAGE1,
			REFRESHED,
			ABORT
		}

		/// <summary>Set by the game when the frame rate drops too low.</summary>
		public static bool PerfPanic;

		public SetupStageType setupStage;
		public bool pooled;
		public Terrain currentTerrain;
		public UnityTerrainData UnityTerrainData;
		public WindZone SelectedWindZone;
		public List<VegetationPackage> VegetationPackageList = new List<VegetationPackage>();
		public int VegetationPackageIndex;

		private int vegetationDistance;
		private Camera selectedCamera;

		public bool InitDone { get; private set; }

		public void SetupVegetationSystem()
		{
			InitDone = true;
		}

		public int GetVegetationDistance()
		{
			return vegetationDistance;
		}

		public void SetVegetationDistance(int distance)
		{
			vegetationDistance = distance;
		}

		public void SetCamera(Camera camera)
		{
			selectedCamera = camera;
		}

		/// <summary>Moves the system onto another terrain, with the terrain data given.</summary>
		public void HotswapTerrain(Terrain terrain, UnityTerrainData terrainData, bool keepPackage)
		{
			currentTerrain = terrain;
			UnityTerrainData = terrainData;
		}

		/// <summary>One step of refreshing the package: SETSTORAGE0 goes to SETSTORAGE1, SETSTORAGE1 to REFRESHED.</summary>
		public void RefreshVegetationPackageStep()
		{
			if (setupStage == SetupStageType.SETSTORAGE0)
			{
				setupStage = SetupStageType.SETSTORAGE1;
			}
			else if (setupStage == SetupStageType.SETSTORAGE1)
			{
				setupStage = SetupStageType.REFRESHED;
			}
		}
	}

	public class VegetationPackage : ScriptableObject
	{
		public void InitPackage()
		{
		}
	}

	/// <summary>The library's wrapper of a terrain's data.</summary>
	public class UnityTerrainData
	{
	}

	/// <summary>A cell of the vegetation grid, kept in a quad tree.</summary>
	public class VegetationCell
	{
	}
}

namespace AwesomeTechnologies.Billboards
{
	/// <summary>A cell of the billboard grid, kept in a quad tree.</summary>
	public class BillboardCell
	{
	}
}
