using System;
using Common;
using EcmaScript;

namespace Explorer.Document
{
	/// <summary>
	/// Base of everything a document holds by id (content, interface elements, styles). The
	/// component keeps its document only weakly; the document keeps its components.
	/// </summary>
	public abstract class Component : IIdentifiable, IReadyable, IUpdatable, IDisposeStatus
	{
		private string _id;
		protected WeakDocument _parentDocument;
		protected bool disposed;

		protected Component(string id, Document parentDocument)
		{
			_id = id;
			_parentDocument = parentDocument;
		}

		[ExposedMember]
		public string id
		{
			get { return _id; }
		}

		/// <summary>
		/// Null for a component built without a document or whose document is gone.
		/// </summary>
		[ExposedMember]
		public Document parentDocument
		{
			get { return _parentDocument; }
		}

		/// <summary>
		/// A component with nothing to load is ready at once; loading components override this.
		/// </summary>
		[ExposedMember]
		public virtual bool isReady
		{
			get { return true; }
		}

		[ExposedMember]
		public bool isDisposed
		{
			get { return disposed; }
		}

		/// <summary>
		/// Called once a frame by the document. The base component has no state that changes over
		/// time.
		/// </summary>
		public virtual void Update()
		{
		}

		/// <summary>
		/// Update with any exception written to the console, so one failing component does not stop
		/// the others.
		/// </summary>
		public void TrappedUpdate()
		{
			try
			{
				Update();
			}
			catch (Exception e)
			{
				Console.Get().Write("Failed to update " + GetType().Name + " '" + _id + "': " + e, true);
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			disposed = true;
		}
	}
}
