using UnityEngine;
using EcmaScript;

namespace Explorer.Objects
{
	/// <summary>
	/// A list of separate line segments (vertex pairs) drawn around an object: the vertices are
	/// world offsets in kilometres from the object, shown at its display position and scale.
	/// </summary>
	public class LineMesh : Component
	{
		private GameObject gameObject;
		private Mesh mesh;
		private MeshRenderer meshRenderer;
		private float _width = 0.001f;

		public LineMesh(SystemObject parent, string id)
			: base(parent, id)
		{
			this.gameObject = new GameObject(parent.id + " LineMesh " + id);
			this.mesh = this.gameObject.AddComponent<MeshFilter>().mesh;
			this.meshRenderer = this.gameObject.AddComponent<MeshRenderer>();
			this.meshRenderer.material = new Material(Shader.Find("Particles/Alpha Blended"));
			this.meshRenderer.material.SetFloat("_Width", this._width);
			this.meshRenderer.enabled = false;
			// Under the object's game object, so it goes when the object does.
			this.gameObject.transform.parent = parent.transform;
			this.gameObject.transform.localPosition = Vector3.zero;
		}

		[ExposedMember]
		public bool enabled
		{
			get { return this.meshRenderer.enabled; }
			set { this.meshRenderer.enabled = value; }
		}

		/// <summary>
		/// Line width as a fraction of the screen width.
		/// </summary>
		[ExposedMember]
		public float width
		{
			get { return this._width; }
			set
			{
				this._width = value;
				this.meshRenderer.material.SetFloat("_Width", value);
			}
		}

		public Mesh lineMesh
		{
			get { return this.mesh; }
		}

		/// <summary>
		/// Takes the segment end points (two per segment) and their colours.
		/// </summary>
		public void SetVertices(ref Vector3[] vertices, ref Color[] colors)
		{
			this.mesh.vertices = (Vector3[])vertices.Clone();
			this.mesh.colors = (Color[])colors.Clone();
			int[] indices = new int[vertices.Length - vertices.Length % 2];
			for (int i = 0; i < indices.Length; i++)
			{
				indices[i] = i;
			}
			this.mesh.SetIndices(indices, MeshTopology.Lines, 0);
			this.mesh.RecalculateBounds();
		}

		/// <summary>
		/// Follows the object: at its display position, unrotated, scaled from kilometres to
		/// display units (the object's own scale holds its radius, which is divided out).
		/// </summary>
		public override void PostCameraUpdate(Camera.Camera explorerCamera)
		{
			SystemObject owner = this.parent;
			if (owner == null || this.gameObject == null || owner.objectRadius == 0f)
			{
				return;
			}
			this.gameObject.transform.localPosition = Vector3.zero;
			this.gameObject.transform.rotation = Quaternion.identity;
			this.gameObject.transform.localScale = Vector3.one / owner.objectRadius;
		}

		public override void Show()
		{
			this.enabled = true;
		}

		public override void Hide()
		{
			this.enabled = false;
		}

		protected override void Dispose(bool disposing)
		{
			if (!this.disposed && this.gameObject != null)
			{
				UnityEngine.Object.Destroy(this.gameObject);
				this.gameObject = null;
			}

			base.Dispose(disposing);
		}
	}
}
