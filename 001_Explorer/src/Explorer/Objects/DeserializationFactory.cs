using System;
using System.Collections.Generic;
using System.Reflection;
using Common.Xml;
using Explorer.Animation;

namespace Explorer.Objects
{
	/// <summary>
	/// Builds the components and animation sources of a scene object from their elements. The tag
	/// is the lower-camel class name (&lt;orbitLine&gt;, &lt;keplerianOrbit&gt;), and the class's
	/// static Parse(XmlElement, SystemObject) builds it.
	/// </summary>
	public static class DeserializationFactory
	{
		public delegate object ParseFunction(XmlElement rootElem, SystemObject parentSystemObject);

		private static Dictionary<string, ParseFunction> parsers;

		private static Dictionary<string, ParseFunction> Parsers
		{
			get
			{
				if (parsers == null)
				{
					parsers = new Dictionary<string, ParseFunction>();
					foreach (Type type in typeof(DeserializationFactory).Assembly.GetTypes())
					{
						if (type.IsAbstract || !(typeof(Component).IsAssignableFrom(type) || typeof(AnimationSource).IsAssignableFrom(type)))
						{
							continue;
						}
						MethodInfo parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(XmlElement), typeof(SystemObject) }, null);
						if (parse == null)
						{
							continue;
						}
						string tag = char.ToLowerInvariant(type.Name[0]) + type.Name.Substring(1);
						parsers[tag] = delegate(XmlElement elem, SystemObject parent) { return parse.Invoke(null, new object[] { elem, parent }); };
					}
				}
				return parsers;
			}
		}

		public static bool IsKnownTag(string tag)
		{
			return Parsers.ContainsKey(tag);
		}

		/// <summary>
		/// The component or animation source the element describes, or null for an unknown tag or
		/// when the class's Parse refuses the element. A failing Parse is written to the console.
		/// </summary>
		public static object Deserialize(XmlElement rootElem, SystemObject parentSystemObject)
		{
			ParseFunction parse;
			if (!Parsers.TryGetValue(rootElem.tag, out parse))
			{
				return null;
			}
			try
			{
				return parse(rootElem, parentSystemObject);
			}
			catch (TargetInvocationException exc)
			{
				Console.Get().Write("Failed to build <" + rootElem.tag + "> of object '" + (parentSystemObject != null ? parentSystemObject.id : string.Empty) + "': " + exc.InnerException, true);
				return null;
			}
		}
	}
}
