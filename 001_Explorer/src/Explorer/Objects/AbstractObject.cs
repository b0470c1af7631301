using System.Collections.Generic;

namespace Explorer.Objects
{
	/// <summary>
	/// A scene object the application updates by itself: every one made is listed until it is
	/// disposed, and the application calls the per-frame and per-camera hooks of each.
	/// </summary>
	public abstract class AbstractObject : Object
	{
		private static readonly List<AbstractObject> _all = new List<AbstractObject>();

		/// <summary>
		/// The live objects, oldest first (a copy, so hooks may make or dispose objects).
		/// </summary>
		public static AbstractObject[] all
		{
			get { return _all.ToArray(); }
		}

		protected AbstractObject()
		{
			_all.Add(this);
		}

		protected override void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				_all.Remove(this);
			}

			base.Dispose(disposing);
		}
	}
}
