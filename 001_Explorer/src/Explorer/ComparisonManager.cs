using Explorer.Objects;

namespace Explorer
{
	/// <summary>
	/// The size comparison on show: an object (such as "car" or "scientist") shown beside the object
	/// being viewed. Setting a new comparison hides the previous comparison object.
	/// </summary>
	public class ComparisonManager
	{
		private static ComparisonManager instance = null;

		public static ComparisonManager Get()
		{
			if (instance == null)
			{
				instance = new ComparisonManager();
			}
			return instance;
		}

		private ComparisonManager() { }

		private SystemObject compareObject = null;

		public SystemObject GetCompareObject()
		{
			return compareObject;
		}

		/// <summary>
		/// Shows the object compareId beside objectId. An unknown compareId clears the comparison.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public void SetComparison(string objectId, string compareId)
		{
			SystemObject next = Application.Get().GetObjectById(compareId);
			if (compareObject != null && compareObject != next)
			{
				compareObject.gameObject.SetActive(false);
			}
			compareObject = next;
			if (compareObject != null)
			{
				compareObject.gameObject.SetActive(true);
			}
			else
			{
				Console.Get().Write("Comparison object " + compareId + " for " + objectId + " not found", true);
			}
		}
	}
}
