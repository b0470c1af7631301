using Explorer.Objects;
using EcmaScript;

namespace Explorer.Tools
{
	/// <summary>
	/// Measures the distance between two picked objects (kilometres, between their centres).
	/// </summary>
	public class Ruler : TwoPickTool
	{
		[ExposedMember]
		public double distance { get { return this._measure; } }

		public override void Activate()
		{
			this.isToolRulerOn = true;
			base.Activate();
		}

		public override void Deactivate()
		{
			this.isToolRulerOn = false;
			base.Deactivate();
		}

		protected override void Measure(SystemObject first, SystemObject second)
		{
			this._measure = (second.worldPosition - first.worldPosition).magnitude;
		}
	}
}
