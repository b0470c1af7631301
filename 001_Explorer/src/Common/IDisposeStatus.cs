using System;

namespace Common
{
	/// <summary>
	/// A disposable object that can tell whether it has been disposed.
	/// </summary>
	public interface IDisposeStatus : IDisposable
	{
		bool isDisposed { get; }
	}
}
