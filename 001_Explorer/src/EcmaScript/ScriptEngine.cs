using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using Jint;
using Jint.Native;
using Jint.Native.Object;
using Jint.Runtime;
using Jint.Runtime.Interop;

namespace EcmaScript
{
	/// <summary>
	/// Runs scripts on Jint. Each home scope (a document's) has its own engine, so functions a
	/// document's scripts declare stay with that document. A run sees its scope chain through a
	/// with-statement over a proxy: local variables, then the document's identifiers, then the
	/// global ones, then the language's own globals. Host objects show scripts only their
	/// [ExposedMember]/[ExposedFunction] members.
	/// </summary>
	internal static class ScriptEngine
	{
		internal const string scopeName = "__explorerScope";

		private class HomeEngine
		{
			public Engine engine;
			public HashSet<string> builtins;
		}

		private static ConditionalWeakTable<IdentifierEnvironment, HomeEngine> engines =
			new ConditionalWeakTable<IdentifierEnvironment, HomeEngine>();

		private static TypeResolver typeResolver = new TypeResolver { MemberFilter = IsExposed };

		private static ConcurrentDictionary<MemberInfo, bool> exposedMembers = new ConcurrentDictionary<MemberInfo, bool>();
		private static ConcurrentDictionary<Assembly, bool> scriptAwareAssemblies = new ConcurrentDictionary<Assembly, bool>();
		private static ConcurrentDictionary<(Type, string), MemberInfo[]> hiddenMembers =
			new ConcurrentDictionary<(Type, string), MemberInfo[]>();

		internal static void Run(Prepared<Acornima.Ast.Script> prepared, IdentifierEnvironment scope, IdentifierEnvironment home)
		{
			HomeEngine homeEngine = engines.GetValue(home, CreateEngine);
			Engine engine = homeEngine.engine;
			engine.SetValue(scopeName, engine.Advanced.CreateProxy(new JsObject(engine), new ScopeHandler(homeEngine, scope, home)));
			engine.Execute(prepared);
		}

		private static HomeEngine CreateEngine(IdentifierEnvironment home)
		{
			HomeEngine homeEngine = new HomeEngine();
			homeEngine.engine = new Engine(options =>
			{
				options.Interop.TypeResolver = typeResolver;
				options.Interop.MemberAccessor = GetHiddenMember;
				options.Interop.WrapObjectHandler = Wrap;
			});
			homeEngine.engine.SetValue(scopeName, JsValue.Undefined);
			homeEngine.builtins = new HashSet<string>();
			foreach (JsValue key in homeEngine.engine.Global.GetOwnPropertyKeys(Types.String))
			{
				homeEngine.builtins.Add(key.ToString());
			}
			return homeEngine;
		}

		private static ObjectInstance Wrap(Engine engine, object target, Type type)
		{
			PrototypeManager.Count(target.GetType());
			return ObjectWrapper.Create(engine, target, type);
		}

		/// <summary>
		/// Host values go to scripts as they are; null stays null; a type gives its static members.
		/// </summary>
		private static JsValue ToScript(Engine engine, object value)
		{
			if (value is Type)
			{
				return TypeReference.CreateTypeReference(engine, (Type)value);
			}
			return value == null ? JsValue.Null : JsValue.FromObject(engine, value);
		}

		/// <summary>
		/// Script values come back as host values: strings, doubles, bools, the wrapped host object;
		/// script objects and functions are kept as they are so they work when read back.
		/// </summary>
		internal static object ToHost(JsValue value)
		{
			if (value.IsNull() || value.IsUndefined())
			{
				return null;
			}
			if (value is IObjectWrapper)
			{
				return ((IObjectWrapper)value).Target;
			}
			if (value.IsString() || value.IsNumber() || value.IsBoolean())
			{
				return value.ToObject();
			}
			return value;
		}

		/// <summary>
		/// Types of the project (and of code built on it) show only their marked members; other
		/// types (system, engine) keep the script engine's usual view.
		/// </summary>
		private static bool IsExposed(MemberInfo member)
		{
			return exposedMembers.GetOrAdd(member, FindExposed);
		}

		private static bool FindExposed(MemberInfo member)
		{
			Type type = member.ReflectedType ?? member.DeclaringType;
			if (type != null && !scriptAwareAssemblies.GetOrAdd(type.Assembly, IsScriptAware))
			{
				return true;
			}
			if (member is FieldInfo || member is PropertyInfo || member is Type)
			{
				return Attribute.IsDefined(member, typeof(ExposedMemberAttribute), true);
			}
			if (member is MethodInfo)
			{
				return Attribute.IsDefined(member, typeof(ExposedFunctionAttribute), true);
			}
			if (member is ConstructorInfo)
			{
				return Attribute.IsDefined(member.DeclaringType, typeof(ExposedMemberAttribute), true);
			}
			return false;
		}

		private static bool IsScriptAware(Assembly assembly)
		{
			Assembly own = typeof(ExposedMemberAttribute).Assembly;
			if (assembly == own)
			{
				return true;
			}
			foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
			{
				if (reference.Name == own.GetName().Name)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Marked members the engine does not reach through an instance on its own: static fields
		/// and properties, properties overridden with only a setter (read through the inherited
		/// getter), and non-public methods; unmarked nested classes read as undefined. Null
		/// lets the engine resolve the name.
		/// </summary>
		private static JsValue GetHiddenMember(Engine engine, object target, string name)
		{
			if (target == null)
			{
				return null;
			}
			MemberInfo[] members = hiddenMembers.GetOrAdd((target.GetType(), name), FindHiddenMembers);
			if (members.Length == 0)
			{
				return null;
			}
			if (members[0] is Type)
			{
				return JsValue.Undefined;
			}
			if (members[0] is FieldInfo)
			{
				return ToScript(engine, ((FieldInfo)members[0]).GetValue(null));
			}
			if (members[0] is PropertyInfo)
			{
				return ToScript(engine, ((PropertyInfo)members[0]).GetValue(target));
			}
			return new ClrFunction(engine, name, (thisObject, arguments) => CallMethod(engine, target, members, arguments));
		}

		private static MemberInfo[] FindHiddenMembers((Type, string) key)
		{
			List<MemberInfo> found = new List<MemberInfo>();
			const BindingFlags statics = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy;
			foreach (MemberInfo member in key.Item1.GetMember(key.Item2, MemberTypes.Field | MemberTypes.Property, statics))
			{
				if (Attribute.IsDefined(member, typeof(ExposedMemberAttribute), true))
				{
					return new MemberInfo[] { member };
				}
			}
			// An override with only a setter hides its inherited getter from the engine (it reads
			// undefined); C# reads it through that getter, so scripts do too.
			foreach (PropertyInfo property in key.Item1.GetMember(key.Item2, MemberTypes.Property, BindingFlags.Public | BindingFlags.Instance))
			{
				if (!property.CanRead && property.GetSetMethod() != null && IsExposed(property))
				{
					PropertyInfo inherited = property.GetSetMethod().GetBaseDefinition().DeclaringType.GetProperty(key.Item2, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
					if (inherited != null && inherited.CanRead) return new MemberInfo[] { inherited };
				}
			}
			for (Type type = key.Item1; type != null; type = type.BaseType)
			{
				// The engine offers nested classes without asking the filter.
				Type nested = type.GetNestedType(key.Item2, BindingFlags.Public);
				if (nested != null && !IsExposed(nested))
				{
					return new MemberInfo[] { nested };
				}
				foreach (MethodInfo method in type.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly))
				{
					if (method.Name == key.Item2 && !method.IsPublic
						&& Attribute.IsDefined(method, typeof(ExposedFunctionAttribute), true))
					{
						found.Add(method);
					}
				}
			}
			return found.ToArray();
		}

		/// <summary>
		/// Calls the first method whose parameters take the arguments (missing optional ones get
		/// their defaults).
		/// </summary>
		private static JsValue CallMethod(Engine engine, object target, MemberInfo[] methods, JsValue[] arguments)
		{
			foreach (MethodInfo method in methods)
			{
				ParameterInfo[] parameters = method.GetParameters();
				if (arguments.Length > parameters.Length)
				{
					continue;
				}
				object[] values = new object[parameters.Length];
				bool fits = true;
				for (int i = 0; i < parameters.Length && fits; i++)
				{
					if (i >= arguments.Length)
					{
						fits = parameters[i].IsOptional;
						values[i] = parameters[i].DefaultValue;
					}
					else
					{
						fits = engine.TypeConverter.TryConvert(ToHost(arguments[i]), parameters[i].ParameterType, CultureInfo.InvariantCulture, out values[i]);
					}
				}
				if (fits)
				{
					return ToScript(engine, method.Invoke(method.IsStatic ? null : target, values));
				}
			}
			throw new JavaScriptException("No " + methods[0].Name + " takes these arguments");
		}

		/// <summary>
		/// The object of a run's with-statement. It claims the names of the scope chain, and any
		/// name the language does not define itself or the home's scripts did not declare as a
		/// function, so assignments to new names land in the home scope.
		/// </summary>
		private class ScopeHandler : ProxyHandler
		{
			private HomeEngine homeEngine;
			private IdentifierEnvironment scope;
			private IdentifierEnvironment home;

			public ScopeHandler(HomeEngine homeEngine, IdentifierEnvironment scope, IdentifierEnvironment home)
			{
				this.homeEngine = homeEngine;
				this.scope = scope;
				this.home = home;
			}

			public override bool? Has(ObjectInstance target, JsValue property)
			{
				if (!property.IsString())
				{
					return false;
				}
				string name = property.ToString();
				if (homeEngine.builtins.Contains(name))
				{
					return false;
				}
				if (scope.HasIdentifier(name))
				{
					return true;
				}
				return !homeEngine.engine.Global.Get(name).IsCallable();
			}

			public override JsValue Get(ObjectInstance target, JsValue property, JsValue receiver)
			{
				if (!property.IsString())
				{
					return JsValue.Undefined;
				}
				string name = property.ToString();
				IdentifierEnvironment owner = scope.FindOwner(name);
				if (owner == null)
				{
					return JsValue.Undefined;
				}
				return ToScript(homeEngine.engine, owner.GetIdentifier(name));
			}

			public override bool? Set(ObjectInstance target, JsValue property, JsValue value, JsValue receiver)
			{
				if (!property.IsString())
				{
					return null;
				}
				string name = property.ToString();
				(scope.FindOwner(name) ?? home).PutIdentifier(name, ToHost(value));
				return true;
			}
		}
	}
}
