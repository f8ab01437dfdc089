// Stand-in for the engine (UnityEngine): materials and shaders holding their properties by name (no drawing).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

		// Shaders are found by name; one is made the first time a name is asked for.
		public static Shader Find(string name)
		{
			Shader shader;
			// An unknown name always gets a new shader here, unlike Unity, where Shader.Find
			// returns null for a shader it cannot find.
			if (!s_shaders.TryGetValue(name, out shader)) s_shaders[name] = shader = new Shader { name = name };
			return shader;
		}
	}

	public class Material : Object
	{
		private Dictionary<string, object> m_values = new Dictionary<string, object>();
		internal Renderer m_owner;

		public Shader shader { get; set; }

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { name = source.name + " (Instance)"; shader = source.shader; m_values = new Dictionary<string, object>(source.m_values); }

		private T Get<T>(string key, T fallback) { object v; return m_values.TryGetValue(key, out v) && v is T ? (T)v : fallback; }

		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

		public void SetFloat(string name, float value) { m_values[name] = value; }
		/// <summary>
		/// An unset name gives 0 here, while in Unity a material reads the shader's default for a
		/// property the shader declares.
		/// </summary>
		public float GetFloat(string name) { return Get(name, 0f); }
		public void SetColor(string name, Color value) { m_values[name] = value; }
		public void SetVector(string name, Vector4 value) { m_values[name] = value; }
		public void SetTexture(string name, Texture value) { m_values[name] = value; }
		public Texture GetTexture(string name) { return Get<Texture>(name, null); }
		public void SetMatrix(string name, Matrix4x4 value) { m_values[name] = value; }
		public void SetTextureOffset(string name, Vector2 value) { m_values[name + "_ST.offset"] = value; }
		public Vector2 GetTextureOffset(string name) { return Get(name + "_ST.offset", Vector2.zero); }
		public void SetTextureScale(string name, Vector2 value) { m_values[name + "_ST.scale"] = value; }
	}
}
