using UnityEngine;
using EcmaScript;

namespace Explorer.Objects
{
	/// <summary>
	/// An image on the screen centred on a viewport point (z the depth along the view; behind
	/// the camera it is hidden), pixelSize pixels large. In the main camera's pass it reports the
	/// pointer over it, or off it (mouseOut tells the owner whether it already heard).
	/// </summary>
	public class ImageLabel : AbstractObject
	{
		private GameObject gameObject;
		private GUITexture _guiTexture;

		[ExposedMember]
		public bool isActive = true;
		public Vector3 normalizedScreenPosition = Vector3.zero;
		[ExposedMember]
		public Vector2 pixelSize = new Vector2(32f, 32f);
		public bool mouseOut = true;

		public LabelMouseDelegate onMouseOverDelegate;
		public LabelMouseDelegate onMouseOutDelegate;

		public ImageLabel()
		{
			this.gameObject = new GameObject("ImageLabel");
			this.gameObject.layer = 9;
			this._guiTexture = this.gameObject.AddComponent<GUITexture>();
			this._guiTexture.enabled = false;
		}

		public GUITexture guiTexture
		{
			get { return this._guiTexture; }
		}

		[ExposedMember]
		public Texture texture
		{
			get { return this._guiTexture.texture; }
			set { this._guiTexture.texture = value; }
		}

		/// <summary>
		/// The screen rectangle of the image in pixels (y up).
		/// </summary>
		public Rect screenRect
		{
			get
			{
				float x = this.normalizedScreenPosition.x * Screen.width;
				float y = this.normalizedScreenPosition.y * Screen.height;
				return new Rect(x - this.pixelSize.x * 0.5f, y - this.pixelSize.y * 0.5f, this.pixelSize.x, this.pixelSize.y);
			}
		}

		public override void PostCameraUpdate(Camera.Camera explorerCamera)
		{
			if (explorerCamera.id != "main")
			{
				return;
			}

			bool visible = this.doRender && this.isActive && this.normalizedScreenPosition.z > 0f;
			this._guiTexture.enabled = visible;
			this.gameObject.transform.position = new Vector3(this.normalizedScreenPosition.x, this.normalizedScreenPosition.y, 0f);
			this._guiTexture.pixelInset = new Rect(-this.pixelSize.x * 0.5f, -this.pixelSize.y * 0.5f, this.pixelSize.x, this.pixelSize.y);

			bool isOver = visible && this.screenRect.Contains(new Vector2(Input.mousePosition.x, Input.mousePosition.y));
			if (isOver)
			{
				if (this.onMouseOverDelegate != null)
				{
					this.onMouseOverDelegate(explorerCamera);
				}
			}
			else if (this.onMouseOutDelegate != null)
			{
				this.onMouseOutDelegate(explorerCamera);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					this.onMouseOverDelegate = null;
					this.onMouseOutDelegate = null;
				}
				if (this.gameObject != null)
				{
					UnityEngine.Object.Destroy(this.gameObject);
					this.gameObject = null;
				}
			}

			base.Dispose(disposing);
		}
	}
}
