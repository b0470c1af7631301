using System;
using Explorer.Objects;
using EcmaScript;

namespace Explorer.Tools
{
	/// <summary>
	/// Measures the angle (degrees) between two picked objects as seen from the main camera.
	/// </summary>
	public class AngleRuler : TwoPickTool
	{
		[ExposedMember]
		public double angle { get { return this._measure; } }

		protected override void Measure(SystemObject first, SystemObject second)
		{
			Camera.Camera viewer = Application.Get().mainCamera;
			if (viewer == null)
			{
				return;
			}
			Vector3d toFirst = (first.worldPosition - viewer.position).normalized;
			Vector3d toSecond = (second.worldPosition - viewer.position).normalized;
			double cosine = Math.Max(-1.0, Math.Min(1.0, Vector3d.Dot(toFirst, toSecond)));
			this._measure = Math.Acos(cosine) * 180.0 / Math.PI;
		}
	}
}
