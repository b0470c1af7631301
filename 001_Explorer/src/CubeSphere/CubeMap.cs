using System;
using UnityEngine;
using Common;
using Common.Xml;
using EcmaScript;

namespace CubeSphere
{
	/// <summary>
	/// Six face textures of a sphere drawn as a cube. The url attribute is a pattern whose {face}
	/// is replaced by each face name (posx, negx, posy, negy, posz, negz). The faces are fetched on
	/// the first Update, at downloadPriority.
	/// </summary>
	public class CubeMap : IDisposable, IDownloadProgress
	{
		public static readonly string[] faceNames = { "posx", "negx", "posy", "negy", "posz", "negz" };

		public DownloadPriority downloadPriority = DownloadPriority.Medium;

		private string[] faceUrls;
		private Texture2D[] _faces;
		private bool[] faceDone;
		private bool requested;
		private bool disposed;

		public CubeMap(string[] faceUrls)
		{
			this.faceUrls = faceUrls;
			_faces = new Texture2D[faceUrls.Length];
			faceDone = new bool[faceUrls.Length];
		}

		/// <summary>
		/// Null when the element has no url pattern with {face}.
		/// </summary>
		public static CubeMap Parse(XmlElement rootElem)
		{
			string pattern = XmlParser.ParseUrlAttribute("url", rootElem, string.Empty);
			if (pattern == string.Empty || !pattern.Contains("{face}"))
			{
				return null;
			}
			string[] urls = new string[faceNames.Length];
			for (int i = 0; i < faceNames.Length; i++)
			{
				urls[i] = pattern.Replace("{face}", faceNames[i]);
			}
			CubeMap cubeMap = new CubeMap(urls);
			cubeMap.downloadPriority = XmlParser.ParseEnumAttribute<DownloadPriority>("downloadPriority", rootElem, cubeMap.downloadPriority);
			return cubeMap;
		}

		/// <summary>
		/// The face textures in faceNames order; a face is null until it arrives.
		/// </summary>
		[ExposedMember]
		public Texture2D[] faces
		{
			get { return _faces; }
		}

		/// <summary>
		/// Ready when every face has arrived.
		/// </summary>
		[ExposedMember]
		public bool isReady
		{
			get
			{
				for (int i = 0; i < _faces.Length; i++)
				{
					if (_faces[i] == null)
					{
						return false;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Done when every face has arrived or failed.
		/// </summary>
		[ExposedMember]
		public bool isDownloadDone
		{
			get
			{
				for (int i = 0; i < faceDone.Length; i++)
				{
					if (!faceDone[i])
					{
						return false;
					}
				}
				return true;
			}
		}

		[ExposedMember]
		public float downloadProgress
		{
			get
			{
				if (!requested)
				{
					return 0f;
				}
				float total = 0f;
				for (int i = 0; i < faceUrls.Length; i++)
				{
					total += faceDone[i] ? 1f : DownloadManager.Get().GetDownloadProgress(faceUrls[i]);
				}
				return total / faceUrls.Length;
			}
		}

		/// <summary>
		/// Asks for the faces once.
		/// </summary>
		public void Update()
		{
			if (requested || disposed)
			{
				return;
			}
			requested = true;
			for (int i = 0; i < faceUrls.Length; i++)
			{
				int face = i;
				DownloadManager.Get().AddDownload(
					DownloadQueueLocation.Back,
					downloadPriority,
					faceUrls[face],
					null,
					delegate(Download download, WWW webObject) { OnFaceDownloadDone(face, webObject); },
					delegate(Download download) { OnFaceDownloadFail(face, download); });
			}
		}

		private void OnFaceDownloadDone(int face, WWW webObject)
		{
			faceDone[face] = true;
			if (disposed)
			{
				return;
			}
			_faces[face] = webObject.texture;
			if (_faces[face] != null)
			{
				_faces[face].wrapMode = TextureWrapMode.Clamp;
			}
		}

		private void OnFaceDownloadFail(int face, Download download)
		{
			faceDone[face] = true;
			Explorer.Console.Get().Write("Error downloading cube map face: " + download.url, false);
		}

		public void Dispose()
		{
			if (!disposed)
			{
				for (int i = 0; i < faceUrls.Length; i++)
				{
					if (!faceDone[i])
					{
						DownloadManager.Get().RemoveFromQueue(faceUrls[i]);
					}
					if (_faces[i] != null)
					{
						UnityEngine.Object.Destroy(_faces[i]);
						_faces[i] = null;
					}
				}
				disposed = true;
			}
		}
	}
}
