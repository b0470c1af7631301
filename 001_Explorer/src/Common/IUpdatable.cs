namespace Common
{
	/// <summary>
	/// Updated once a frame by its owner. TrappedUpdate keeps an exception inside the object.
	/// </summary>
	public interface IUpdatable
	{
		bool isDisposed { get; }
		void TrappedUpdate();
	}
}
