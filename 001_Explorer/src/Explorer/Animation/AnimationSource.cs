namespace Explorer.Animation
{
	using System;

	using Common.Xml;
	using Explorer.Objects;

	/// <summary>
	/// Moves or turns its scene object: the object calls Update each frame and LateUpdate after
	/// every object's Update, while its animation is active (or always, with
	/// updateEvenWhileSuppressed). Built from its element by its class's static Parse.
	/// </summary>
	public abstract class AnimationSource : IDisposable
	{
		private WeakSystemObject _parent;

		public bool disposed = false;

		protected AnimationSource(SystemObject parent)
		{
			this._parent = parent;
		}

		public SystemObject parent
		{
			get { return this._parent; }
		}

		/// <summary>
		/// Runs even while the object is suppressed in every camera.
		/// </summary>
		public virtual bool updateEvenWhileSuppressed
		{
			get { return false; }
		}

		/// <summary>
		/// Reads the element's settings; the sources read their own attributes first.
		/// </summary>
		public virtual void Parse(XmlElement rootElem)
		{
		}

		public abstract void Update();

		public abstract void LateUpdate();

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					this._parent = null;
				}
				this.disposed = true;
			}
		}
	}
}
