/*
 * Drapes a downloaded image over a four-cornered region of a body's surface and carries
 * descriptive metadata read from XML. Parse reads the corner angles in degrees and the text
 * attributes, turns each corner into a unit vector through the target body's reference ellipsoid,
 * and queues thumbnail downloads. NewGenerateMesh builds a 31 by 31 vertex grid between those
 * corner vectors and, while no scene object exists, queues the texture download. The texture
 * callback then creates the scene object, attaches the shared mesh and parents it to the target
 * body. The corner setters recompute one vector and rebuild that shared mesh in place.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using EcmaScript;
using Explorer.Objects;
using Common.Xml;

using Math = System.Math;

namespace Explorer.Document.Content
{
	[Serializable]
	public class DataPatch : Content, Common.IDownloadProgress
	{
		/// <summary>
		/// One mesh is kept for the object's life. NewGenerateMesh overwrites its data in place, so
		/// an existing scene object picks up the new shape without being rebuilt.
		/// </summary>
		private Mesh mesh;
		private string name;
		/// <summary>
		/// Unit-length directions of the four corners in the target body's frame, derived from the
		/// matching Vector2 corners; every mesh vertex is interpolated between them.
		/// </summary>
		Vector3 _upperLeftv3;
		Vector3 _lowerLeftv3;
		Vector3 _upperRightv3;
		Vector3 _lowerRightv3;
		string textureURL;
		double north;
		double south;
		double west;
		double east;
		
		private DateTime _date;
        private string _datasetName; 
		
        private string _imagetitle; 
		private string _videotitle; 
		private string _videocategory; 
		private string _imagecategory; 
		private string _videodescription; 
		private string _imagedescription; 
		
		
		private string _generalUrl;
        private string _imageUrl;   
		private string _videoUrl;
		private string _imagerelatedUrl;
		private string _datefrom;
		private string _dateto;
		private string _imagevoiceover;
		private string _videovoiceover;
		private Texture2D _videothumbnail;
		private string _videothumbnailurl;
		private Texture2D _imagethumbnail;
		
		private const double MIN_SEGMENT_SEPARATION = 0.1f;
		
		private GameObject gO;
		
		/// <summary>
		/// Uniform scale applied to the scene object. The mesh vertices sit at unit length, so
		/// 1.001 places the patch just outside radius 1 in the target's local frame.
		/// </summary>
		private float _distanceAboveSurface = 1.001f;
		/// <summary>
		/// Corner angles in degrees. x is passed as the first angle and y as the second to
		/// CentricLatLonAltToCentricVector, with altitude 0.
		/// </summary>
		private Vector2 _upperLeft = Vector2.zero;
		private Vector2 _lowerLeft = Vector2.zero;
		private Vector2 _upperRight = Vector2.zero;
		private Vector2 _lowerRight = Vector2.zero;
		
		/// <summary>
		/// Stores the target and the texture URL and creates an empty mesh. No geometry is built
		/// and no download starts until NewGenerateMesh runs, either directly or through a corner
		/// or target setter.
		/// </summary>
		public DataPatch (string id, Document parentDocument, SystemObject targetObject, string textureURL, string name) : base (id, parentDocument)
		{
			_targetObject = targetObject;
			this.textureURL = textureURL;
			this.mesh = new Mesh ();
		}
		
		[ExposedMember]
		public float distanceAboveSurface
		{
			get
			{
				return _distanceAboveSurface;
			}
			
			set
			{
				// The value is kept so that a later texture callback can apply it; if the scene
				// object already exists, its scale changes now.
				_distanceAboveSurface = value;
				if (gO != null)
				{
					gO.transform.localScale = new Vector3 (_distanceAboveSurface, _distanceAboveSurface, _distanceAboveSurface);
				}
			}
		}
		
		private SystemObject _targetObject;
		
		private SystemObject targetObject
		{
			get
			{
				return _targetObject;
			}
			
			set
			{
				//used to compute corner positions
				_targetObject = value;
				// All four corners are recomputed because each depends on the new body's
				// ellipsoid; the mesh is rebuilt afterwards.
				_upperLeftv3 = (Vector3)_targetObject.GetSpheroidBody().referenceEllipsoid.CentricLatLonAltToCentricVector (new Vector3d (_upperLeft.x * Mathf.Deg2Rad, _upperLeft.y * Mathf.Deg2Rad, 0f)).normalized;
				_lowerLeftv3 = (Vector3)_targetObject.GetSpheroidBody().referenceEllipsoid.CentricLatLonAltToCentricVector (new Vector3d (_lowerLeft.x * Mathf.Deg2Rad, _lowerLeft.y * Mathf.Deg2Rad, 0f)).normalized;
				_upperRightv3 = (Vector3)_targetObject.GetSpheroidBody().referenceEllipsoid.CentricLatLonAltToCentricVector (new Vector3d (_upperRight.x * Mathf.Deg2Rad, _upperRight.y * Mathf.Deg2Rad, 0f)).normalized;
				_lowerRightv3 = (Vector3)_targetObject.GetSpheroidBody().referenceEllipsoid.CentricLatLonAltToCentricVector (new Vector3d (_lowerRight.x * Mathf.Deg2Rad, _lowerRight.y * Mathf.Deg2Rad, 0f)).normalized;
				NewGenerateMesh ();
			}
		}
		
		[ExposedMember]
		public Vector2 upperLeft
		{
			get
			{
				return _upperLeft;
			}
			
			set
			{
				// Needs a non-null target, since its ellipsoid is dereferenced. Degrees become
				// radians, the altitude is 0 and the result is normalized, so only the direction
				// is kept. The mesh is rebuilt at once.
				_upperLeft = value;
				_upperLeftv3 = (Vector3)_targetObject.GetSpheroidBody().referenceEllipsoid.CentricLatLonAltToCentricVector (new Vector3d (_upperLeft.x * Mathf.Deg2Rad, _upperLeft.y * Mathf.Deg2Rad, 0f)).normalized;
				NewGenerateMesh ();
			}
		}
		
		[ExposedMember]
		public Vector2 lowerLeft
		{
			get
			{
				return _lowerLeft;
			}
			
			set
			{
				_lowerLeft = value;
				_lowerLeftv3 = (Vector3)_targetObject.GetSpheroidBody().referenceEllipsoid.CentricLatLonAltToCentricVector (new Vector3d (_lowerLeft.x * Mathf.Deg2Rad, _lowerLeft.y * Mathf.Deg2Rad, 0f)).normalized;
				NewGenerateMesh ();
			}
		}
		
		[ExposedMember]
		public Vector2 upperRight
		{
			get
			{
				return _upperRight;
			}
			
			set
			{
				_upperRight = value;
				_upperRightv3 = (Vector3)_targetObject.GetSpheroidBody().referenceEllipsoid.CentricLatLonAltToCentricVector (new Vector3d (_upperRight.x * Mathf.Deg2Rad, _upperRight.y * Mathf.Deg2Rad, 0f)).normalized;
				NewGenerateMesh ();
			}
		}
		
		[ExposedMember]
		public Vector2 lowerRight
		{
			get
			{
				return _lowerRight;
			}
			
			set
			{
				_lowerRight = value;
				_lowerRightv3 = (Vector3)_targetObject.GetSpheroidBody().referenceEllipsoid.CentricLatLonAltToCentricVector (new Vector3d (_lowerRight.x * Mathf.Deg2Rad, _lowerRight.y * Mathf.Deg2Rad, 0f)).normalized;
				NewGenerateMesh ();
			}
		}
		
		[ExposedMember]
		public Vector3 centerv3
		{
			get
			{
				// Spherical midpoint of one diagonal, from lower-left to upper-right. It stays
				// unit length when both corners are unit vectors and not opposite.
				return Vector3.Slerp (_lowerLeftv3, _upperRightv3, 0.5f);
			}
		}
		
		[ExposedMember]
		public float diagonalLength
		{
			get
			{
				// Longer of the two straight-line distances between opposite unit corner vectors.
				// It is a chord on the unit sphere, between 0 and 2, not an arc. Example: corners
				// 90 degrees apart give about 1.414.
				return Math.Max (Vector3.Distance (_lowerLeftv3, _upperRightv3), Vector3.Distance (_upperLeftv3, _lowerRightv3));
			}
		}
		
		[ExposedMember]
		public DateTime date
		{
			get
			{
				return _date;
			}
		}
		
		[ExposedMember]
		public string datasetName
		{
			get
			{
				return _datasetName;
			}
		}
		
		
		[ExposedMember]
        public string imagetitle
        {
            get
            {
                return _imagetitle;
            }
        }
		
		[ExposedMember]
        public string videotitle
        {
            get
            {
                return _videotitle;
            }
        }
		
		
		[ExposedMember]
        public string videocategory
        {
            get
            {
                return "Need a list: Jordan";
            }
        }
		
		
		[ExposedMember]
        public string imagecategory
        {
            get
            {
                return "Need a list: Jordan";
            }
        }
		
		
		[ExposedMember]
        public string videodescription
        {
            get
            {
                return _videodescription;
            }
        }
		
		[ExposedMember]
        public string imagedescription
        {
            get
            {
                return _imagedescription;
            }
        }
		
		[ExposedMember]
		public string generalUrl
		{
			get
			{
				return _generalUrl;
			}
		}
		
		[ExposedMember]
		public string imageUrl
		{
			get
			{
				return _imageUrl;
			}
		}
		
		[ExposedMember]
		public string videoUrl
		{
			get
			{
				return _videoUrl;
			}
		}
		
		[ExposedMember]
		public string imagerelatedUrl
		{
			get
			{
				return _imagerelatedUrl;
			}
		}
		
		[ExposedMember]
		public string datefrom
		{
			get
			{
				return _datefrom;
			}
		}
		
		[ExposedMember]
		public string dateto
		{
			get
			{
				return _dateto;
			}
		}
		
		[ExposedMember]
		public string imagevoiceover
		{
			get
			{
				return _imagevoiceover;
			}
		}
		
		[ExposedMember]
		public string videovoiceover
		{
			get
			{
				return _videovoiceover;
			}
		}
		
		[ExposedMember]
		public Texture2D videothumbnail
		{
			get
			{
				return _videothumbnail;
			}
		}
		
		[ExposedMember]
		public string videothumbnailurl
		{
			get
			{
				return _videothumbnailurl;
			}
		}
		
		[ExposedMember]
		public Texture2D imagethumbnail
		{
			get
			{
				return _imagethumbnail;
			}
		}		
		
		private float _alpha = 1f;
		
		[ExposedMember]
		public float alpha 
		{ 
			get
			{
				// Reads the live material alpha once the scene object exists, and otherwise the
				// stored value.
				return gO != null ? gO.renderer.material.color.a : _alpha;
			}
			set
			{
				// Stored first so that a material created later by a texture callback receives it.
				_alpha = value;
				if (gO != null)
					gO.renderer.material.color = new Color (gO.renderer.material.color.r, gO.renderer.material.color.g, gO.renderer.material.color.b, value);
			} 
		}
		
		private string _id;
		
		[ExposedMember]
		public string id
		{
			get
			{
				return null;
			}
		}
		
		private string _title;
		
		[ExposedMember]
		public string title
		{
			get
			{
				return _title;
			}
		}
		
		private string _description;
		
		[ExposedMember]
		public string description
		{
			get
			{
				return _description;
			}
		}
		
		private Texture2D _thumbnail;
		
		[ExposedMember]
		public Texture2D thumbnail
		{
			get
			{
				return _thumbnail;
			}
		}
		
		private string _relatedUrl;
		
		[ExposedMember]
		public string relatedUrl
		{
			get
			{
				return _imagerelatedUrl;
			}
		}
		
		/// <summary>
		/// Builds a patch from an XML element. Missing attributes default to empty strings or zero
		/// vectors. The target body must resolve to an object with a spheroid body, because its
		/// ellipsoid is dereferenced for the corners.
		/// </summary>
		public static DataPatch Parse(XmlElement rootElem, Document document)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
			
			Vector2 VectorXY;
			VectorXY = XmlParser.ParseVector2Attribute ("upperLeft", rootElem, Vector2.zero);
			// The components are swapped: an attribute parsed as (10, 45) is stored as (45, 10),
			// so 45 becomes the first angle passed to the ellipsoid conversion.
			Vector2 upperLeft = new Vector2(VectorXY.y, VectorXY.x);
			VectorXY = XmlParser.ParseVector2Attribute ("lowerLeft", rootElem, Vector2.zero);
			Vector2 lowerLeft = new Vector2(VectorXY.y, VectorXY.x);
			VectorXY = XmlParser.ParseVector2Attribute ("upperRight", rootElem, Vector2.zero);
			Vector2 upperRight = new Vector2(VectorXY.y, VectorXY.x);
			VectorXY = XmlParser.ParseVector2Attribute ("lowerRight", rootElem, Vector2.zero);
			Vector2 lowerRight = new Vector2(VectorXY.y, VectorXY.x);
		
			string targetBody = 		XmlParser.ParseStringAttribute ("targetBody", 		rootElem, String.Empty);
			
			string dateString = 		XmlParser.ParseStringAttribute ("date", 			rootElem, String.Empty);
			// The date needs three dash-separated integer parts, in the order year, month, day. A
			// missing attribute leaves one empty part and int.Parse throws, as it also does for
			// any non-numeric or out-of-range part.
			string [] dateParts = 		dateString.Split (new [] {'-'});
			DateTime date = 			new DateTime (int.Parse (dateParts[0]), 
													  int.Parse (dateParts[1]), 
													  int.Parse (dateParts[2]));
			
			string datefromString = 	XmlParser.ParseStringAttribute ("datefrom", 		rootElem, String.Empty);
			string datetoString = 		XmlParser.ParseStringAttribute ("dateto", 			rootElem, String.Empty);
			
			// texUrl is used when present, then imagetexUrl; if both are empty, the URL is empty.
			string texUrlString = 		(XmlParser.ParseUrlAttribute ("texUrl", 			rootElem, String.Empty) == String.Empty)? XmlParser.ParseUrlAttribute ("imagetexUrl", 			rootElem, String.Empty) : XmlParser.ParseUrlAttribute ("texUrl", 			rootElem, String.Empty);
			string imagethumbnailString = 	XmlParser.ParseUrlAttribute ("imagethumbnailUrl", 	rootElem, String.Empty);
			string videothumbnailString = 	XmlParser.ParseUrlAttribute ("videothumbnailUrl", 	rootElem, String.Empty);
			
			string titleString = 		XmlParser.ParseUrlAttribute ("title", 				rootElem, String.Empty);
			string imagetitleString = 		XmlParser.ParseUrlAttribute ("imagetitle", 			rootElem, String.Empty);
			string videotitleString = 		XmlParser.ParseUrlAttribute ("videotitle", 			rootElem, String.Empty);		
			
			
			string descriptionString = 	XmlParser.ParseUrlAttribute ("description", 		rootElem, String.Empty);
			string imagedescriptionString = XmlParser.ParseUrlAttribute ("imagedescription", rootElem, String.Empty);
			string videodescriptionString = XmlParser.ParseUrlAttribute ("videodescription", rootElem, String.Empty);
				
			string imagerelatedUrlString = XmlParser.ParseUrlAttribute ("imagerelatedUrl", rootElem, String.Empty);
			
			string imageUrlString = 		XmlParser.ParseUrlAttribute ("imageUrl", 			rootElem, String.Empty);
			string videoUrlString = 		XmlParser.ParseUrlAttribute ("videoUrl", 			rootElem, String.Empty);
			string generalUrlString = 		XmlParser.ParseUrlAttribute ("generalUrl", 			rootElem, String.Empty);
			
			string imagevoiceoverString = XmlParser.ParseUrlAttribute ("imagevoiceoverUrl", rootElem, String.Empty);
			string videovoiceoverString = XmlParser.ParseUrlAttribute ("videovoiceoverUrl", rootElem, String.Empty);
			
			string datasetNameString = 		XmlParser.ParseUrlAttribute ("datasetName", 		rootElem, String.Empty);

			DataPatch patch = new DataPatch(id, document, Application.Get().GetObjectById(targetBody), texUrlString, "dataPatch");
			// The fields are set directly instead of through the property setters, so no mesh is
			// built and no texture download is queued here. A later call to NewGenerateMesh does
			// both.
			patch._upperLeft = upperLeft;
			patch._lowerLeft = lowerLeft;
			patch._upperRight = upperRight;
			patch._lowerRight = lowerRight;
			patch._upperLeftv3 = (Vector3)patch._targetObject.GetSpheroidBody().referenceEllipsoid.CentricLatLonAltToCentricVector (new Vector3d (upperLeft.x * Mathf.Deg2Rad, upperLeft.y * Mathf.Deg2Rad, 0f)).normalized;
			patch._lowerLeftv3 = (Vector3)patch._targetObject.GetSpheroidBody().referenceEllipsoid.CentricLatLonAltToCentricVector (new Vector3d (lowerLeft.x * Mathf.Deg2Rad, lowerLeft.y * Mathf.Deg2Rad, 0f)).normalized;
			patch._upperRightv3 = (Vector3)patch._targetObject.GetSpheroidBody().referenceEllipsoid.CentricLatLonAltToCentricVector (new Vector3d (upperRight.x * Mathf.Deg2Rad, upperRight.y * Mathf.Deg2Rad, 0f)).normalized;
			patch._lowerRightv3 = (Vector3)patch._targetObject.GetSpheroidBody().referenceEllipsoid.CentricLatLonAltToCentricVector (new Vector3d (lowerRight.x * Mathf.Deg2Rad, lowerRight.y * Mathf.Deg2Rad, 0f)).normalized;
			patch._date = date;
			patch._datefrom = datefromString;
			patch._dateto = datetoString;
			patch._title = titleString;
			patch._imagetitle = imagetitleString;
			patch._videotitle = videotitleString;
			patch._description = descriptionString;
			patch._imagedescription = imagedescriptionString;
			patch._videodescription = videodescriptionString;
			patch._imagerelatedUrl = imagerelatedUrlString;
			patch._videothumbnailurl = videothumbnailString;
			patch._imageUrl = imageUrlString;
			patch._videoUrl = videoUrlString;
			patch._generalUrl = generalUrlString;
			patch._datasetName = datasetNameString;
			patch._imagevoiceover = imagevoiceoverString;
			patch._videovoiceover = videovoiceoverString;
			
			// The scene object created when the texture arrives takes this name, and
			// isDownloadDone searches the scene for it.
			patch.name = id;
			
			string thumbnailURL = XmlParser.ParseUrlAttribute ("thumbnailUrl", rootElem, String.Empty);
			
			// Fallback order for the general thumbnail: thumbnailUrl, then imagethumbnailUrl, then
			// videothumbnailUrl.
			if ( thumbnailURL == String.Empty ) 
			{
				if (imagethumbnailString != String.Empty) 
				{
					thumbnailURL = imagethumbnailString;
				}
				else if (imagethumbnailString == String.Empty && videothumbnailString != String.Empty)
				{
					thumbnailURL = videothumbnailString;
				}
				else if (videothumbnailString == String.Empty && imagethumbnailString != String.Empty)
				{
					thumbnailURL = imagethumbnailString;
				}
			}
			// The general, video and image thumbnails are queued separately, and each callback
			// fills only its own field, even when two of them share a URL.
			if (thumbnailURL != String.Empty) {
				DownloadManager.Get ().AddDownload (DownloadQueueLocation.Immediate, DownloadPriority.Urgent, thumbnailURL, null, patch.ThumbnailDownloaded, null, 3);
			}
			
			if (videothumbnailString != String.Empty) {
				DownloadManager.Get ().AddDownload (DownloadQueueLocation.Immediate, DownloadPriority.Urgent, videothumbnailString, null, patch.VideoThumbnailDownloaded, null, 3);
			}
			
			if (imagethumbnailString != String.Empty) {
				DownloadManager.Get ().AddDownload (DownloadQueueLocation.Immediate, DownloadPriority.Urgent, imagethumbnailString, null, patch.ImageThumbnailDownloaded, null, 3);
			}
			
			return patch;
		}

		[ExposedFunction]
		public void NewGenerateMesh ()
		{
			// TESS cells per side give (TESS+1)^2 = 961 vertices and TESS*TESS*2 = 1800 triangles.
			int TESS = 30;
			List <Vector3> vertexList = new List <Vector3> ();
			List <Vector2> uvList = new List <Vector2> ();
			for (int i = 0; i <= TESS; i++)
			{
				for (int j = 0; j <= TESS; j++)
				{
					// i runs left to right along both the lower and the upper edge, then j runs
					// from the lower point to the upper point, so the vertex index is
					// i*(TESS+1)+j. Slerp between unit vectors keeps each vertex on the unit
					// sphere. Example: i=15, j=0 is the spherical midpoint of the lower edge.
					Vector3 _lowerSlerped = Vector3.Slerp (_lowerLeftv3, _lowerRightv3, (float)i / (float)TESS);
					Vector3 _upperSlerped = Vector3.Slerp (_upperLeftv3, _upperRightv3, (float)i / (float)TESS);
					Vector3 p = Vector3.Slerp (_lowerSlerped, _upperSlerped, (float)j / (float)TESS);
					vertexList.Add (p);
					// UV u follows i and v follows j, so u=0 maps to the left corners and v=0 to
					// the lower edge.
					uvList.Add (new Vector2 ((float)i / (float)TESS, (float)j / (float)TESS));
				}
			}
			mesh.vertices = vertexList.ToArray ();
			mesh.uv = uvList.ToArray ();
			vertexList.Clear ();
			vertexList = null;
			uvList.Clear ();
			uvList = null;

			int[] ind = new int [TESS * TESS * 2 * 3];
			for (int i = 0; i < TESS; i ++)
			{
				for (int j = 0; j < TESS; j++)
				{
					// Each cell gives two triangles from rows i and i+1. Example with TESS=30,
					// i=0, j=0: (0, 1, 31) and (31, 1, 32).
					ind [(i * TESS + j) * 6] = 		(i) * (TESS + 1) + (j);
					ind [(i * TESS + j) * 6 + 1] = 	(i) * (TESS + 1) + (j + 1);
					ind [(i * TESS + j) * 6 + 2] = 	(i + 1) * (TESS + 1) + (j);
					ind [(i * TESS + j) * 6 + 3] = 	(i + 1) * (TESS + 1) + (j);
					ind [(i * TESS + j) * 6 + 4] = 	(i) * (TESS + 1) + (j + 1);
					ind [(i * TESS + j) * 6 + 5] = 	(i + 1) * (TESS + 1) + (j + 1);
				}
			}
			mesh.triangles = ind;
			// Bounds and normals must be recalculated after the vertices and triangles change, or
			// culling and lighting use stale data.
			mesh.RecalculateBounds ();
			mesh.RecalculateNormals ();
			
			// Later rebuilds reuse the existing scene object, which already references this mesh,
			// so no new download is queued.
			if (gO == null)
			{
				// A URL ending in .unity3d is loaded as an asset bundle; any other URL is loaded
				// as an image.
				if (textureURL.EndsWith(".unity3d"))
				{
					DownloadManager.Get ().AddDownload (DownloadQueueLocation.Immediate, 
						DownloadPriority.Urgent, 
						textureURL, 
						null, 
						TextureDownloadedAsAsset, 
						null, 
						3);
				}
				else
				{
					DownloadManager.Get ().AddDownload (DownloadQueueLocation.Immediate, 
						DownloadPriority.Urgent, 
						textureURL, 
						null, 
						TextureDownloadedAsImage, 
						null, 
						3);
				}
			}
		}
		
		private void TextureDownloadedAsImage(Download download, WWW webObject)
		{
			// Any earlier scene object is destroyed first, so overlapping downloads leave a single
			// object.
			DestroyGameObject ();
			
			gO = new GameObject (name);
			MeshFilter filter = gO.AddComponent (typeof (MeshFilter)) as MeshFilter;
			filter.mesh = mesh;
			MeshRenderer meshRenderer = gO.AddComponent (typeof (MeshRenderer)) as MeshRenderer;
			
			meshRenderer.material = new Material (Shader.Find ("Explorer/DataPatch"));
			meshRenderer.material.SetColor ("_SpecColor", Color.black);
			// This must come after gO and its material exist, because the alpha setter writes to
			// the material only when gO is set.
			alpha = _alpha;
			meshRenderer.material.mainTexture = webObject.texture;
			// Clamp keeps the image edges from wrapping across the patch border.
			meshRenderer.material.mainTexture.wrapMode = TextureWrapMode.Clamp;
			// Parented at the body's origin with no rotation, so the unit-sphere vertices are in
			// the body's local frame, scaled by distanceAboveSurface.
			gO.transform.parent = _targetObject.transform;
			gO.transform.localPosition = Vector3.zero;
			gO.transform.localScale = new Vector3(_distanceAboveSurface, _distanceAboveSurface, _distanceAboveSurface);
			gO.transform.localEulerAngles = Vector3.zero;
		}
		
		private void TextureDownloadedAsAsset(Download download, WWW webObject)
		{
			DestroyGameObject ();
			
			gO = new GameObject (name);
			AssetBundle bundle = webObject.assetBundle;
			MeshFilter filter = gO.AddComponent (typeof (MeshFilter)) as MeshFilter;
			filter.mesh = mesh;
			MeshRenderer meshRenderer = gO.AddComponent (typeof (MeshRenderer)) as MeshRenderer;
			
			meshRenderer.material = new Material (Shader.Find ("Explorer/DataPatch"));
			meshRenderer.material.SetColor ("_SpecColor", Color.black);
			alpha = _alpha;
			
			// The texture's asset name is the last URL path segment up to its first dot. Example:
			// .../maps/ocean.unity3d loads "ocean".
			string [] assetBundleNamePieces = textureURL.Split (new [] {'/'});
			
			meshRenderer.material.mainTexture = bundle.
								Load (assetBundleNamePieces [assetBundleNamePieces.Length - 1].
								Split (new [] {'.'}) [0], 
								typeof (Texture2D)) as Texture2D;
			
			gO.transform.parent = _targetObject.transform;
			gO.transform.localPosition = Vector3.zero;
			gO.transform.localScale = new Vector3(_distanceAboveSurface, _distanceAboveSurface, _distanceAboveSurface);
			gO.transform.localEulerAngles = Vector3.zero;
			// Unload(false) frees the bundle but keeps the loaded texture that the material now
			// uses.
			bundle.Unload (false);
		}
		
		/// <summary>
		/// The thumbnail callbacks only store the received texture for the matching property.
		/// </summary>
		private void ThumbnailDownloaded(Download download, WWW webObject)
		{
			_thumbnail = webObject.texture;
		}
		
		private void VideoThumbnailDownloaded(Download download, WWW webObject)
		{
			_videothumbnail = webObject.texture;
		}
		
		private void ImageThumbnailDownloaded(Download download, WWW webObject)
		{
			_imagethumbnail = webObject.texture;
		}
		
		/// <summary>
		/// Destroys the scene object and frees unused assets on either disposal path. The target
		/// reference is released only on explicit disposal, and base.Dispose runs in every case.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (!disposed)
			{
				if (gO != null)
				{
					UnityEngine.Object.Destroy (gO);
					Resources.UnloadUnusedAssets ();
				}
				if (disposing)
				{
					_targetObject = null;
				}
			}
			base.Dispose (disposing);
		}
		
		/// <summary>
		/// Destroys the scene object and clears the reference, so the next NewGenerateMesh queues a
		/// fresh texture download.
		/// </summary>
		[ExposedFunction]
		public void DestroyGameObject ()
		{
			if (gO != null)
			{
				UnityEngine.Object.Destroy (gO);
				gO = null;
				Resources.UnloadUnusedAssets ();
			}
		}
		
		[ExposedMember]
		public bool isDownloadDone
		{
			get
			{
				// True once any scene object with this patch's name exists; the texture callbacks
				// create one.
				return (GameObject.Find (name)) ? true : false;
			}
		}
		
		[ExposedMember]
		public float downloadProgress
		{
			get
			{
				// Progress of the main texture download only; thumbnails are not counted.
				return DownloadManager.Get().GetDownloadProgress(textureURL);
			}
		}

	}
}
