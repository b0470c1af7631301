/*
 * Maps an object's offset from the camera to a display position: within transitionDistance plus a
 * small fixed margin the offset is kept, and beyond it the distance is compressed by a 0.7 power
 * and capped at farDistance, with scaleFactor giving the shrink ratio.
 */
using System;

namespace Explorer
{
	public static class WorldTransform
	{
		public const double farDistance = 9000000.0;
		
		public static double transitionDistance = 2000000.0;

		public static void Transform(Vector3d objectPosition, Vector3d cameraPosition, 
										out UnityEngine.Vector3 transformedPosition, out double realDistance,
										out float displayDistance, out float scaleFactor)
		{
			var offset = objectPosition - cameraPosition;
			realDistance = offset.magnitude;

			if (realDistance <= transitionDistance + 0.304551)
			{
				displayDistance = (float)realDistance;
				transformedPosition = (UnityEngine.Vector3)offset;
				scaleFactor = 1.0f;
			}
			else
			{
				// For a real distance of 3,000,000, the display distance is 2,000,000 +
				// 1,000,000^0.7, about 2,015,849, giving a scaleFactor of about 0.672.
				displayDistance = (float)Math.Min(transitionDistance + Math.Pow(realDistance - transitionDistance, 0.7), farDistance);
				transformedPosition = ((UnityEngine.Vector3)offset).normalized * displayDistance;
				scaleFactor = (float)(displayDistance / realDistance);

			}
		}
	}
}
