using System;
using System.Collections.Generic;
using UnityEngine;
using Common.Xml;

namespace Explorer.Objects
{
	/// <summary>
	/// A shader by name with the property values its materials start with:
	/// &lt;shader name="..."&gt; with &lt;float name= value=&gt;, &lt;color name= value=&gt;,
	/// &lt;vector name= value=&gt; and &lt;texture name= url=&gt; children. Textures are downloaded
	/// once and given to every material made from the definition.
	/// </summary>
	public class ShaderDefinition
	{
		private static ShaderDefinition _defaultDefinition;

		public string shaderName;

		private Dictionary<string, float> floats = new Dictionary<string, float>();
		private Dictionary<string, Color> colors = new Dictionary<string, Color>();
		private Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
		private Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		private List<WeakReference<Material>> materials = new List<WeakReference<Material>>();

		public ShaderDefinition(string shaderName)
		{
			this.shaderName = shaderName;
		}

		/// <summary>
		/// A plain diffuse material, white.
		/// </summary>
		public static ShaderDefinition defaultDefinition
		{
			get
			{
				if (_defaultDefinition == null)
				{
					_defaultDefinition = new ShaderDefinition("Diffuse");
					_defaultDefinition.colors["_Color"] = Color.white;
				}
				return _defaultDefinition;
			}
		}

		public static ShaderDefinition Parse(XmlElement rootElem)
		{
			ShaderDefinition definition = new ShaderDefinition(XmlParser.ParseStringAttribute("name", rootElem, "Diffuse"));
			foreach (XmlElement child in rootElem.children)
			{
				string name = XmlParser.ParseStringAttribute("name", child, string.Empty);
				if (name == string.Empty)
				{
					continue;
				}
				switch (child.tag)
				{
					case "float":
						definition.floats[name] = XmlParser.ParseFloatAttribute("value", child, 0f);
						break;
					case "color":
						definition.colors[name] = XmlParser.ParseColorAttribute("value", child, Color.white);
						break;
					case "vector":
						Vector3 v = XmlParser.ParseVector3Attribute("value", child, Vector3.zero);
						definition.vectors[name] = new Vector4(v.x, v.y, v.z, 0f);
						break;
					case "texture":
						string url = XmlParser.ParseUrlAttribute("url", child, string.Empty);
						if (url != string.Empty)
						{
							definition.textures[name] = null;
							definition.RequestTexture(name, url);
						}
						break;
				}
			}
			return definition;
		}

		private void RequestTexture(string name, string url)
		{
			DownloadManager.Get().AddDownload(DownloadQueueLocation.Back, DownloadPriority.High, url, null,
				delegate(Download download, WWW webObject)
				{
					Texture2D texture = webObject.texture;
					this.textures[name] = texture;
					foreach (WeakReference<Material> reference in this.materials)
					{
						Material material;
						if (reference.TryGetTarget(out material) && material != null)
						{
							material.SetTexture(name, texture);
						}
					}
				}, null, 3);
		}

		/// <summary>
		/// A new material of the shader with the definition's values (and the textures that have
		/// arrived; later ones are set when they arrive).
		/// </summary>
		public Material CreateMaterial()
		{
			Material material = new Material(Shader.Find(this.shaderName));
			foreach (KeyValuePair<string, float> value in this.floats)
			{
				material.SetFloat(value.Key, value.Value);
			}
			foreach (KeyValuePair<string, Color> value in this.colors)
			{
				material.SetColor(value.Key, value.Value);
			}
			foreach (KeyValuePair<string, Vector4> value in this.vectors)
			{
				material.SetVector(value.Key, value.Value);
			}
			foreach (KeyValuePair<string, Texture> value in this.textures)
			{
				if (value.Value != null)
				{
					material.SetTexture(value.Key, value.Value);
				}
			}
			this.materials.RemoveAll(delegate(WeakReference<Material> reference) { Material m; return !reference.TryGetTarget(out m); });
			this.materials.Add(new WeakReference<Material>(material));
			return material;
		}
	}
}
