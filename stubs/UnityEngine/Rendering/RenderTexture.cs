// Stand-in for Unity's UnityEngine.RenderTexture and Cubemap: a render target holding the colour its camera last cleared it to.
namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		public static RenderTexture active;

		public int depth;
		internal Color32 clearColor = new Color32(0, 0, 0, 255);
		bool created;

		public RenderTexture(int width, int height, int depth)
		{
			w = width; h = height; this.depth = depth;
		}
		// A render texture asset, as a scene refers to one.
		RenderTexture() : this(256, 256, 24) { }

		public bool Create() { created = true; return true; }
	}

	public class Cubemap : Texture
	{
	}
}
