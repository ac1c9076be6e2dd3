// Stand-in for the TextMeshPro library (TMPro): TMP_SpriteAsset and TMP_Sprite, the sprites that text can show inline. Plain: only what src/ calls.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
	public class TMP_SpriteAsset : ScriptableObject
	{
		public List<TMP_Sprite> spriteInfoList = new List<TMP_Sprite>();
	}

	public class TMP_Sprite
	{
		public Sprite sprite;
	}
}
