using System;
using Explorer.Objects;
using EcmaScript;

namespace Explorer.Tools
{
	/// <summary>
	/// Measures the distance between two picked objects (kilometres, between their centres),
	/// kept up to date while it shows.
	/// </summary>
	public class Ruler : Tool
	{
		private WeakSystemObject _firstObject;
		private WeakSystemObject _secondObject;
		private double _distance = 0.0;

		[ExposedMember]
		public SystemObject firstObject { get { return this._firstObject; } }
		[ExposedMember]
		public SystemObject secondObject { get { return this._secondObject; } }
		[ExposedMember]
		public double distance { get { return this._distance; } }

		/// <summary>
		/// Waits for two picks: the second-pick handler goes on the stack first, so the first
		/// pick reaches OnFirstSelection.
		/// </summary>
		public override void Activate()
		{
			this._firstObject = null;
			this._secondObject = null;
			this._distance = 0.0;
			this._isCurrentlySelecting = true;
			this._isCurrentlyDisplaying = false;
			this.isToolRulerOn = true;
			this.isLineBetweebObjects = false;
			ToolsManager.Get().AddSelectionOverride(this.OnSecondSelection);
			ToolsManager.Get().AddSelectionOverride(this.OnFirstSelection);
		}

		public override void Deactivate()
		{
			this._isCurrentlySelecting = false;
			this._isCurrentlyDisplaying = false;
			this.isToolRulerOn = false;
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
			if (this._isCurrentlyDisplaying && first != null && second != null)
			{
				this._distance = (second.worldPosition - first.worldPosition).magnitude;
			}
		}
	}
}
