/*
 * Registers its serialized options asset as CustomBuildOptions.instance on Awake, where only the
 * first non-null asset is kept.
 */
using UnityEngine;

public class CustomBuildOptionsRef : MonoBehaviour
{
	[SerializeField]
	public CustomBuildOptions customBuildOptions;

	private void Awake()
	{
		CustomBuildOptions.instance = customBuildOptions;
	}
}
