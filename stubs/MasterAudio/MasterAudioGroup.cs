// Stand-in for the MasterAudio library (DarkTonic.MasterAudio): MasterAudioGroup, a sound group whose child objects hold its variations. Plain: only what src/ calls.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class MasterAudioGroup : MonoBehaviour
	{
		public enum VariationMode
		{
			Normal
		}

		public enum VariationSequence
		{
			Randomized
		}

		public enum ChainedLoopLoopMode
		{
			Endless
		}

		private readonly List<SoundGroupVariation> variations = new List<SoundGroupVariation>();
		private bool registered;

		private void Awake()
		{
			Register();
		}

		private void OnDestroy()
		{
			if (registered)
			{
				MasterAudio.UnregisterGroup(this);
			}
		}

		private void Register()
		{
			if (registered)
			{
				return;
			}
			registered = true;
			MasterAudio.RegisterGroup(this);
			variations.AddRange(GetComponentsInChildren<SoundGroupVariation>());
		}

		/// <summary>
		/// The variation of that name when one is given, else the first one not playing, else the first one;
		/// a variation that the group lacks is made as a child object.
		/// </summary>
		internal SoundGroupVariation PickVariation(string variationName)
		{
			Register();
			if (variationName == "") variationName = null; // as MasterAudio: an empty name (Unity serializes strings as "") names no variation
			variations.RemoveAll(v => v == null);
			SoundGroupVariation pick = null;
			for (int i = 0; i < variations.Count && pick == null; i++)
			{
				if (variationName != null ? variations[i].name == variationName : !variations[i].IsPlaying)
				{
					pick = variations[i];
				}
			}
			if (pick == null && variationName == null && variations.Count > 0)
			{
				pick = variations[0];
			}
			if (pick == null)
			{
				GameObject go = new GameObject(variationName ?? name);
				go.transform.SetParent(transform, false);
				go.AddComponent<AudioSource>();
				pick = go.AddComponent<SoundGroupVariation>();
				variations.Add(pick);
			}
			pick.SetParentGroup(this);
			return pick;
		}

		/// <summary>Stops every variation of the group, or those that play for the given transform.</summary>
		internal void StopAll(Transform source)
		{
			for (int i = 0; i < variations.Count; i++)
			{
				SoundGroupVariation v = variations[i];
				if (v != null && (source == null || v.Source == source))
				{
					v.Stop();
				}
			}
		}
	}
}
