using System;
using EcmaScript;

namespace Explorer.Document
{
	/// <summary>
	/// Runs a document's scripts by id. A script sees the variables given for the run, its own
	/// local variables, the document's identifiers and then the global ones. An empty or unknown
	/// id does nothing; a script error is written to the console and goes no further.
	/// </summary>
	public static class Helper
	{
		public static void ExecuteScript(string scriptId, Document document, Script script = null)
		{
			Run(scriptId, document, script, null);
		}

		public static void ExecuteScriptWithVariable(string scriptId, Document document, string name, object value)
		{
			IdentifierEnvironment variables = new IdentifierEnvironment("variables");
			variables.PutIdentifier(name, value);
			Run(scriptId, document, null, variables);
		}

		public static void ExecuteScriptWithVariable(string scriptId, WeakDocument document, string name, object value)
		{
			ExecuteScriptWithVariable(scriptId, (object)document == null ? null : (Document)document, name, value);
		}

		/// <summary>
		/// Gives the script a local variable for its later runs; null for an empty or unknown id.
		/// </summary>
		public static Script AddLocalVariable(string scriptId, Document document, string name, object value)
		{
			Script script = FindScript(scriptId, document);
			if (script != null)
			{
				script.localVariables.PutIdentifier(name, value);
			}
			return script;
		}

		/// <summary>
		/// A variable every script sees until it is removed.
		/// </summary>
		public static void AddNotSoLocalVariable(string name, object value)
		{
			ExplorerEnvironment.Get().identifierEnvironment.PutIdentifier(name, value);
		}

		public static void RemoveNotSoLocalVariable(string name)
		{
			ExplorerEnvironment.Get().identifierEnvironment.RemoveIdentifier(name);
		}

		private static Script FindScript(string scriptId, Document document)
		{
			if (string.IsNullOrEmpty(scriptId) || document == null)
			{
				return null;
			}
			return document.GetScriptById(scriptId);
		}

		private static void Run(string scriptId, Document document, Script script, IdentifierEnvironment variables)
		{
			// A disposed document has no scope left to run in.
			if (string.IsNullOrEmpty(scriptId) || document == null || document.identifierEnvironment == null)
			{
				return;
			}
			if (script == null)
			{
				script = document.GetScriptById(scriptId);
				if (script == null)
				{
					return;
				}
			}
			try
			{
				IdentifierEnvironment scope = script.localVariables;
				scope.parent = document.identifierEnvironment;
				if (variables != null)
				{
					variables.parent = scope;
					scope = variables;
				}
				script.Execute(scope, document.identifierEnvironment);
			}
			catch (Exception e)
			{
				Console.Get().Write("Script '" + scriptId + "' of document '" + document.id + "' failed: " + e.Message, true);
			}
		}
	}
}
