// Stand-in for the Unity engine: shaders, materials, renderers and meshes. They hold their values;
// nothing is drawn.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public partial class Shader : Object
	{
		Shader(string name) { this.name = name; }
		/// <summary>The stand-in renderer has every shader: a name always finds one.</summary>
		public static Shader Find(string name) { return new Shader(name); }
		/// <summary>Takes the shader's name from the header of ShaderLab text: Shader "name" { ... }.</summary>
		internal static Shader FromSource(string source) {
			Match m = Regex.Match(source ?? "", "Shader\\s*\"([^\"]*)\"");
			return new Shader(m.Success ? m.Groups[1].Value : "");
		}
	}

	public partial class Material : Object
	{
		readonly Dictionary<string, object> properties = new Dictionary<string, object>();
		public Shader shader { get; set; }

		public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }
		public Material(string shaderSource) : this(Shader.FromSource(shaderSource)) { }
		public Material(Material source) : this(source.shader) {
			foreach (KeyValuePair<string, object> p in source.properties) properties[p.Key] = p.Value;
		}

		T Get<T>(string n, T fallback) { object v; return properties.TryGetValue(n, out v) && v is T ? (T)v : fallback; }
		public void SetFloat(string n, float v) { properties[n] = v; }
		public void SetColor(string n, Color c) { properties[n] = c; }
		public void SetVector(string n, Vector4 v) { properties[n] = v; }
		public void SetTexture(string n, Texture t) { properties[n] = t; }
		public Texture GetTexture(string n) { return Get<Texture>(n, null); }
		public Color color { get { return Get("_Color", Color.white); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureScale { set { properties["_MainTex_ST_scale"] = value; } }
		public Vector2 mainTextureOffset { set { properties["_MainTex_ST_offset"] = value; } }
	}

	public partial class Renderer : Component
	{
		Material instance;
		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get; set; }
		/// <summary>The renderer's own copy of its material, made on first use, as in Unity.</summary>
		public Material material {
			get {
				if (instance == null && sharedMaterial != null) { instance = new Material(sharedMaterial); sharedMaterial = instance; }
				return instance;
			}
			set { instance = value; sharedMaterial = value; }
		}
		public Material[] materials { get { return material == null ? new Material[0] : new[] { material }; } }
	}

	public partial class MeshRenderer : Renderer { }

	public partial class MeshFilter : Component
	{
		Mesh meshValue;
		public Mesh mesh { get { if (meshValue == null) meshValue = new Mesh(); return meshValue; } set { meshValue = value; } }
	}

	public partial class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public int[] triangles { get; set; } = new int[0];
		/// <summary>Nothing is culled, so nothing reads the bounds.</summary>
		public void RecalculateBounds() { }
		/// <summary>Per-vertex normals: the normalised sum of the faces that share the vertex.</summary>
		public void RecalculateNormals() {
			Vector3[] n = new Vector3[vertices.Length];
			for (int i = 0; i + 2 < triangles.Length; i += 3) {
				int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
				Vector3 face = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
				n[a] += face; n[b] += face; n[c] += face;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			normals = n;
		}
	}
}
