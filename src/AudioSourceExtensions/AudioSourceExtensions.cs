/*
 * Adds an extension method that sets an AudioSource's volume to the given value.
 */
using UnityEngine;


namespace AudioSourceExtensions
{
	public static class AudioSourceExtensions
	{
		private static bool suppressPrefabWarning = false;

		public static void SetVolume(this AudioSource source, float vol)
        {
			source.volume = vol;
		}
	}
}
