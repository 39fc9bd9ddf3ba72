// Stand-in for Unity's UnityEngine.Renderer family and lightmap settings: materials and bounds, nothing is drawn.
namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		Material[] mats = new Material[0];
		bool instanced;

		// As in Unity, the first read makes the renderer's own copies of its shared materials (a default one when it has none).
		public Material[] materials
		{
			get
			{
				if (mats.Length == 0) mats = new[] { new Material(Shader.Find("Standard")) { name = "Default-Material" } };
				if (!instanced)
				{
					for (int i = 0; i < mats.Length; i++) if (mats[i] != null) mats[i] = new Material(mats[i]);
					instanced = true;
				}
				return (Material[])mats.Clone();
			}
			set { mats = (Material[])value.Clone(); instanced = true; }
		}

		public Material material
		{
			get { Material[] m = materials; return m.Length > 0 ? m[0] : null; }
			set { mats = new[] { value }; instanced = true; }
		}

		// The default cube mesh (unit box) under the transform.
		public Bounds bounds { get { return Collider.WorldBox(transform, Vector3.zero, Vector3.one); } }
	}

	public class MeshRenderer : Renderer
	{
	}

	/// <summary>
	/// Unlike Unity's LineRenderer, this one keeps no positions or widths, and its bounds stay the
	/// unit box.
	/// </summary>
	public class LineRenderer : Renderer
	{
	}

	public class LightmapData
	{
		public Texture2D lightmapColor;
		public Texture2D lightmapDir;
	}

	public static class LightmapSettings
	{
		public static LightmapData[] lightmaps = new LightmapData[0];
	}
}
