using System;

namespace EcmaScript
{
	/// <summary>
	/// Marks a method that scripts may call on the objects handed to them (or on any instance, for a
	/// static one). Overloads and optional parameters are resolved by the script engine.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = true)]
	public class ExposedFunctionAttribute : Attribute
	{
	}
}
