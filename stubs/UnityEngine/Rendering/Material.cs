// Stand-in for Unity's UnityEngine.Material and Shader: named shader properties kept in a table.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		/// <summary>
		/// Any name gives a new Shader in this stub, whereas Unity returns null when no shader of
		/// that name exists.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		Dictionary<string, object> props = new Dictionary<string, object>();

		public Shader shader;
		public int renderQueue = -1;

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			shader = source.shader;
			renderQueue = source.renderQueue;
			props = new Dictionary<string, object>(source.props);
			name = source.name;
		}

		T Get<T>(string key, T fallback) { object v; return props.TryGetValue(key, out v) && v is T ? (T)v : fallback; }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		public void SetColor(string name, Color value) { props[name] = value; }
		public Color GetColor(string name) { return Get(name, Color.white); }
		public void SetFloat(string name, float value) { props[name] = value; }
		public float GetFloat(string name) { return Get(name, 0f); }
		public void SetInt(string name, int value) { props[name] = (float)value; }
		public int GetInt(string name) { return (int)GetFloat(name); }
		public void SetVector(string name, Vector4 value) { props[name] = value; }

		internal override Object CloneAsset()
		{
			Material m = (Material)base.CloneAsset();
			m.props = new Dictionary<string, object>(props);
			return m;
		}
	}
}
