namespace Common
{
	/// <summary>
	/// Hands out a weak handle to itself, so holders do not keep it alive.
	/// </summary>
	public interface IHasWeakReference
	{
		object GetWeakReference();
	}
}
