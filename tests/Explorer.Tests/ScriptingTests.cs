using System.Linq;
using EcmaScript;
using Explorer.Document;
using Xunit;

namespace Explorer.Tests
{
	// Inside Explorer.*, a bare Document would name the namespace Explorer.Document.
	using Document = Explorer.Document.Document;

	public class ScriptTarget
	{
		[ExposedMember]
		public int counter;

		[ExposedFunction]
		public string Greet(string name)
		{
			return "hello " + name;
		}

		public int hidden = 7;

		public string HiddenMethod()
		{
			return "hidden";
		}
	}

	public class ScriptingTests
	{
		[Fact]
		public void ScriptReadsAndWritesDocumentIdentifiers()
		{
			Document document = new Document("scriptingIdentifiers", "scriptingIdentifiers.xml");
			document.PutIdentifier("fromHost", "sun");
			document.AddToDocument(new Script("onStart",
				"document.PutIdentifier('fromScript', document.GetIdentifier('fromHost') + 'light');"
				+ " seen = fromHost;"));

			Helper.ExecuteScript("onStart", document);

			Assert.Equal("sunlight", document.GetIdentifier("fromScript"));
			Assert.Equal("sun", document.GetIdentifier("seen"));
		}

		[Fact]
		public void ScriptSeesOnlyExposedMembersOfAVariable()
		{
			Document document = new Document("scriptingExposed", "scriptingExposed.xml");
			ScriptTarget target = new ScriptTarget();
			document.AddToDocument(new Script("onClick",
				"current.counter = 5;"
				+ " document.PutIdentifier('greeting', current.Greet('moon'));"
				+ " document.PutIdentifier('hiddenType', typeof current.hidden);"
				+ " document.PutIdentifier('hiddenMethodType', typeof current.HiddenMethod);"
				+ " current.hidden = 99;"));

			Helper.ExecuteScriptWithVariable("onClick", document, "current", target);

			Assert.Equal(5, target.counter);
			Assert.Equal("hello moon", document.GetIdentifier("greeting"));
			Assert.Equal("undefined", document.GetIdentifier("hiddenType"));
			Assert.Equal("undefined", document.GetIdentifier("hiddenMethodType"));
			Assert.Equal(7, target.hidden);
		}

		[Fact]
		public void FailingScriptIsReportedAndDoesNotThrow()
		{
			Document document = new Document("scriptingFailure", "scriptingFailure.xml");
			document.AddToDocument(new Script("broken", "throw new Error('broken on purpose');"));
			int linesBefore = Explorer.Console.Get().lines.Count;

			Helper.ExecuteScript("broken", document);

			Assert.Contains(Explorer.Console.Get().lines.Skip(linesBefore),
				line => line.StartsWith("Error: ") && line.Contains("broken on purpose"));
		}
	}
}
