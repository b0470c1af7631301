using System;
using UnityEngine;
using Common.Xml;
using EcmaScript;

namespace Explorer.Document.Content
{
	/// <summary>
	/// A video of a document: a BaseImage over the VideoBase that VideoFactory builds from its XML.
	/// The video is also the image layer of its id, which the video commands drive by name.
	/// </summary>
	public class Video : BaseImage
	{
		private VideoBase _videoBase;
		private int lastUpdateFrame = -1;

		public Video(string id, Document parentDocument, VideoBase videoBase) : base(id, parentDocument)
		{
			type = Type.Video;
			_videoBase = videoBase;

			BaseImageLayer layer = new BaseImageLayer();
			layer.name = id;
			layer.baseImage = this;
			BaseImageCollection.SetLayer(id, layer);
		}

		/// <summary>
		/// Null when the video's kind is not available here.
		/// </summary>
		[ExposedMember]
		public VideoBase videoBase
		{
			get { return _videoBase; }
		}

		/// <summary>
		/// Ready once the video has a player that is not still loading.
		/// </summary>
		[ExposedMember]
		public override bool isReady
		{
			get
			{
				return _videoBase != null && _videoBase.loadingState != VideoBase.LOADINGSTATE.LOADING;
			}
		}

		[ExposedMember]
		public override float volume
		{
			get { return base.volume; }
			set
			{
				base.volume = value;
				if (_videoBase != null)
				{
					_videoBase.volume = value;
				}
			}
		}

		public override Texture GetBaseTexture()
		{
			if (_videoBase == null)
			{
				return null;
			}
			return _videoBase.texture;
		}

		/// <summary>
		/// Both the document and the patches showing the video call this; the player advances once
		/// a frame.
		/// </summary>
		public override void Update()
		{
			if (lastUpdateFrame == Time.frameCount)
			{
				return;
			}
			lastUpdateFrame = Time.frameCount;
			if (_videoBase != null)
			{
				_videoBase.Update();
				_videoBase.OnTextureChange();
			}
		}

		/// <summary>
		/// Shows the video on the renderer at the current opacity.
		/// </summary>
		public void UpdateOpacity(UnityEngine.Renderer renderer)
		{
			if (renderer == null || renderer.material == null)
			{
				return;
			}
			Color color = renderer.material.color;
			color.a = opacity;
			renderer.material.color = color;
		}

		/// <summary>
		/// Reads a &lt;video id url video.type ...&gt; element; null without an id.
		/// </summary>
		public static Video Parse(XmlElement rootElem, Document document)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
			if (id == string.Empty)
			{
				return null;
			}
			Video video = new Video(id, document, VideoFactory.Spawn(rootElem));
			video.opacity = XmlParser.ParseFloatAttribute("opacity", rootElem, video.opacity);
			video.volume = XmlParser.ParseFloatAttribute("volume", rootElem, video.volume);
			return video;
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed && disposing)
			{
				// Only this video's own layer is taken down; a newer layer of the same name stays.
				if (BaseImageCollection.ContainsLayer(id) && BaseImageCollection.GetLayer(id).baseImage == this)
				{
					BaseImageCollection.RemoveLayer(id);
				}
				if (_videoBase != null)
				{
					_videoBase.Destroy();
					_videoBase.Dispose();
				}
				_videoBase = null;
			}

			base.Dispose(disposing);
		}
	}
}
