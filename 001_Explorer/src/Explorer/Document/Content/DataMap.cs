using System;
using UnityEngine;
using EcmaScript;
using Common;

namespace Explorer.Document.Content
{
	/// <summary>
	/// A DataMap is a texture that contains information that our Unity shaders can parse.
	/// It is a 2D representation of a 1D value over time.
	/// Currently it is 1 line high and encodes a 16-bit value in each pixel's green and blue channels.
	/// The leftmost pixel is the starting time and the rightmost pixel is the end time.
	/// When Unity samples this texture, it will interpolate values between the pixels (4 texels).
	/// </summary>
	public class DataMap : IDisposable, IDownloadProgress
	{
		private Texture2D _dataTex;

		/// <summary>
		/// Constructor
		/// </summary>
		public DataMap(string dataTexUrl)
		{
			this.dataTexUrl = dataTexUrl;
			DownloadManager.Get().AddDownload(
															DownloadQueueLocation.Front,
															DownloadPriority.Urgent,
															dataTexUrl,
															null,
															DataMapDownloadFinished,
															null
														);
		}

		/// <summary>
		/// Returns the texture of the data map.
		/// </summary>
		[ExposedMember]
		public Texture2D dataTex
		{
			get { return _dataTex; }
		}

		private void DataMapDownloadFinished(Download download, WWW webObject)
		{
			// The texture replaces any earlier one without being destroyed; clamping stops edge
			// samples from wrapping to the other end of the time range.
			this._dataTex = webObject.texture;
			this._dataTex.wrapMode = TextureWrapMode.Clamp; 
		}

		/// <summary>
		/// Returns the decoded value from the DataMap texture at the x, y pixel position.
		/// </summary>
		public Color CheckPixel(int x, int y)
		{
			if (this._dataTex != null) 
			{ 
				return this._dataTex.GetPixel(x, y); 
			};
			// An unloaded texture reads as opaque-free red, with zero green and blue, so decoded
			// values fall back to numOffset.
			return new Color(1.0f, 0.0f, 0.0f, 0.0f); 
		}

		public string GetValueFromColor(Color color, ValueDefinition vD)
		{
			if (Application.Get().mainCamera.objectUnderMouse != null && Application.Get().mainCamera.objectUnderMouse.displayName == "Earth")
			{
				// The value is only produced while the pointer is over the object named Earth;
				// otherwise the text is empty. Green carries the high part scaled by 255 and blue
				// the low part. For g = 1/255 and b = 2/255 the raw value is 255 + 2 = 257 before
				// scaling and offset.
				float value = (((int)(color.g * 255f* 255f)) + ((int)(color.b * 255f))) * vD.scalingFactor + vD.numOffset;
				return value.ToString(vD.formatString) + " " + vD.units;
			}
			return string.Empty;
		}

		public Color GetColorFromColor(Color color, ValueDefinition vD)
		{
			float value = (((int)(color.g * 255f* 255f)) + ((int)(color.b * 255f))) * vD.scalingFactor + vD.numOffset;

			for (int i = 0; i < vD.colors.Length-1; i++)
			{
				// Bands start at bottom and are interval wide; values above the last band and any
				// value with one colour get the last colour.
				if (value < i * vD.interval + vD.interval + vD.bottom) 
				{ 
					return vD.colors[i]; 
				}
			}
			return vD.colors[vD.colors.Length - 1];
		}
		public Color GetAquariusColorFromColor(Color color, ValueDefinition vD)
		{
			float value = (((int)(color.g * 255f* 255f)) + ((int)(color.b * 255f))) * vD.scalingFactor + vD.numOffset;

			int result;
			// The arctangent curve maps values into a range from 0 up to 250, centred at a value
			// of 35. Scaling by colour count over 255 keeps the index below the last colour.
			float alpha = 125f * (Mathf.Atan(0.5f * value - 17.5f) / Mathf.Atan(17.5f) + 1f);
			alpha = alpha * (vD.colors.Length-1) / 255f;
			result = (int)alpha;

			return vD.colors[result];
		}

		public float GetCursorPositionFromColor(Color color, ValueDefinition vD)
		{
			float value = (((int)(color.g * 255f* 255f)) + ((int)(color.b * 255f))) * vD.scalingFactor + vD.numOffset;
			// Gives 0 at bottom and 1 at bottom plus variation, clamped at both ends.
			return Mathf.Clamp01((value - vD.bottom)/vD.variation);
		}
		public float GetAquariusCursorPositionFromColor(Color color, ValueDefinition vD)
		{
			float value = (((int)(color.g * 255f* 255f)) + ((int)(color.b * 255f))) * vD.scalingFactor + vD.numOffset;
			float result;
			result = 125f * (Mathf.Atan(0.5f * value - 17.5f) / Mathf.Atan(17.5f) + 1f);
			return Mathf.Clamp01(result / 255f);
		}

		/// <summary>
		/// Returns whether the Resource is fully downloaded or not.
		/// </summary>
		[ExposedMember]
		public bool isDownloadDone
		{
			get
			{
				return this.isReady;
			}
		}

		/// <summary>
		/// Returns whether the Resource is fully downloaded or not.
		/// </summary>
		[ExposedMember]
		public bool isReady
		{
			get
			{
				// A URL that was never queued or already finished counts as ready, so a failed
				// download also reports ready with no texture.
				if (DownloadManager.Get().IsDownloadInQueue(this.dataTexUrl)) { return false; }
				if (DownloadManager.Get().IsDownloading(this.dataTexUrl)) { return false; }
				return true;
			}
		}


		/// <summary>
		/// A value from zero to one representing the whole resource's download progress.
		/// </summary>
		[ExposedMember]
		public float downloadProgress
		{
			get
			{
				if (DownloadManager.Get().IsDownloadInQueue(this.dataTexUrl)) { return 0; }
				if (!DownloadManager.Get().IsDownloading(this.dataTexUrl)) { return 1.0f; }

				return DownloadManager.Get().GetDownloadProgress(this.dataTexUrl);
			}
		}
#region IDisposable methods
		#region fields

		protected bool disposed;
		private string dataTexUrl = string.Empty;
		#endregion //fields

		/// <summary>
		/// Dispose method for the IDisposable interface.  Must not be virtual.
		/// Do Not Override this method.  Override Dispose(bool disposing).
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// The main non-virtual Dispose method, called by child classes.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if (!disposed) 
			{
				// Destroy accepts a null texture when the download never finished.
				UnityEngine.Object.Destroy(_dataTex);

				disposed = true;
			}
		}

		/// <summary>
		/// Returns whether or not the IDisposable object has been disposed.
		/// </summary>
		public bool isDisposed { get { return disposed; } }
#endregion // IDisposable methods


	}
}
