using System;
using System.Collections.Generic;

namespace Common.Xml
{
	/// <summary>
	/// One element of a parsed XML document: its tag, attributes, text content and child elements
	/// in document order. The root that XmlParser.Parse returns has an empty tag and holds the
	/// document element as its only child.
	/// </summary>
	public class XmlElement
	{
		private string _tag;
		private string _content;
		private Dictionary<string, string> _attributes = new Dictionary<string, string>();
		private List<XmlElement> _children = new List<XmlElement>();

		internal XmlElement(System.Xml.XmlNode node)
		{
			_tag = node is System.Xml.XmlDocument ? string.Empty : node.Name;
			_content = node.InnerText;
			if (node.Attributes != null)
			{
				foreach (System.Xml.XmlAttribute attribute in node.Attributes)
				{
					_attributes[attribute.Name] = attribute.Value;
				}
			}
			foreach (System.Xml.XmlNode child in node.ChildNodes)
			{
				if (child is System.Xml.XmlElement)
				{
					_children.Add(new XmlElement(child));
				}
			}
		}

		public string tag { get { return _tag; } }

		/// <summary>
		/// The text inside the element, that of nested elements included.
		/// </summary>
		public string content { get { return _content; } }

		/// <summary>
		/// Child elements only; text and comments are not listed.
		/// </summary>
		public List<XmlElement> children { get { return _children; } }

		public List<XmlElement> ChildNodes { get { return _children; } }

		public Dictionary<string, string> attributes { get { return _attributes; } }

		/// <summary>
		/// All children with the given tag, in document order, or null when there is none.
		/// </summary>
		public List<XmlElement> this[string tag]
		{
			get
			{
				List<XmlElement> found = _children.FindAll(delegate(XmlElement child) { return child._tag == tag; });
				return found.Count > 0 ? found : null;
			}
		}

		public bool HasElem(string tag)
		{
			return GetFirstElem(tag) != null;
		}

		/// <summary>
		/// The first child with the given tag, or null.
		/// </summary>
		public XmlElement GetFirstElem(string tag)
		{
			return _children.Find(delegate(XmlElement child) { return child._tag == tag; });
		}

		/// <summary>
		/// The content of the first child with the given tag, or an empty string when there is none.
		/// </summary>
		public string GetFirstElemContentSafe(string tag)
		{
			XmlElement elem = GetFirstElem(tag);
			return elem != null ? elem._content : string.Empty;
		}

		public bool HasAttr(string name)
		{
			return _attributes.ContainsKey(name);
		}

		/// <summary>
		/// The attribute's value, or an empty string when it is absent.
		/// </summary>
		public string GetAttr(string name)
		{
			string value;
			return _attributes.TryGetValue(name, out value) ? value : string.Empty;
		}
	}
}
