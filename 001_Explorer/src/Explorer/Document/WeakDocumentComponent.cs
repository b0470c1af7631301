using System;

namespace Explorer.Document
{
	/// <summary>
	/// A handle on a document component (an element, a style, content) that does not keep it alive.
	/// It converts both ways with Component; null converts to null.
	/// </summary>
	public class WeakDocumentComponent
	{
		private WeakReference reference;

		public WeakDocumentComponent(Component component)
		{
			reference = new WeakReference(component);
		}

		/// <summary>
		/// True while the component is still there and not disposed.
		/// </summary>
		public bool isGood
		{
			get
			{
				Component component = reference.Target as Component;
				return component != null && !component.isDisposed;
			}
		}

		public static implicit operator WeakDocumentComponent(Component component)
		{
			if ((object)component == null)
			{
				return null;
			}
			return new WeakDocumentComponent(component);
		}

		public static implicit operator Component(WeakDocumentComponent weakComponent)
		{
			if ((object)weakComponent == null)
			{
				return null;
			}
			return weakComponent.reference.Target as Component;
		}
	}
}
