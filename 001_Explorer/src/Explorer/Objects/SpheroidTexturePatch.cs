/*
 * Drapes a texture over a latitude/longitude rectangle of a parent spheroid body as a Unity mesh.
 * Parse reads the XML bounds, image and document ids, then BuildGameObjects creates the
 * GameObject, material and a 31 by 31 vertex grid on the unit sphere. The grid is stretched into
 * the body's ellipsoid by the transform scale, so the mesh shape and the scale are recomputed
 * together in RegenerateScaleOffset. The image is looked up lazily through baseImage: the document
 * is resolved from docid, then the video from imageId, and Update copies its current texture into
 * the material each frame. Each patch registers itself by name in SpheroidTexturePatchCollection.
 */
using System;
using System.Collections.Generic;
using Explorer.Document.Content;
using Explorer.Document;
using Common.Xml;
using UnityEngine;
using EcmaScript;
using Explorer.Camera;

namespace Explorer.Objects
{
	[Serializable]
	public class SpheroidTexturePatch : Component
	{
        private const double MIN_SEGMENT_SEPARATION = 0.1f;
        /// <summary>
        /// Scale factor applied on top of the body's radii, so the patch sits about 1.1% outside
        /// the body's own surface.
        /// </summary>
        private const float DISTANCE_ABOVE_SURFACE = 1.01101f;
        private bool generateFullSphere = false;
        private string name = null;
		private Mesh mesh = null;
		private SystemObject _targetObject = null;
		private GameObject gameObject = null;
		public ShaderDefinition _shaderDefinition = null;
		
		private UnityEngine.Renderer renderer = null;
		private MeshFilter meshFilter = null;
		
		/// <summary>
		/// Bounds in degrees; the defaults cover the whole globe, and Parse overwrites them with
		/// the same defaults when attributes are absent.
		/// </summary>
		public float latmin = -90f;
		public float longmin = -180f;
		public float latmax = 90f;
		public float longmax = 180f;

		private string imageId = string.Empty;
		/// <summary>
		/// Guards InitializeMesh so the grid is built once; RegenerateMesh clears it to force a
		/// rebuild.
		/// </summary>
		private bool generated = false;
		private Document.Document parentDoc = null;
		
		[ExposedMember]
		public BaseImage _baseImage = null;
		private string docid = string.Empty;

		/// <summary>
		/// Set once a video lookup fails, so baseImage stops retrying and keeps returning null.
		/// </summary>
		private bool broken = false;

		public SpheroidTexturePatch(SystemObject parent, string id, ShaderDefinition shaderDefinition, Document.Document currentDoc)
			: base(parent, id)
		{
			name = id;
			_shaderDefinition = shaderDefinition;
			parentDoc = currentDoc;
			targetObject = parent;
			//Set the patch in case one exists already
			SpheroidTexturePatchCollection.SetPatch(name, this);
		}

		public override string TypeName ()
		{
			return "SpheroidTexturePatch";
		}

		private SystemObject targetObject { get{ return _targetObject;} set { _targetObject = value; } }

		private BaseSpheroidBody targetSpheroidBody { get { return targetObject != null ? targetObject.GetSpheroidBody () : null; } }
		
		/// <summary>
		/// Fall back to 1 (or unit scale) when the parent has no spheroid body.
		/// </summary>
		private float _polarRadius              { get { return targetSpheroidBody != null ? targetSpheroidBody.polarRadius : 1f; } }
		private float _equatorialRadius         { get { return targetSpheroidBody != null ? targetSpheroidBody.equatorialRadius : 1f; } }
		private Vector3 _localScale  	        { get { return targetSpheroidBody != null ? targetSpheroidBody.localScale : Vector3.one; } }
		
		// u, v = (0.0 - 1.0, 0.0 - 1.0)
		private Vector3 GetPointOnSphere( float u, float v )
		{
			float latitude, longitude;
			
			if ( ! generateFullSphere )
			{
				longitude = Mathf.Lerp ( longmin, longmax, u );
				latitude = Mathf.Lerp ( latmin, latmax, v );
			}
			else
			{
				longitude = Mathf.Lerp ( -180f, 180f, u );
				latitude = Mathf.Lerp ( -90f, 90f, v );
			}
			
			// Dereferences targetSpheroidBody directly, so a spheroid body is required here. The
			// result is normalized to a unit direction; the ellipsoid's flattening comes from the
			// transform scale instead. Example: u = v = 0.5 with default bounds gives latitude 0,
			// longitude 0.
			return (Vector3)targetSpheroidBody.referenceEllipsoid.CentricLatLonAltToCentricVector ( new Vector3d ( latitude * Mathf.Deg2Rad, longitude * Mathf.Deg2Rad, 0f ) ).normalized;

		}
		
		
		private void UpdateOffset()
		{
			// Writes the shader's lonMin/lonMax/latMin/latMax floats, choosing between the patch
			// bounds and the whole-globe range depending on generateFullSphere.
			if ( generateFullSphere )
			{
				gameObject.renderer.material.SetFloat ( "lonMin", longmin );
				gameObject.renderer.material.SetFloat ( "lonMax", longmax );
				gameObject.renderer.material.SetFloat ( "latMin", latmin );
				gameObject.renderer.material.SetFloat ( "latMax", latmax );
			}
			else
			{
				gameObject.renderer.material.SetFloat ( "lonMin", -180f );
				gameObject.renderer.material.SetFloat ( "lonMax", 180f );
				gameObject.renderer.material.SetFloat ( "latMin", -90f );
				gameObject.renderer.material.SetFloat ( "latMax", 90f );
			}
		}
		
		private void UpdateTextureMatrix()
		{
			try
			{
				// Called only after _baseImage is assigned, so this.baseImage returns it without
				// re-entering the lookup; any exception, such as a missing video base, is only
				// logged.
				this.renderer.material.mainTextureScale = this.baseImage.video.videoBase.TypeDefaultTextureScale () ;
				this.renderer.material.mainTextureOffset = this.baseImage.video.videoBase.TypeDefaultTextureOffset ();
			}
			catch ( Exception e )
			{
				Debug.LogError ("Exception connecting texture offset " + this.name + " :" + e.Message);
			}
		}
		
		~SpheroidTexturePatch()
		{
			//Remove the reference from the collection, unless a newer patch of this name replaced it.
			SpheroidTexturePatchCollection.RemovePatch( name, this );
		}
		
		
        private void BuildGameObjects()
        {

            Debug.LogWarning("building " + parent.id + " Spheroid");
            gameObject = new GameObject(parent.id + " Spheroid");
            meshFilter = gameObject.AddComponent<MeshFilter>();
            // The renderer and mesh must exist before CreateMaterial and RegenerateMesh use them.
            mesh = meshFilter.mesh;
            renderer = gameObject.AddComponent<MeshRenderer>();

            if (parent != null)
                gameObject.transform.parent = parent.transform;
            else
                gameObject.transform.parent = null;

            gameObject.transform.localPosition = Vector3.zero;
            gameObject.transform.localRotation = Quaternion.identity;
            // Provisional uniform scale; RegenerateScaleOffset below replaces it with per-axis
            // radii.
            gameObject.transform.localScale = Vector3.one * DISTANCE_ABOVE_SURFACE;
            gameObject.layer = 0; // Initially go on world layer

            CreateMaterial();

            //GENERATE!
            RegenerateMesh();
            // When generateFullSphere is false this rebuilds the mesh a second time before setting
            // scale and shader bounds.
            RegenerateScaleOffset();
        }
		
		private void CreateMaterial ()
		{
			// Create default?
			if ( _shaderDefinition == null )
			{
				renderer.material = ShaderDefinition.defaultDefinition.CreateMaterial();
				renderer.material.color = Color.white;
			}
			else
				renderer.material = _shaderDefinition.CreateMaterial();
		}
		
		public static SpheroidTexturePatch Parse (XmlElement rootElem, SystemObject parentSystemObject)
		{
			string id = XmlParser.ParseStringAttribute ("name", rootElem, null);
			
			//Legacy, existing code shouldn't be using this anymore, as it's a conflict with the document convention
			if ( id == null )
				id = XmlParser.ParseStringAttribute ("id", rootElem, null);
			
			ShaderDefinition shaderDefinition = null;
			if ( rootElem.HasElem ("shader") )
				shaderDefinition = ShaderDefinition.Parse ( rootElem.GetFirstElem ("shader") );
			
			// Passing a null document leaves parentDoc unset, so the first baseImage access
			// resolves it through Connect using docid.
			SpheroidTexturePatch newPatch = new SpheroidTexturePatch ( parentSystemObject, id, shaderDefinition, null );
						
			//Bounds
			newPatch.latmin = XmlParser.ParseFloatAttribute ("latmin", rootElem, -90f);
			newPatch.latmax = XmlParser.ParseFloatAttribute ("latmax", rootElem, 90f );
			newPatch.longmin = XmlParser.ParseFloatAttribute ("longmin", rootElem, -180f);
			newPatch.longmax = XmlParser.ParseFloatAttribute ("longmax", rootElem, 180f );
			
			newPatch.imageId = XmlParser.ParseStringAttribute ("image", rootElem, string.Empty);
			
			// Bounds and imageId are set before BuildGameObjects so the first mesh uses them.
			newPatch.Parse ( rootElem );
            newPatch.docid = ParseDocID(rootElem);
            newPatch.BuildGameObjects();
			
			return newPatch;
		}
		
		protected void _UpdateGameObjectScale ()
		{
			// Y is the polar axis, X and Z equatorial, all relative to objectRadius, which must be
			// nonzero for a finite scale. Example: polar 0.9, equatorial 1, objectRadius 1 gives
			// (1.01101, 0.909909, 1.01101).
			float scaleY = ( _polarRadius / targetObject.objectRadius );
			float scaleXZ = ( _equatorialRadius / targetObject.objectRadius);
			gameObject.transform.localScale = new Vector3 ( scaleXZ, scaleY, scaleXZ ) * DISTANCE_ABOVE_SURFACE;
		}
		
		[ExposedFunction]
		public void InitializeMesh()
		{
			if ( generated )
				return;
			
			generated = true;
			
			int segmentW;
			
			// 30 segments per side give 31 × 31 = 961 vertices, indexed x * 31 + y, with x
			// stepping longitude and y latitude.
			segmentW = 30; 

			List<Vector3> segmentVertices = new List<Vector3>();
			List<Vector2> segmentUVs = new List<Vector2>();
			
            for(int x = 0; x <= segmentW; x++) {
                    for (int y = 0; y <= segmentW; y++) {
                        float u = (float)x / (float)segmentW;
                        float v = (float)y / (float)segmentW;
                        Vector3 segVertex = GetPointOnSphere(u, v);
                        segmentVertices.Add(segVertex);
                        segmentUVs.Add(new Vector2(u, v));
                    }
                }
			
			
			mesh.vertices = segmentVertices.ToArray ();
			mesh.uv = segmentUVs.ToArray ();

            segmentVertices.Clear();
            segmentVertices = null;

            segmentUVs.Clear();
            segmentUVs = null;

            // 30 × 30 cells, two triangles each, three indices per triangle: 5400 entries.
            int[] trianglesAndUV = new int[(segmentW) * (segmentW) * 2 * 3];

			for (int x = 0; x < segmentW; x++)
            {
				for (int y = 0; y < segmentW; y++ )
				{
					//Set triangles and UVs
					trianglesAndUV[(x*segmentW + y) * 6] = (x * (segmentW+1)) + y; //0
					trianglesAndUV[(x*segmentW + y) * 6 + 1] = x * (segmentW+1) + (y + 1); //1
					trianglesAndUV[(x*segmentW + y) * 6 + 2] = (x + 1) * (segmentW+1) + y; //2
					trianglesAndUV[(x*segmentW + y) * 6 + 3] = (x + 1) * (segmentW+1) + y; //3
					trianglesAndUV[(x*segmentW + y) * 6 + 4] = x * (segmentW+1) + (y + 1); //4
					trianglesAndUV[(x*segmentW + y) * 6 + 5] = (x + 1) * (segmentW+1) + (y + 1); //5
				}
            }
			
			mesh.triangles = trianglesAndUV;
			// Bounds and normals are derived from the new vertices and triangles, so they are
			// recomputed after both are assigned.
			mesh.RecalculateBounds ();
			mesh.RecalculateNormals ();

        }
		
		protected override void Dispose (bool disposing)
		{
			if ( ! disposed )
			{
				//Destroy the gameObject
				if ( gameObject != null )
					UnityEngine.Object.Destroy ( gameObject );
				
				if ( disposing )
				{
					//Nullify the targetobject link
					targetObject = null;
				}
			}
			
			//Call parent dispose
			base.Dispose (disposing);
		}
		
		[ExposedFunction]
		public void DestroyGameObject ()
		{
			if ( gameObject != null)
			{
				UnityEngine.Object.Destroy ( gameObject );	
				// Nulling the field makes later Dispose, Reparent and scale updates skip this
				// object.
				gameObject = null;
			}
		}
		
		[ExposedFunction]
		private void Reparent (SystemObject targetObject)
		{	
			//Change parents
			if ( gameObject != null )
			{
				// _targetObject changes, and the scale is recomputed from it, only when a
				// gameObject exists.
				gameObject.transform.parent = targetObject.gameObject.transform;
				_targetObject = targetObject;
				// targetSpheroidBody reads _targetObject, so the scale is recomputed against the
				// new body's radii.
				RegenerateScaleOffset();
			}

            Debug.Log("Reparent SPHEROIDTEXTUREPATCH");

		}
		
        private void RegenerateMesh()
        {
            // Clearing the flag forces InitializeMesh to rebuild rather than return early.
            generated = false;
            InitializeMesh();
        }
		
		public void RegenerateScaleOffset()
		{
			if ( ! generateFullSphere)
                RegenerateMesh();

            _UpdateGameObjectScale();
			UpdateOffset();
		}
		
		public override void Hide ()
		{
			if (renderer != null)
				renderer.enabled = false;
		}
		
		public override void Show ()
		{
			if (renderer != null)
				renderer.enabled = true;
		}

		public override void Update ()
		{			
			// Reading video goes through baseImage, so the lookup is retried each frame until it
			// succeeds or marks the patch broken.
			if (video != null)
			{
				video.Update ();
				if (video.videoBase != null && renderer != null)
					renderer.material.mainTexture = texture;
        		if (video.videoBase != null)
					video.UpdateOpacity(renderer);
        	}
		}
		
		public override void PostCameraUpdate(Explorer.Camera.Camera explorerCamera)
		{
			if ( renderer == null )
				return;
			// Runs after the camera update and sets visibility from doRender, so it replaces any
			// state left by Hide or Show.
			if ( doRender )
				renderer.enabled = true;		
			else 
				renderer.enabled = false;
		}
		
		public Video video
		{
			get
			{
				if ( baseImage == null )
					return null;
				
				return baseImage as Video;
			}
		}
		
		public Image image
		{
			get
			{
				if ( baseImage == null )
					return null;
				
				return baseImage as Image;
			}
		}
		
		public UnityEngine.Texture texture
		{
			get
			{
				if ( baseImage != null )
					return baseImage.GetBaseTexture();
				
				return null;
			}
		}
		
		private void Connect ()
		{
			Document.Document newDoc = null;
			if ( docid != null )
			{	
				newDoc = DocumentManager.Get().GetDocumentById ( docid );
				
				if ( newDoc == null )
				{
					// KLUDGE - remove this .xml 
					this.docid = docid.Replace(".xml", string.Empty);
					newDoc = DocumentManager.Get().GetDocumentById ( docid );
				}
				
			}
			
			parentDoc = newDoc;
		}
		
		
		public BaseImage baseImage
		{
			get
			{
				if ( _baseImage == null && !broken )
				{
					// parentDoc stays null after a failed Connect and broken is not set, so a
					// missing document is looked up and logged again on every access.
					if (parentDoc == null)
						Connect ();
					
					if ( parentDoc == null )
					{
						L.LogError ("Error parent doc is valid for DOCID \"" + docid + "\" called by sphroidtexturepatch NAME " + name + " on imageID " + imageId );
					}
					else
					{
						Video newVideo = parentDoc.GetVideoById ( imageId );
						
						if ( newVideo == null )
						{
							L.LogError ( "Connect " + imageId + " to baseImageDO failed");
							broken = true;
						}
						else
						{
						
							_baseImage = newVideo;
							UpdateTextureMatrix();
						}
					}
				}
				
				return _baseImage;
			}
		}
		
		private static string ParseDocID (XmlElement rootElem)
		{
			// Prefers interfaceDocumentID, then docID, and falls back to "default" when both are
			// null or empty.
			string docid = rootElem.GetAttr("interfaceDocumentID");

            if (StringExtensions.IsNullOrEmpty(docid))
            {
                docid = rootElem.GetAttr("docID");
                if (docid == string.Empty || docid == null)
                {
                    docid = "default";
                }
            }

			return docid;
		}
	}
}
