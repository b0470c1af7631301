using System;

namespace EcmaScript
{
	/// <summary>
	/// Marks a field, a property or a nested class that scripts may reach on the objects handed to
	/// them. Public members without this mark stay hidden from scripts.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class, Inherited = true)]
	public class ExposedMemberAttribute : Attribute
	{
	}
}
