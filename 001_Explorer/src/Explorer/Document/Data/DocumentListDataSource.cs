using System.Collections;
using System.Collections.Generic;
using Common.Xml;
using EcmaScript;

namespace Explorer.Document.Data
{
	/// <summary>
	/// A list of the document: either the list data source of the document named by the source
	/// attribute (a content list, ...), looked up each time so it may be added later, or the rows
	/// written inside the &lt;data&gt; element. Each row becomes a DynamicObject whose attributes are
	/// the row's child elements, tag to text:
	/// &lt;data&gt;&lt;row&gt;&lt;time&gt;10&lt;/time&gt;&lt;name&gt;a&lt;/name&gt;&lt;/row&gt;&lt;/data&gt;.
	/// </summary>
	public class DocumentListDataSource : ListDataSourceDescription
	{
		private WeakDocument document;
		private string sourceId = string.Empty;
		private List<DynamicObject> rows;

		public DocumentListDataSource(Document document, string sourceId)
		{
			this.document = document;
			this.sourceId = sourceId;
		}

		public DocumentListDataSource(List<DynamicObject> rows)
		{
			this.rows = rows;
		}

		[ExposedMember]
		public string source
		{
			get { return sourceId; }
		}

		public new static DocumentListDataSource Parse(XmlElement rootElem, Document document)
		{
			if (rootElem == null)
			{
				return null;
			}
			string sourceId = XmlParser.ParseStringAttribute("source", rootElem, string.Empty);
			if (sourceId != string.Empty)
			{
				return new DocumentListDataSource(document, sourceId);
			}

			List<DynamicObject> rows = new List<DynamicObject>();
			foreach (XmlElement rowElem in rootElem.children)
			{
				DynamicObject row = new DynamicObject();
				foreach (XmlElement valueElem in rowElem.children)
				{
					row.PutAttribute(valueElem.tag, valueElem.content);
				}
				rows.Add(row);
			}
			return new DocumentListDataSource(rows);
		}

		[ExposedFunction]
		public override IEnumerable GetDataSource()
		{
			if (rows != null)
			{
				return rows;
			}
			Document owner = document;
			if ((object)owner == null || owner.isDisposed)
			{
				return null;
			}
			return owner.GetListDataSourceById(sourceId);
		}

		public override void Dispose()
		{
			rows = null;
			document = null;
		}
	}
}
