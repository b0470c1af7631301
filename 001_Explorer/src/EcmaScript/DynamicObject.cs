using System.Collections;

namespace EcmaScript
{
	/// <summary>
	/// A bag of named attributes (a data row, an event). Scripts read and write the attributes as
	/// properties (event.time, planet["displayName"]).
	/// </summary>
	public class DynamicObject
	{
		private Hashtable attributes = new Hashtable();

		/// <summary>
		/// Null for an attribute that is not set.
		/// </summary>
		[ExposedMember]
		public object this[string name]
		{
			get { return attributes[name]; }
			set { attributes[name] = value; }
		}

		[ExposedFunction]
		public bool HasAttribute(string name)
		{
			return attributes.ContainsKey(name);
		}

		[ExposedFunction]
		public object GetAttribute(string name)
		{
			return attributes[name];
		}

		[ExposedFunction]
		public void PutAttribute(string name, object value)
		{
			attributes[name] = value;
		}

		/// <summary>
		/// The attributes themselves, not a copy.
		/// </summary>
		public Hashtable GetDictionary()
		{
			return attributes;
		}
	}
}
