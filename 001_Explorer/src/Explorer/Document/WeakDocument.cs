using System;

namespace Explorer.Document
{
	/// <summary>
	/// A handle on a document that does not keep it alive. It converts both ways with Document;
	/// null converts to null, and a document that is gone converts to null.
	/// </summary>
	public class WeakDocument
	{
		private WeakReference reference;

		public WeakDocument(Document document)
		{
			reference = new WeakReference(document);
		}

		public static implicit operator WeakDocument(Document document)
		{
			if ((object)document == null)
			{
				return null;
			}
			return new WeakDocument(document);
		}

		public static implicit operator Document(WeakDocument weakDocument)
		{
			if ((object)weakDocument == null)
			{
				return null;
			}
			return weakDocument.reference.Target as Document;
		}
	}
}
