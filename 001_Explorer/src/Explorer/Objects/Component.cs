using System;
using Common;
using EcmaScript;

namespace Explorer.Objects
{
	/// <summary>
	/// A part of a scene object (a body, an orbit line, placemarks, a texture patch). The object
	/// it belongs to calls its hooks while the component is active.
	/// </summary>
	public abstract class Component : Object, IIdentifiable
	{
		private WeakSystemObject _parent;
		private string _id;

		/// <summary>
		/// Set by SystemObject.SetActiveStateOfComponentsOfType; an inactive component is hidden
		/// and its owner skips its hooks.
		/// </summary>
		[ExposedMember]
		public bool isComponentActive = true;

		protected Component(SystemObject parent, string id)
		{
			this._parent = parent;
			this._id = id;
		}

		[ExposedMember]
		public SystemObject parent
		{
			get { return this._parent; }
		}

		[ExposedMember]
		public string id
		{
			get { return this._id; }
		}

		public virtual string TypeName()
		{
			return "Component";
		}

		[ExposedFunction]
		public virtual void Show()
		{
		}

		[ExposedFunction]
		public virtual void Hide()
		{
		}

		/// <summary>
		/// Hides at once, without any fade.
		/// </summary>
		public virtual void ForceHide()
		{
			this.Hide();
		}

		protected override void Dispose(bool disposing)
		{
			if (!this.disposed && disposing)
			{
				this._parent = null;
			}

			base.Dispose(disposing);
		}
	}
}
