using System.Collections;
using System.Collections.Generic;
using Common.Xml;
using EcmaScript;

namespace Explorer.Document.Data
{
	/// <summary>
	/// A tree-shaped data source of a document, kept by id. Each child element is a node, a
	/// DynamicObject of its attributes: &lt;hierarchyDataSource id="imageGallery"&gt;&lt;node
	/// date="041107"/&gt;&lt;/hierarchyDataSource&gt;. The nodes are its items as a list data source.
	/// </summary>
	public class HierarchyDataSource : Content.Content, IEnumerable
	{
		private List<DynamicObject> nodes = new List<DynamicObject>();

		public HierarchyDataSource(string id, Document parentDocument) : base(id, parentDocument)
		{
		}

		[ExposedMember]
		public int count { get { return nodes.Count; } }

		public IEnumerator GetEnumerator() { return nodes.GetEnumerator(); }

		public static HierarchyDataSource Parse(XmlElement rootElem, Document parentDocument)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
			if (id == string.Empty)
			{
				return null;
			}
			HierarchyDataSource dataSource = new HierarchyDataSource(id, parentDocument);
			foreach (XmlElement nodeElem in rootElem.children)
			{
				DynamicObject node = new DynamicObject();
				foreach (KeyValuePair<string, string> attribute in nodeElem.attributes)
				{
					node.PutAttribute(attribute.Key, attribute.Value);
				}
				dataSource.nodes.Add(node);
			}
			return dataSource;
		}
	}
}
