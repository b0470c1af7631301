using System;
using System.Collections.Generic;
using UnityEngine;
using Common.Xml;
using CubeSphere;
using Explorer.Numerics;
using Explorer.Document.Content;
using EcmaScript;

namespace Explorer.Objects
{
	/// <summary>
	/// A body drawn as a spheroid around its object: a unit sphere mesh stretched to its
	/// equatorial and polar radii (in kilometres; both default to the object's radius), with the
	/// material of its shader definition. A dataset's cube map can stand in for its textures.
	/// </summary>
	public abstract class BaseSpheroidBody : Component
	{
		/// <summary>
		/// Latitude and longitude steps of the sphere mesh.
		/// </summary>
		private const int SEGMENTS = 32;

		private float _polarRadius;
		private float _equatorialRadius;
		private ReferenceEllipsoid _referenceEllipsoid;
		private Dataset _dataset;
		private Dictionary<string, Texture> texturesBeforeDataset = new Dictionary<string, Texture>();

		protected GameObject gameObject;
		protected MeshRenderer meshRenderer;
		protected ShaderDefinition shaderDefinition;

		/// <summary>
		/// Scale of the mesh over the object's radius: 1 puts it on the surface.
		/// </summary>
		protected float shellScale = 1.0f;

		/// <summary>
		/// Builds the game object, named after the object and the body's class.
		/// </summary>
		protected BaseSpheroidBody(SystemObject parent, string id, float equatorialRadius, float polarRadius, ShaderDefinition shaderDefinition, float shellScale = 1.0f)
			: base(parent, id)
		{
			this._equatorialRadius = equatorialRadius;
			this._polarRadius = polarRadius;
			this._referenceEllipsoid = new ReferenceEllipsoid(equatorialRadius, polarRadius);
			this.shaderDefinition = shaderDefinition ?? ShaderDefinition.defaultDefinition;
			this.shellScale = shellScale;
			this.BuildGameObject(this.GetType().Name);
		}

		[ExposedMember]
		public float polarRadius
		{
			get { return this._polarRadius; }
		}

		[ExposedMember]
		public float equatorialRadius
		{
			get { return this._equatorialRadius; }
		}

		public ReferenceEllipsoid referenceEllipsoid
		{
			get { return this._referenceEllipsoid; }
		}

		/// <summary>
		/// The radii over the object's radius, as the local scale of a unit mesh under the object.
		/// </summary>
		public Vector3 localScale
		{
			get
			{
				float radius = this.parent != null ? this.parent.objectRadius : this._equatorialRadius;
				return new Vector3(this._equatorialRadius / radius, this._polarRadius / radius, this._equatorialRadius / radius);
			}
		}

		[ExposedMember]
		public Dataset dataset
		{
			get { return this._dataset; }
		}

		public Material material
		{
			get { return this.meshRenderer != null ? this.meshRenderer.material : null; }
		}

		/// <summary>
		/// Builds a body from its element (null without an object): reads the id, the radii
		/// (equatorialRadius, polarRadius; each falls back to the other, then to the object's
		/// radius) and the shader child, makes the body with create (id, equatorial radius, polar
		/// radius, shader) and lets it parse the rest.
		/// </summary>
		protected static T ParseBody<T>(XmlElement rootElem, SystemObject parentSystemObject, Func<string, float, float, ShaderDefinition, T> create) where T : BaseSpheroidBody
		{
			if (parentSystemObject == null)
			{
				return null;
			}
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
			float radius = XmlParser.ParseFloatAttribute("radius", rootElem, parentSystemObject.objectRadius);
			float equatorialRadius = XmlParser.ParseFloatAttribute("equatorialRadius", rootElem, radius);
			float polarRadius = XmlParser.ParseFloatAttribute("polarRadius", rootElem, equatorialRadius);
			ShaderDefinition shaderDefinition = rootElem.HasElem("shader") ? ShaderDefinition.Parse(rootElem.GetFirstElem("shader")) : null;
			T body = create(id, equatorialRadius, polarRadius, shaderDefinition);
			body.Parse(rootElem);
			return body;
		}

		/// <summary>
		/// Makes the game object under the body's object, with the sphere mesh and the material.
		/// </summary>
		private void BuildGameObject(string name)
		{
			this.gameObject = new GameObject(this.parent.id + " " + name);
			MeshFilter meshFilter = this.gameObject.AddComponent<MeshFilter>();
			BuildSphereMesh(meshFilter.mesh);
			this.meshRenderer = this.gameObject.AddComponent<MeshRenderer>();
			this.meshRenderer.material = this.shaderDefinition.CreateMaterial();

			this.gameObject.transform.parent = this.parent.transform;
			this.gameObject.transform.localPosition = Vector3.zero;
			this.gameObject.transform.localRotation = Quaternion.identity;
			this.gameObject.transform.localScale = this.localScale * this.shellScale;
		}

		/// <summary>
		/// A unit sphere of latitude rows and longitude columns, u along longitude and v along
		/// latitude.
		/// </summary>
		private static void BuildSphereMesh(Mesh mesh)
		{
			Vector3[] vertices = new Vector3[(SEGMENTS + 1) * (SEGMENTS + 1)];
			Vector2[] uvs = new Vector2[vertices.Length];
			for (int row = 0; row <= SEGMENTS; row++)
			{
				float latitude = Mathf.Lerp(-90f, 90f, (float)row / SEGMENTS) * Mathf.Deg2Rad;
				for (int column = 0; column <= SEGMENTS; column++)
				{
					float longitude = Mathf.Lerp(-180f, 180f, (float)column / SEGMENTS) * Mathf.Deg2Rad;
					int index = row * (SEGMENTS + 1) + column;
					vertices[index] = new Vector3(Mathf.Cos(latitude) * Mathf.Cos(longitude), Mathf.Sin(latitude), Mathf.Cos(latitude) * Mathf.Sin(longitude));
					uvs[index] = new Vector2((float)column / SEGMENTS, (float)row / SEGMENTS);
				}
			}
			int[] triangles = new int[SEGMENTS * SEGMENTS * 6];
			for (int row = 0; row < SEGMENTS; row++)
			{
				for (int column = 0; column < SEGMENTS; column++)
				{
					int i = (row * SEGMENTS + column) * 6;
					int a = row * (SEGMENTS + 1) + column;
					int b = a + SEGMENTS + 1;
					triangles[i] = a;
					triangles[i + 1] = b;
					triangles[i + 2] = a + 1;
					triangles[i + 3] = a + 1;
					triangles[i + 4] = b;
					triangles[i + 5] = b + 1;
				}
			}
			mesh.vertices = vertices;
			mesh.uv = uvs;
			mesh.triangles = triangles;
			mesh.RecalculateBounds();
			mesh.RecalculateNormals();
		}

		/// <summary>
		/// Puts the dataset's cube map faces on the material (one texture per face name), keeping
		/// what was there for RemoveDataset. A dataset whose cube map is not ready is ignored.
		/// </summary>
		public void ActivateDataset(Dataset dataset)
		{
			if (dataset == null || dataset.cubeMap == null || !dataset.cubeMap.isReady || this.material == null)
			{
				return;
			}
			if (this._dataset == null)
			{
				this.texturesBeforeDataset.Clear();
				foreach (string faceName in CubeMap.faceNames)
				{
					this.texturesBeforeDataset[faceName] = this.material.GetTexture(faceName);
				}
			}
			Texture2D[] faces = dataset.cubeMap.faces;
			for (int i = 0; i < CubeMap.faceNames.Length && i < faces.Length; i++)
			{
				this.material.SetTexture(CubeMap.faceNames[i], faces[i]);
			}
			this._dataset = dataset;
		}

		/// <summary>
		/// Puts back the textures the material had before the first dataset.
		/// </summary>
		public void RemoveDataset()
		{
			if (this._dataset == null)
			{
				return;
			}
			if (this.material != null)
			{
				foreach (KeyValuePair<string, Texture> texture in this.texturesBeforeDataset)
				{
					this.material.SetTexture(texture.Key, texture.Value);
				}
			}
			this.texturesBeforeDataset.Clear();
			this._dataset = null;
		}

		public override void Show()
		{
			if (this.meshRenderer != null)
			{
				this.meshRenderer.enabled = true;
			}
		}

		public override void Hide()
		{
			if (this.meshRenderer != null)
			{
				this.meshRenderer.enabled = false;
			}
		}

		public override void PostCameraUpdate(Camera.Camera explorerCamera)
		{
			if (this.meshRenderer != null)
			{
				this.meshRenderer.enabled = this.doRender;
				this.gameObject.transform.localScale = this.localScale * this.shellScale;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (this.gameObject != null)
				{
					UnityEngine.Object.Destroy(this.gameObject);
					this.gameObject = null;
				}
				if (disposing)
				{
					this._dataset = null;
					this.texturesBeforeDataset.Clear();
				}
			}

			base.Dispose(disposing);
		}
	}
}
