using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Explorer.Tests
{
	// The start: parameters from the page reach their effects, documents load and run their scripts.
	public class StartTests
	{
		public StartTests()
		{
			TestProgram.Start();
		}

		static bool Has(string line)
		{
			lock (Console.Get().lines) return Console.Get().lines.Contains(line);
		}

		[Fact]
		public void ADocumentRunsItsStartAndReadyScriptsAndCloses()
		{
			string url = TestProgram.WriteFile("closing.xml",
				"<document onStart=\"console.Write('closing starts')\" onReady=\"document.PutIdentifier('seen', 'yes'); console.Write('closing ' + document.GetIdentifier('seen')); document.Close();\"/>");
			TestProgram.agent.SendMessage("SetDocument", url);
			Document.Document document = DocumentManager.Get().GetDocumentById("document");
			TestProgram.Frames(() => document.isDisposed);

			Assert.True(Has("closing starts"));
			Assert.True(Has("closing yes"));
			Assert.True(document.isDisposed);
			Assert.DoesNotContain(document, DocumentManager.Get().activeDocuments);
		}

		[Fact]
		public void AnImportIsParsedBeforeReadyAndAFailedImportIsDropped()
		{
			string second = TestProgram.WriteFile("second.xml", "<document><script id=\"fromImport\">console.Write('import ran')</script></document>");
			string first = TestProgram.WriteFile("first.xml",
				"<document onReady=\"document.ExecuteScript('fromImport'); console.Write('importer ready')\">"
				+ "<import url=\"" + second + "\"/><import url=\"" + second + ".missing\"/></document>");
			Application.Get().AddDocument("importer", first);
			Document.Document document = DocumentManager.Get().GetDocumentById("importer");
			TestProgram.Frames(() => Has("importer ready"));

			int ran = Console.Get().lines.IndexOf("import ran");
			Assert.True(ran >= 0 && ran < Console.Get().lines.IndexOf("importer ready"));
			Assert.Empty(document.documentsToImport);
			Assert.Contains(document, DocumentManager.Get().activeDocuments);
		}

		[Fact]
		public void AFailedOrEmptyAssetBundleDownloadStillEndsTheBundleCount()
		{
			string text = TestProgram.WriteFile("notABundle.txt", "text");
			string url = TestProgram.WriteFile("bundles.xml",
				"<document onStart=\"document.AddAssetBundle('" + text + ".missing'); document.AddAssetBundle('" + text + "')\"/>");
			Application.Get().AddDocument("bundles", url);
			Document.Document document = DocumentManager.Get().GetDocumentById("bundles");
			string failed = "Failed to download an asset bundle for bundles from: " + text + ".missing";
			TestProgram.Frames(() => Has(failed) && document.isFinishedDownloadingAssetBundles);

			Assert.True(Has(failed));
			Assert.True(document.isFinishedDownloadingAssetBundles);
		}

		[Fact]
		public void GlobalVariablesReachEveryDocumentsScripts()
		{
			TestProgram.agent.SendMessage("AddDocumentGlobalVariable", "greetingForAll=a%20b");
			TestProgram.agent.SendMessage("AddDocumentGlobalVariable", "=ignored");
			TestProgram.agent.SendMessage("SetStartWithTour", "1");
			TestProgram.agent.SendMessage("InitializationDone", "");
			string url = TestProgram.WriteFile("globals.xml",
				"<document onStart=\"console.Write('global ' + greetingForAll + ' ' + startWithTour + ' ' + (typeof ignored))\"/>");
			Application.Get().AddDocument("globals", url);
			TestProgram.Frames(() => Has("global a b true undefined"));

			Assert.True(Has("global a b true undefined"));
			Assert.False(Application.Get().globalVariablesForDocuments.ContainsKey(""));
		}

		[Fact]
		public void PageParametersWithoutTildeFailAndWindowSettingsReachTheScreen()
		{
			TestProgram.agent.SendMessage("SetBlob", "no-tilde");
			TestProgram.agent.SendMessage("SetLocation", "no-tilde");
			TestProgram.agent.SendMessage("SetLocation", "$PLACE~file:///data/place");
			PlayerLoop.RunFrame();
			Assert.Equal("file:///data/place/a.xml", Application.Get().ProcessUrl("$PLACE/a.xml"));

			TestProgram.agent.SendMessage("SetFullScreen", "1024,768");
			Assert.True(Screen.fullScreen);
			Assert.Equal(1024, Screen.width);
			Assert.Equal(768, Screen.height);
			TestProgram.agent.SendMessage("SetWindowed", "");
			Assert.False(Screen.fullScreen);
			TestProgram.agent.SendMessage("SetWindowed", "800,x");
			Assert.Equal(1024, Screen.width);
		}

		[Fact]
		public void ExternalCallsFromScriptsReachThePageUnlessTheDomeIsOn()
		{
			var calls = new System.Collections.Generic.List<string>();
			NetworkManager.Get().page = (name, argument) => calls.Add(name + "(" + argument + ")");
			string url = TestProgram.WriteFile("page.xml", "<document onStart=\"application.ExternalCall(document.id, 'x')\"/>");
			try
			{
				Application.Get().AddDocument("toPage", url);
				TestProgram.Frames(() => calls.Count > 0);
				SettingsManager.useOmnity = true;
				Application.Get().AddDocument("underDome", url);
				TestProgram.Frames(() => Has("In omnity, lets skip all external calls.  We should switch this to a kisok mode. underDome : x"));
				PlayerLoop.RunFrame();
				Assert.Equal(new[] { "toPage(x)" }, calls);
			}
			finally
			{
				SettingsManager.useOmnity = false;
				NetworkManager.Get().page = null;
			}
		}
	}
}
