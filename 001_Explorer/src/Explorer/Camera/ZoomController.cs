using System;
using EcmaScript;

namespace Explorer.Camera
{
	/// <summary>
	/// The distance of an orbiting camera from its target's centre, in target radii. The zoom
	/// level eases towards the target zoom level, evenly on a log scale.
	/// </summary>
	public class ZoomController
	{
		[ExposedMember]
		public double zoomLevel;
		[ExposedMember]
		public double targetZoomLevel;
		[ExposedMember]
		public double minZoomLevel = 1.05;
		[ExposedMember]
		public double maxZoomLevel = 1.0e7;
		/// <summary>
		/// The share of the remaining way covered per second.
		/// </summary>
		[ExposedMember]
		public double zoomRate = 5.0;

		public ZoomController(double zoomLevel)
		{
			this.zoomLevel = Clamp(zoomLevel);
			this.targetZoomLevel = this.zoomLevel;
		}

		/// <summary>
		/// Zooms in for a positive amount: each unit divides the target zoom level by e.
		/// </summary>
		[ExposedFunction]
		public void Zoom(double amount)
		{
			this.targetZoomLevel = Clamp(this.targetZoomLevel * Math.Exp(-amount));
		}

		[ExposedFunction]
		public void SetZoomLevel(double zoomLevel, bool immediately)
		{
			this.targetZoomLevel = Clamp(zoomLevel);
			if (immediately)
			{
				this.zoomLevel = this.targetZoomLevel;
			}
		}

		public void Update(double dt)
		{
			double k = Math.Min(1.0, this.zoomRate * dt);
			this.zoomLevel = Math.Exp(DoubleUtil.Lerp(Math.Log(this.zoomLevel), Math.Log(this.targetZoomLevel), k));
		}

		private double Clamp(double value)
		{
			return Math.Max(this.minZoomLevel, Math.Min(this.maxZoomLevel, value));
		}
	}
}
