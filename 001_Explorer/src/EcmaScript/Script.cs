using Common;
using Jint;

namespace EcmaScript
{
	/// <summary>
	/// A script of a document, found by its id. Its local variables are seen only by its own runs,
	/// ahead of the document's identifiers.
	/// </summary>
	public class Script : IIdentifiable
	{
		private string _id;
		[ExposedMember]
		public string id
		{
			get { return _id; }
		}

		private string _source;
		[ExposedMember]
		public string source
		{
			get { return _source; }
		}

		private IdentifierEnvironment _localVariables;
		public IdentifierEnvironment localVariables
		{
			get { return _localVariables; }
		}

		private Prepared<Acornima.Ast.Script> prepared;
		private bool isPrepared;

		public Script(string id, string source)
		{
			_id = id;
			_source = source;
			_localVariables = new IdentifierEnvironment("script " + id);
		}

		/// <summary>
		/// Runs the source with the names of scope visible. A name the run assigns or declares that
		/// no scope of the chain holds goes to home, whose engine runs it. Script errors are thrown.
		/// </summary>
		internal void Execute(IdentifierEnvironment scope, IdentifierEnvironment home)
		{
			if (!isPrepared)
			{
				// The body stays on the source's first line, so reported positions match the source.
				prepared = Engine.PrepareScript(
					"with (" + ScriptEngine.scopeName + ") {" + _source + "\n}", _id);
				isPrepared = true;
			}
			ScriptEngine.Run(prepared, scope, home);
		}
	}
}
