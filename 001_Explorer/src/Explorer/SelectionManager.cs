/*
 * Keeps the user's selected object in a singleton created on first use, holding it through a weak
 * handle so the selection does not keep the object alive.
 */
using Explorer.Objects;
using EcmaScript;

namespace Explorer
{
	/// <summary>
	/// The object the user has selected (by clicking it), or null.
	/// </summary>
	public class SelectionManager
	{
		private static SelectionManager instance;

		private WeakSystemObject _selected;

		private SelectionManager()
		{
		}

		public static SelectionManager Get()
		{
			if (instance == null)
			{
				instance = new SelectionManager();
			}
			return instance;
		}

		[ExposedMember]
		public SystemObject selected
		{
			// Reads null once the selected object is disposed or collected, through
			// WeakSystemObject's conversion to SystemObject.
			get { return this._selected; }
		}

		[ExposedFunction]
		public void Select(SystemObject systemObject)
		{
			this._selected = systemObject;
		}

		[ExposedFunction]
		public void ClearSelection()
		{
			this._selected = null;
		}
	}
}
