using System.Collections.Generic;

namespace EcmaScript
{
	/// <summary>
	/// A named scope of identifiers. Lookups fall through to the parent scope when a name is not
	/// held here; puts always land in this scope.
	/// </summary>
	public class IdentifierEnvironment
	{
		private string _name;
		private Dictionary<string, object> identifiers = new Dictionary<string, object>();

		public IdentifierEnvironment parent;

		public IdentifierEnvironment(string name)
		{
			_name = name;
		}

		[ExposedFunction]
		public bool HasIdentifier(string identifierName)
		{
			return FindOwner(identifierName) != null;
		}

		/// <summary>
		/// Null both for an unknown name and for a name whose value is null.
		/// </summary>
		[ExposedFunction]
		public object GetIdentifier(string identifierName)
		{
			IdentifierEnvironment owner = FindOwner(identifierName);
			if (owner != null)
			{
				return owner.identifiers[identifierName];
			}
			return null;
		}

		[ExposedFunction]
		public void PutIdentifier(string identifierName, object value)
		{
			identifiers[identifierName] = value;
		}

		/// <summary>
		/// The scope of this chain that holds the name itself, or null.
		/// </summary>
		internal IdentifierEnvironment FindOwner(string identifierName)
		{
			for (IdentifierEnvironment env = this; env != null; env = env.parent)
			{
				if (env.identifiers.ContainsKey(identifierName))
				{
					return env;
				}
			}
			return null;
		}

		internal void RemoveIdentifier(string identifierName)
		{
			identifiers.Remove(identifierName);
		}

		public override string ToString()
		{
			return _name;
		}
	}
}
