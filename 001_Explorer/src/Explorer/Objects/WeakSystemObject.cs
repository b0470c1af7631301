using System;

namespace Explorer.Objects
{
	/// <summary>
	/// A handle to a scene object that does not keep it alive; it reads as null once the object is
	/// disposed or collected. Converts to and from SystemObject.
	/// </summary>
	public class WeakSystemObject
	{
		private readonly WeakReference<SystemObject> reference;

		public WeakSystemObject(SystemObject target)
		{
			this.reference = new WeakReference<SystemObject>(target);
		}

		public SystemObject target
		{
			get
			{
				SystemObject systemObject;
				if (this.reference.TryGetTarget(out systemObject) && !systemObject.isDisposed)
				{
					return systemObject;
				}
				return null;
			}
		}

		public static implicit operator SystemObject(WeakSystemObject weak)
		{
			return ((object)weak == null) ? null : weak.target;
		}

		public static implicit operator WeakSystemObject(SystemObject systemObject)
		{
			return ((object)systemObject == null) ? null : (WeakSystemObject)systemObject.GetWeakReference();
		}
	}
}
