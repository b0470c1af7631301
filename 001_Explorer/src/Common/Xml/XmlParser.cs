using System;
using System.Globalization;
using UnityEngine;
using Common.Time;

namespace Common.Xml
{
	/// <summary>
	/// Parses XML text into XmlElement trees and reads typed attributes. Each Parse*Attribute
	/// returns the given default when the attribute is absent or does not parse. Numbers use the
	/// invariant culture; vectors and colours are comma-separated numbers ("1,0.5,0" or
	/// "1,0.5,0,0.8" for a colour with alpha).
	/// </summary>
	public static class XmlParser
	{
		/// <summary>
		/// Returns the document node: an element with an empty tag whose child is the document
		/// element. Throws an XmlException naming url when the text is not well-formed XML.
		/// </summary>
		public static XmlElement Parse(string text, string url, bool preserveWhitespace)
		{
			System.Xml.XmlDocument document = new System.Xml.XmlDocument();
			document.PreserveWhitespace = preserveWhitespace;
			try
			{
				document.LoadXml(text);
			}
			catch (System.Xml.XmlException e)
			{
				throw new System.Xml.XmlException("Failed to parse XML from " + url + ": " + e.Message, e);
			}
			return new XmlElement(document);
		}

		public static string ParseStringAttribute(string name, XmlElement elem, string defaultValue)
		{
			return elem.HasAttr(name) ? elem.GetAttr(name) : defaultValue;
		}

		public static string ParseUrlAttribute(string name, XmlElement elem, string defaultValue)
		{
			return Explorer.Application.Get().ProcessUrl(ParseStringAttribute(name, elem, defaultValue));
		}

		/// <summary>
		/// Accepts true/false, yes/no and 1/0 in any case.
		/// </summary>
		public static bool ParseBoolAttribute(string name, XmlElement elem, bool defaultValue)
		{
			bool value;
			return elem.HasAttr(name) && BoolUtil.TryParse(elem.GetAttr(name), out value) ? value : defaultValue;
		}

		public static int ParseIntAttribute(string name, XmlElement elem, int defaultValue)
		{
			int value;
			return elem.HasAttr(name) && int.TryParse(elem.GetAttr(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		public static float ParseFloatAttribute(string name, XmlElement elem, float defaultValue)
		{
			float value;
			return elem.HasAttr(name) && float.TryParse(elem.GetAttr(name), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		public static double ParseDoubleAttribute(string name, XmlElement elem, double defaultValue)
		{
			double value;
			return elem.HasAttr(name) && double.TryParse(elem.GetAttr(name), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		/// <summary>
		/// Three (r,g,b, alpha 1) or four (r,g,b,a) components in the 0 to 1 range.
		/// </summary>
		public static Color ParseColorAttribute(string name, XmlElement elem, Color defaultValue)
		{
			float[] c = ParseFloats(name, elem);
			if (c != null && c.Length == 3)
			{
				return new Color(c[0], c[1], c[2]);
			}
			if (c != null && c.Length == 4)
			{
				return new Color(c[0], c[1], c[2], c[3]);
			}
			return defaultValue;
		}

		public static Vector2 ParseVector2Attribute(string name, XmlElement elem, Vector2 defaultValue)
		{
			float[] c = ParseFloats(name, elem);
			return c != null && c.Length == 2 ? new Vector2(c[0], c[1]) : defaultValue;
		}

		public static Vector3 ParseVector3Attribute(string name, XmlElement elem, Vector3 defaultValue)
		{
			float[] c = ParseFloats(name, elem);
			return c != null && c.Length == 3 ? new Vector3(c[0], c[1], c[2]) : defaultValue;
		}

		/// <summary>
		/// Matches the enum member name in any case.
		/// </summary>
		public static T ParseEnumAttribute<T>(string name, XmlElement elem, T defaultValue) where T : struct
		{
			T value;
			return elem.HasAttr(name) && Enum.TryParse<T>(elem.GetAttr(name).Trim(), true, out value) ? value : defaultValue;
		}

		/// <summary>
		/// Reads the left, right, top and bottom attributes; a missing side is 0.
		/// </summary>
		public static RectOffset ParseRectOffsetElement(XmlElement elem)
		{
			return new RectOffset(
				ParseIntAttribute("left", elem, 0),
				ParseIntAttribute("right", elem, 0),
				ParseIntAttribute("top", elem, 0),
				ParseIntAttribute("bottom", elem, 0));
		}

		private static float[] ParseFloats(string name, XmlElement elem)
		{
			if (!elem.HasAttr(name))
			{
				return null;
			}
			string[] parts = elem.GetAttr(name).Split(',');
			float[] values = new float[parts.Length];
			for (int i = 0; i < parts.Length; i++)
			{
				if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
				{
					return null;
				}
			}
			return values;
		}
	}
}
