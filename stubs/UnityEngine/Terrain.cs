// Stand-in for the Unity engine (UnityEngine): Terrain, TerrainData, WindZone. Plain: no terrain drawing; TerrainData keeps its size and splat (alphamap) weights, and gives the weights back as arrays and as RGBA control textures (4 layers a texture). Only what src/ calls.
namespace UnityEngine
{
	public class Terrain : Behaviour
	{
		public TerrainData terrainData { get; set; }
	}

	public class TerrainData : Object
	{
		int _alphamapResolution = 512;
		int _layers;
		float[,,] _alphamaps;
		Texture2D[] _textures;

		/// <summary>World size of the terrain (x width, y height, z length).</summary>
		public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);

		public int alphamapWidth => _alphamapResolution;
		public int alphamapHeight => _alphamapResolution;

		/// <summary>Weights [y, x, layer] of the block at x, y of the given width and height.</summary>
		public float[,,] GetAlphamaps(int x, int y, int width, int height)
		{
			if (x < 0 || y < 0 || width < 0 || height < 0 || x + width > _alphamapResolution || y + height > _alphamapResolution)
				throw new System.ArgumentException("TerrainData.GetAlphamaps: block outside the alphamap");
			var r = new float[height, width, _layers];
			if (_alphamaps == null) return r;
			for (int j = 0; j < height; j++)
				for (int i = 0; i < width; i++)
					for (int l = 0; l < _layers; l++)
						r[j, i, l] = _alphamaps[y + j, x + i, l];
			return r;
		}

		/// <summary>The control textures: texture k holds layers 4k..4k+3 in r, g, b, a at the splat map's x, y.</summary>
		public Texture2D[] alphamapTextures
		{
			get
			{
				if (_textures != null) return _textures;
				int count = (_layers + 3) / 4, res = _alphamapResolution;
				_textures = new Texture2D[count];
				for (int k = 0; k < count; k++)
				{
					var pixels = new Color[res * res];
					for (int y = 0; y < res; y++)
						for (int x = 0; x < res; x++)
						{
							float Get(int l) => l < _layers ? _alphamaps[y, x, l] : 0f;
							pixels[y * res + x] = new Color(Get(4 * k), Get(4 * k + 1), Get(4 * k + 2), Get(4 * k + 3));
						}
					var tex = new Texture2D(res, res, TextureFormat.RGBA32, false, true) { name = "alphamap" + k };
					tex.SetPixels(pixels);
					_textures[k] = tex;
				}
				return _textures;
			}
		}
	}

	public class WindZone : Component { }
}
