// Stand-in for the Vegetation Studio library (AwesomeTechnologies.VegetationStudio): VegetationStudioManager. Plain: keeps the camera and distance set on it. Only what src/ calls.
using UnityEngine;

namespace AwesomeTechnologies.VegetationStudio
{
	public class VegetationStudioManager : MonoBehaviour
	{
		public delegate void AddVegetationSystemDelegate(VegetationSystem vegetationSystem);

		/// <summary>Called when a vegetation system is added (never, in the stand-in).</summary>
		public AddVegetationSystemDelegate OnAddVegetationSystemDelegate;

		private static VegetationStudioManager _instance;
		private static Camera selectedCamera;
		private static int vegetationDistance;

		/// <summary>The manager of the loaded scenes, or null when there is none.</summary>
		public static VegetationStudioManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = FindObjectOfType<VegetationStudioManager>();
				}
				return _instance;
			}
		}

		public static void SetCamera(Camera camera)
		{
			selectedCamera = camera;
		}

		public static void SetVegetationDistance(int distance)
		{
			vegetationDistance = distance;
		}
	}
}
