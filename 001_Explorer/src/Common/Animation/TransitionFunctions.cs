/*
 * Linear blends of floats, colours and 2D vectors for TransitionController, where t of 0 gives
 * from and 1 gives to.
 */
using UnityEngine;

namespace Common.Animation
{
	/// <summary>
	/// Blend functions for TransitionController.
	/// </summary>
	public static class TransitionFunctions
	{
		public static float TransitionFloat(float from, float to, float t)
		{
			// From 2 to 6 at t 0.25 gives 2 + 4 × 0.25 = 3.
			return from + (to - from) * t;
		}

		public static Color TransitionColor(Color from, Color to, float t)
		{
			return Color.Lerp(from, to, t);
		}

		public static Vector2 TransitionVector2(Vector2 from, Vector2 to, float t)
		{
			return Vector2.Lerp(from, to, t);
		}
	}
}
