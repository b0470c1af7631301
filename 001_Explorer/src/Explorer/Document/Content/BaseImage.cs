using System;
using UnityEngine;
using EcmaScript;

namespace Explorer.Document.Content
{
	/// <summary>
	/// Content that shows as a texture: a still image or a video. Layers fade it through opacity
	/// and volume.
	/// </summary>
	public abstract class BaseImage : Content
	{
		public enum Type
		{
			Image,
			Video
		}

		[ExposedMember]
		public Type type = Type.Image;

		/// <summary>
		/// 0 is invisible, 1 fully shown.
		/// </summary>
		[ExposedMember]
		public float opacity = 1f;

		private float _volume = 1f;

		protected BaseImage(string id, Document parentDocument) : base(id, parentDocument)
		{
		}

		public abstract Texture GetBaseTexture();

		/// <summary>
		/// The video this image is, or null for a still image.
		/// </summary>
		public Video video
		{
			get { return this as Video; }
		}

		[ExposedMember]
		public virtual float volume
		{
			get { return _volume; }
			set { _volume = value; }
		}

		[ExposedMember]
		public virtual int width
		{
			get
			{
				Texture texture = GetBaseTexture();
				return texture != null ? texture.width : 0;
			}
		}

		[ExposedMember]
		public virtual int height
		{
			get
			{
				Texture texture = GetBaseTexture();
				return texture != null ? texture.height : 0;
			}
		}
	}
}
