using System;
using Explorer.Objects;
using EcmaScript;

namespace Explorer.Tools
{
	/// <summary>
	/// Measures the angle (degrees) between two picked objects as seen from the main camera,
	/// kept up to date while it shows.
	/// </summary>
	public class AngleRuler : Tool
	{
		private WeakSystemObject _firstObject;
		private WeakSystemObject _secondObject;
		private double _angle = 0.0;

		[ExposedMember]
		public SystemObject firstObject { get { return this._firstObject; } }
		[ExposedMember]
		public SystemObject secondObject { get { return this._secondObject; } }
		[ExposedMember]
		public double angle { get { return this._angle; } }

		/// <summary>
		/// Waits for two picks: the second-pick handler goes on the stack first, so the first
		/// pick reaches OnFirstSelection.
		/// </summary>
		public override void Activate()
		{
			this._firstObject = null;
			this._secondObject = null;
			this._angle = 0.0;
			this._isCurrentlySelecting = true;
			this._isCurrentlyDisplaying = false;
			this.isLineBetweebObjects = false;
			ToolsManager.Get().AddSelectionOverride(this.OnSecondSelection);
			ToolsManager.Get().AddSelectionOverride(this.OnFirstSelection);
		}

		public override void Deactivate()
		{
			this._isCurrentlySelecting = false;
			this._isCurrentlyDisplaying = false;
			this.isLineBetweebObjects = false;
			this._firstObject = null;
			this._secondObject = null;
		}

		private void OnFirstSelection(SystemObject sysBody)
		{
			this._firstObject = sysBody;
		}

		private void OnSecondSelection(SystemObject sysBody)
		{
			this._secondObject = sysBody;
			this._isCurrentlySelecting = false;
			this._isCurrentlyDisplaying = this.firstObject != null && this.secondObject != null;
			this.isLineBetweebObjects = this._isCurrentlyDisplaying;
			this.Update();
		}

		public override void Update()
		{
			SystemObject first = this.firstObject;
			SystemObject second = this.secondObject;
			Camera.Camera viewer = Application.Get().mainCamera;
			if (!this._isCurrentlyDisplaying || first == null || second == null || viewer == null)
			{
				return;
			}
			Vector3d toFirst = (first.worldPosition - viewer.position).normalized;
			Vector3d toSecond = (second.worldPosition - viewer.position).normalized;
			double cosine = Math.Max(-1.0, Math.Min(1.0, Vector3d.Dot(toFirst, toSecond)));
			this._angle = Math.Acos(cosine) * 180.0 / Math.PI;
		}
	}
}
