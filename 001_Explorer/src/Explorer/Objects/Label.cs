using System;
using UnityEngine;
using EcmaScript;

namespace Explorer.Objects
{
	/// <summary>
	/// Called with the camera whose pass found the pointer over (or off) a label.
	/// </summary>
	public delegate void LabelMouseDelegate(Camera.Camera explorerCamera);

	/// <summary>
	/// A text label on the screen at a viewport point (normalizedScreenPosition, z the depth along
	/// the view; behind the camera it is hidden) shifted by a pixel offset. In 3D mode its text
	/// size follows its world size (scale, kilometres) at the distance of its world position.
	/// The owner sets its place each frame and calls ManualUpdate; a label nobody drives updates
	/// itself in the camera pass unless updateManuallyOnly.
	/// </summary>
	public class Label : AbstractObject
	{
		private const string DEFAULT_FONT = "Futura";
		private const int DEFAULT_FONT_SIZE = 14;

		private GameObject gameObject;
		private GUIText _guiText;
		private Font font;
		private GUIStyle measureStyle = new GUIStyle();
		private bool manuallyDriven = false;
		private int baseFontSize = DEFAULT_FONT_SIZE;

		[ExposedMember]
		public string displayText = string.Empty;
		/// <summary>
		/// A second line under the text, or null.
		/// </summary>
		[ExposedMember]
		public string additionalText = null;
		[ExposedMember]
		public bool isActive = true;
		[ExposedMember]
		public bool is3DActive = false;
		public bool updateManuallyOnly = false;

		/// <summary>
		/// World position (kilometres) of what the label names; its distance sizes the 3D text.
		/// </summary>
		public Vector3d position = Vector3d.zero;
		/// <summary>
		/// The point the 3D text turns about and the up direction it keeps, mirrored with flipX.
		/// </summary>
		public Vector3d originPosition = Vector3d.zero;
		public Vector3 originUp = Vector3.up;
		public bool flipX = false;

		public Vector3 normalizedScreenPosition = Vector3.zero;
		/// <summary>
		/// Pixels right and up from the screen point.
		/// </summary>
		public Vector2 offset = Vector2.zero;
		/// <summary>
		/// The world size of the text in 3D mode, in kilometres.
		/// </summary>
		[ExposedMember]
		public float scale = 1.0f;

		public LabelMouseDelegate onMouseOverDelegate;

		public Label(string text)
			: this(text, null)
		{
		}

		public Label(string text, Transform parent)
		{
			this.displayText = text;
			this.gameObject = new GameObject("Label " + text);
			this.gameObject.layer = 9;
			if (parent != null)
			{
				this.gameObject.transform.parent = parent;
			}
			this._guiText = this.gameObject.AddComponent<GUIText>();
			this._guiText.enabled = false;
			this.ChangeFont(DEFAULT_FONT, DEFAULT_FONT_SIZE);
		}

		public GUIText guiText
		{
			get { return this._guiText; }
		}

		[ExposedMember]
		public Color color
		{
			get { return this._guiText.material.color; }
			set { this._guiText.material.color = value; }
		}

		/// <summary>
		/// Uses the font of that name (from the fonts the font manager loads) at that size; a font
		/// that cannot be loaded leaves the current one and is written to the console.
		/// </summary>
		[ExposedFunction]
		public void ChangeFont(string fontName, int size)
		{
			Font newFont;
			try
			{
				newFont = FontManager.Get().Acquire(fontName, this._guiText);
			}
			catch (Exception exc)
			{
				Console.Get().Write("Label '" + this.displayText + "': " + exc.Message, true);
				return;
			}
			if (this.font != null && newFont != null && this.font != newFont)
			{
				FontManager.Get().Release(this.font, this._guiText);
			}
			if (newFont != null)
			{
				this.font = newFont;
			}
			this.baseFontSize = size;
			this._guiText.font = this.font;
			this._guiText.fontSize = size;
		}

		public void ManualUpdate(Camera.Camera explorerCamera)
		{
			this.manuallyDriven = true;
			this.Refresh(explorerCamera);
		}

		public override void PostCameraUpdate(Camera.Camera explorerCamera)
		{
			if (!this.updateManuallyOnly && !this.manuallyDriven)
			{
				this.Refresh(explorerCamera);
			}
		}

		/// <summary>
		/// The screen rectangle of the text in pixels (y up), left-aligned and vertically centred
		/// on its point.
		/// </summary>
		public Rect screenRect
		{
			get
			{
				this.measureStyle.font = this._guiText.font;
				this.measureStyle.fontSize = this._guiText.fontSize;
				Vector2 size = this.measureStyle.CalcSize(new GUIContent(this._guiText.text));
				float x = this.normalizedScreenPosition.x * Screen.width + this.offset.x;
				float y = this.normalizedScreenPosition.y * Screen.height + this.offset.y;
				return new Rect(x, y - size.y * 0.5f, size.x, size.y);
			}
		}

		/// <summary>
		/// Shows the text at its point for the main camera and reports the pointer over it.
		/// </summary>
		private void Refresh(Camera.Camera explorerCamera)
		{
			if (explorerCamera.id != "main")
			{
				return;
			}

			string text = string.IsNullOrEmpty(this.additionalText) ? this.displayText : this.displayText + "\n" + this.additionalText;
			bool visible = this.doRender && this.isActive && this.normalizedScreenPosition.z > 0f && !string.IsNullOrEmpty(text);
			this._guiText.enabled = visible;
			if (!visible)
			{
				return;
			}

			this._guiText.text = text;
			this.gameObject.transform.position = new Vector3(
				this.normalizedScreenPosition.x + this.offset.x / Screen.width,
				this.normalizedScreenPosition.y + this.offset.y / Screen.height,
				0f);

			if (this.is3DActive)
			{
				double distance = (this.position - explorerCamera.position).magnitude;
				double pixelsPerRadian = explorerCamera.pixelViewport.height / (2.0 * Math.Tan(explorerCamera.fieldOfView * 0.5 * Mathf.Deg2Rad));
				double pixels = distance > 0.0 ? this.scale / distance * pixelsPerRadian : this.baseFontSize;
				this._guiText.fontSize = (int)Math.Round(Math.Max(4.0, Math.Min(64.0, pixels)));
			}
			else
			{
				this._guiText.fontSize = this.baseFontSize;
			}

			if (this.onMouseOverDelegate != null && this.screenRect.Contains(new Vector2(Input.mousePosition.x, Input.mousePosition.y)))
			{
				this.onMouseOverDelegate(explorerCamera);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					if (this.font != null)
					{
						FontManager.Get().Release(this.font, this._guiText);
						this.font = null;
					}
					this.onMouseOverDelegate = null;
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
