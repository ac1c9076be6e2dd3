// Stand-in for the Unity engine (UnityEngine): Animator, Animation and kin. Plain: only what src/ calls; parameters and the requested state are kept, nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
	// Legacy animation component.
	public class Animation : Behaviour
	{
	}

	public class Animator : Behaviour
	{
		private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
		private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();

		public float speed { get; set; } = 1f;
		public bool fireEvents { get; set; } = true;
		public bool isInitialized { get { return gameObject != null && gameObject.activeInHierarchy; } }

		// The state last asked for with Play or CrossFade (its name hash) and the layer it was asked on.
		private int requestedStateHash;
		private int requestedLayer;

		// Unity hashes names with CRC-32; parameters set by name or by hash meet in one table.
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (char ch in name ?? string.Empty)
			{
				crc ^= (byte)ch;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
			}
			return (int)~crc;
		}

		public void SetFloat(string name, float value) { floats[StringToHash(name)] = value; }
		public void SetFloat(int id, float value) { floats[id] = value; }
		// No animation graph runs, so the damped value is taken at once.
		public void SetFloat(string name, float value, float dampTime, float deltaTime) { floats[StringToHash(name)] = value; }

		public void SetBool(string name, bool value) { bools[StringToHash(name)] = value; }
		public void SetBool(int id, bool value) { bools[id] = value; }
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public bool GetBool(int id) { bool v; return bools.TryGetValue(id, out v) && v; }

		// A trigger is a bool that the state machine would consume; with none running it stays set until reset.
		public void SetTrigger(string name) { bools[StringToHash(name)] = true; }
		public void SetTrigger(int id) { bools[id] = true; }
		public void ResetTrigger(string name) { bools[StringToHash(name)] = false; }
		public void ResetTrigger(int id) { bools[id] = false; }

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			requestedStateHash = stateNameHash;
			requestedLayer = layer;
		}

		public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
		{
			Play(StringToHash(stateName), layer);
		}
	}
}
