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
		public int renderQueue { get; set; } = -1;

		public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }
		public Material(string shaderSource) : this(Shader.FromSource(shaderSource)) { }
		public Material(Material source) : this(source.shader) {
			foreach (KeyValuePair<string, object> p in source.properties) properties[p.Key] = p.Value;
		}

		T Get<T>(string n, T fallback) { object v; return properties.TryGetValue(n, out v) && v is T ? (T)v : fallback; }
		public bool HasProperty(string n) { return properties.ContainsKey(n); }
		public void SetFloat(string n, float v) { properties[n] = v; }
		public float GetFloat(string n) { return Get(n, 0f); }
		public void SetColor(string n, Color c) { properties[n] = c; }
		public Color GetColor(string n) { return Get(n, Color.white); }
		public void SetVector(string n, Vector4 v) { properties[n] = v; }
		public Vector4 GetVector(string n) { return Get(n, new Vector4()); }
		public void SetTexture(string n, Texture t) { properties[n] = t; }
		public Texture GetTexture(string n) { return Get<Texture>(n, null); }
		public void SetTextureScale(string n, Vector2 s) { properties[n + "_ST_scale"] = s; }
		public void SetTextureOffset(string n, Vector2 o) { properties[n + "_ST_offset"] = o; }
		public Vector2 GetTextureScale(string n) { return Get(n + "_ST_scale", Vector2.one); }
		public Vector2 GetTextureOffset(string n) { return Get(n + "_ST_offset", Vector2.zero); }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
	}

	public partial class Renderer : Component
	{
		Material instance;
		public bool enabled { get; set; } = true;
		public bool castShadows { get; set; }
		public bool receiveShadows { get; set; }
		public Material sharedMaterial { get; set; }
		/// <summary>The renderer's own copy of its material, made on first use, as in Unity.</summary>
		public Material material {
			get {
				if (instance == null && sharedMaterial != null) { instance = new Material(sharedMaterial); sharedMaterial = instance; }
				return instance;
			}
			set { instance = value; sharedMaterial = value; }
		}
		public Material[] materials { get { return material == null ? new Material[0] : new[] { material }; } set { material = value.Length > 0 ? value[0] : null; } }
	}

	public partial class MeshRenderer : Renderer { }

	public partial class MeshFilter : Component
	{
		Mesh meshValue;
		public Mesh sharedMesh { get; set; }
		public Mesh mesh { get { if (meshValue == null) meshValue = sharedMesh ?? new Mesh(); sharedMesh = meshValue; return meshValue; } set { meshValue = value; sharedMesh = value; } }
	}

	public partial struct Bounds
	{
		public Vector3 center, size;
		public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
		public Vector3 extents { get { return size * 0.5f; } }
		public Vector3 min { get { return center - extents; } }
		public Vector3 max { get { return center + extents; } }
	}

	public partial class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv2 { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public int[] triangles { get; set; } = new int[0];
		public Bounds bounds { get; set; }
		public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; uv2 = new Vector2[0]; colors = new Color[0]; triangles = new int[0]; }
		public void RecalculateBounds() {
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			Vector3 lo = vertices[0], hi = vertices[0];
			foreach (Vector3 v in vertices) {
				lo = new Vector3(Mathf.Min(lo.x, v.x), Mathf.Min(lo.y, v.y), Mathf.Min(lo.z, v.z));
				hi = new Vector3(Mathf.Max(hi.x, v.x), Mathf.Max(hi.y, v.y), Mathf.Max(hi.z, v.z));
			}
			bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
		}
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
