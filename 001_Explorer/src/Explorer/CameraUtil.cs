using System;
using UnityEngine;

namespace Explorer
{
	public static class CameraUtil
	{
		/// <summary>
		/// The world size of one pixel at that distance, for a view of that many pixels high and
		/// that vertical field of view (degrees).
		/// </summary>
		public static float PixelToWorldFactor(float pixelHeight, float fieldOfView, float distance)
		{
			if (pixelHeight <= 0f)
			{
				return 0f;
			}
			return 2f * distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) / pixelHeight;
		}
	}
}
