using System;
using System.Collections;
using Common.Xml;

namespace Explorer.Document.Data
{
	/// <summary>
	/// Where a list-showing element or content gets its items from, as read from its &lt;data&gt;
	/// element.
	/// </summary>
	public abstract class ListDataSourceDescription : IDisposable
	{
		/// <summary>
		/// The items, or null while there are none to give.
		/// </summary>
		public abstract IEnumerable GetDataSource();

		public abstract void Dispose();

		public static ListDataSourceDescription Parse(XmlElement rootElem, Document document)
		{
			return DocumentListDataSource.Parse(rootElem, document);
		}
	}
}
