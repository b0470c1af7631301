using Explorer.Objects;
using EcmaScript;

namespace Explorer.Tools
{
	/// <summary>
	/// A tool that measures something between two picked objects, kept up to date while it shows;
	/// subclasses compute the measure.
	/// </summary>
	public abstract class TwoPickTool : Tool
	{
		private WeakSystemObject _firstObject;
		private WeakSystemObject _secondObject;
		protected double _measure = 0.0;

		[ExposedMember]
		public SystemObject firstObject { get { return this._firstObject; } }
		[ExposedMember]
		public SystemObject secondObject { get { return this._secondObject; } }

		/// <summary>
		/// Waits for two picks: the second-pick handler goes on the stack first, so the first
		/// pick reaches OnFirstSelection.
		/// </summary>
		public override void Activate()
		{
			this._firstObject = null;
			this._secondObject = null;
			this._measure = 0.0;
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
			if (this._isCurrentlyDisplaying && first != null && second != null)
			{
				this.Measure(first, second);
			}
		}

		/// <summary>Sets _measure from the two picks (both present).</summary>
		protected abstract void Measure(SystemObject first, SystemObject second);
	}
}
