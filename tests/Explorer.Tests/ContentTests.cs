using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Explorer.Document;
using Explorer.Document.Content;
using UnityEngine;
using Xunit;

namespace Explorer.Tests
{
	using Document = Explorer.Document.Document;

	// Document content as the program builds it: a document file opened through Application,
	// read by the Parser, its content updated by DocumentManager frame by frame.
	public class ContentTests : IDisposable
	{
		readonly string dir = Directory.CreateTempSubdirectory("content").FullName;
		readonly List<Document> opened = new List<Document>();
		static int count;

		public ContentTests()
		{
			TestProgram.Start();
		}

		public void Dispose()
		{
			foreach (Document document in opened)
			{
				document.Close();
			}
			TestProgram.Frames(() => opened.All(d => DocumentManager.Get().GetDocumentById(d.id) == null), 50);
			Explorer.Application.Get().clock.timeRate = 1.0;
			Explorer.Application.Get().clock.time = (DateTime.UtcNow - Common.Time.TimeUtil.J2000ToDateTime(0)).TotalSeconds;
			Directory.Delete(dir, true);
		}

		string Url(string name)
		{
			return "file://" + Path.Combine(dir, name);
		}

		// Writes the document's children to a file, opens it and runs frames until it is active.
		Document Open(string children, string attributes = "")
		{
			string id = "content" + (++count) + "_" + Guid.NewGuid().ToString("N").Substring(0, 6);
			File.WriteAllText(Path.Combine(dir, id + ".xml"), "<document " + attributes + ">" + children + "</document>");
			Explorer.Application.Get().AddDocument(id, Url(id + ".xml"));
			Document document = null;
			TestProgram.Frames(() => (document = DocumentManager.Get().GetDocumentById(id)) != null
				&& DocumentManager.Get().activeDocuments.Contains(document));
			Assert.NotNull(document);
			opened.Add(document);
			return document;
		}

		void WritePng(string name, int width, int height)
		{
			File.WriteAllBytes(Path.Combine(dir, name), TestImages.Png(width, height));
		}

		[Fact]
		public void ImagesComeFromFilesResourcesAndBuiltInsAndAMissingFileIsLoggedAndNeverReady()
		{
			WritePng("photo.png", 5, 4);
			Document document = Open(
				"<image id='photo' url='" + Url("photo.png") + "'/>"
				+ "<image id='ball' resource='Common/Textures/GradientBall'/>",
				"onReady=\"document.PutIdentifier('size', document.GetImageById('photo').width + 'x' + document.GetImageById('photo').height);\"");
			TestProgram.Frames(() => document.GetIdentifier("size") != null);

			Assert.Equal("5x4", document.GetIdentifier("size"));
			Assert.True(document.GetImageById("ball").loadedFromResources && document.GetImageById("ball").isReady);
			Assert.Same(Image.white, document.GetImageById("white"));
			Assert.Equal(1, document.GetImageById("clear").width);

			Document missing = Open("<image id='gone' url='" + Url("gone.png") + "'/>", "onReady=\"document.PutIdentifier('ready', true);\"");
			TestProgram.Frames(() => Explorer.Console.Get().lines.Contains("Error downloading image: " + Url("gone.png")));

			Assert.Contains("Error downloading image: " + Url("gone.png"), Explorer.Console.Get().lines);
			Assert.False(missing.GetImageById("gone").isReady);
			Assert.False(missing.isReady);
			Assert.Null(missing.GetIdentifier("ready"));
		}

		[Fact]
		public void DocumentTimerRunsItsFinishScriptOnceItsTimeHasPassed()
		{
			Document document = Open("<documentTimer id='half' startingTime='0' endingTime='0.5' onFinish=\"document.PutIdentifier('finished', true);\"/>");
			int frames = 0;
			TestProgram.Frames(() => document.GetIdentifier("finished") != null || frames++ < 0);

			Assert.Equal(true, document.GetIdentifier("finished"));
			// Half a second at the player loop's 30 frames a second.
			Assert.InRange(frames, 13, 17);
			Assert.True(document.GetDocumentTimerById("half").timer.isFinished);
		}

		[Fact]
		public void EventListTriggerRunsOnEventOnceForEachRowTheClockCrosses()
		{
			Document document = Open(
				"<onStart>application.clock.time = 0; application.clock.timeRate = 10; document.PutIdentifier('fired', '');</onStart>"
				+ "<documentTimer id='arm' startingTime='0' endingTime='0.2' onFinish=\"document.GetEventListTriggerById('launches').Activate();\"/>"
				+ "<eventListTrigger id='launches'><data>"
				+ "<row><time>3</time><name>first</name></row><row><time>5</time><name>second</name></row><row><time>6.5</time><name>third</name></row>"
				+ "</data><onEvent>document.PutIdentifier('fired', document.GetIdentifier('fired') + event.GetAttribute('name') + '@' + Math.floor(application.clock.time) + ',');</onEvent></eventListTrigger>");
			TestProgram.Frames(() => Explorer.Application.Get().clock.time > 10);
			TestProgram.Frames(() => false, 10);

			// Each fires once, on the frame after the clock passes its time.
			Assert.Equal("first@3,second@5,third@7,", document.GetIdentifier("fired"));
		}

		[Fact]
		public void EventListTriggerReadsADecimalTimeUnderACommaCulture()
		{
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				Document document = Open(
					"<onStart>application.clock.time = 0; application.clock.timeRate = 10;</onStart>"
					+ "<documentTimer id='arm' startingTime='0' endingTime='0.2' onFinish=\"document.GetEventListTriggerById('half').Activate();\"/>"
					+ "<eventListTrigger id='half'><data><row><time>6.5</time></row></data>"
					+ "<onEvent>document.PutIdentifier('fired', Math.floor(application.clock.time));</onEvent></eventListTrigger>");
				TestProgram.Frames(() => Explorer.Application.Get().clock.time > 10);

				Assert.Equal(7.0, document.GetIdentifier("fired"));
			}
			finally
			{
				System.Globalization.CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void ConstantTimeStepArrayGivesTheRowOfTheClocksStepAndKeepsTheEdgeRowOutside()
		{
			Document document = Open(
				"<constantTimeStepArray id='steps' startTime='100' timeStep='2' buildImmediately='true'><data>"
				+ "<row><value>a</value></row><row><value>b</value></row><row><value>c</value></row>"
				+ "</data></constantTimeStepArray>");
			ConstantTimeStepArray steps = document.GetConstantTimeStepArrayById("steps");
			Explorer.Clock clock = Explorer.Application.Get().clock;
			var seen = new List<string>();
			Func<bool> record = () => {
				string value = steps.currentValue == null ? "none" : (string)steps.currentValue.GetAttribute("value");
				if (seen.Count == 0 || seen[seen.Count - 1] != value) seen.Add(value);
				return false;
			};
			clock.time = 98;
			clock.timeRate = 30; // one second a frame
			TestProgram.Frames(() => record() || clock.time > 115);
			Assert.Equal(new[] { "none", "a", "b", "c" }, seen);
			Assert.False(steps.isActiveAtCurrentTime);

			clock.timeRate = -30;
			TestProgram.Frames(() => record() || clock.time < 90);
			Assert.Equal(new[] { "none", "a", "b", "c", "b", "a" }, seen);
			Assert.Equal("a", steps.currentValue.GetAttribute("value"));
		}

		[Fact]
		public void ContentListListsItsContentAndTheItemsOfAnRssFeed()
		{
			TestProgram.agent.SendMessage("SetServerUrl", dir);
			WritePng("thumb.png", 2, 2);
			File.WriteAllText(Path.Combine(dir, "feed.xml"),
				"<rss><channel><title>t</title>"
				+ "<item><title>Comet</title><link>http://127.0.0.1/comet</link><pubDate>Mon, 01 Jan 2024</pubDate>"
				+ "<description>&lt;img src=\"" + Url("thumb.png") + "\" /&gt; text</description></item>"
				+ "<item><title>Eclipse</title><link>http://127.0.0.1/eclipse</link><pubDate>Tue, 02 Jan 2024</pubDate><description>none</description></item>"
				+ "</channel></rss>");
			Document document = Open(
				"<contentList id='news'><content id='moon' url='moon.xml' name='The Moon' description='Our satellite'/>"
				+ "<rss url='" + Url("feed.xml") + "'/></contentList>");
			ContentList list = document.GetContentListById("news");
			TestProgram.Frames(() => list.count == 3 && list.contentList[1].thumbnail != null);

			Assert.Equal(new[] { "moon", "http://127.0.0.1/comet", "http://127.0.0.1/eclipse" }, list.contentList.Select(d => d.id));
			Assert.Equal(new[] { "The Moon", "Comet", "Eclipse" }, list.contentList.Select(d => d.name));
			Assert.Equal(new[] { "Our satellite", "Mon, 01 Jan 2024", "Tue, 02 Jan 2024" }, list.contentList.Select(d => d.description));
			Assert.Equal(Url("thumb.png"), list.contentList[1].thumbnailUrl);
			Assert.Equal(2, list.contentList[1].thumbnail.width);

			// An item opens through the server's link opener template, which reads its link.
			Directory.CreateDirectory(Path.Combine(dir, "content/templates"));
			File.WriteAllText(Path.Combine(dir, "content/templates/link_opener.xml"), "<document onStart=\"console.Write('opened ' + document.id + ' with ' + linkUrl); document.Close();\"/>");
			list.contentList[1].Open();
			string expected = "opened http://127.0.0.1/comet with http://127.0.0.1/comet";
			Assert.True(TestProgram.Frames(() => Console.Get().lines.Contains(expected)));
		}

		[Fact]
		public void DatasetAnimationStepsThroughItsFramesAtItsIntervalFromAScript()
		{
			Directory.CreateDirectory(Path.Combine(dir, "faces"));
			foreach (string face in CubeSphere.CubeMap.faceNames) WritePng("faces/" + face + ".png", 1, 1);
			string datasets = "";
			for (int i = 1; i <= 3; i++) datasets += "<dataset id='day" + i + "' targetBody='earth' url='" + Url("faces/{face}.png") + "'/>";
			Document document = Open(datasets
				+ "<datasetAnimation id='days' interval='0.2'><frame id='day1'/><frame id='day2'/><frame id='day3'/></datasetAnimation>",
				"onReady=\"document.GetDatasetAnimationById('days').Play();\"");
			DatasetAnimation animation = document.GetDatasetAnimationById("days");
			TestProgram.Frames(() => animation.isPlaying && animation.allFramesAreReady);

			var stepFrames = new List<int>();
			int frames = 0, index = animation.currentFrameIndex;
			TestProgram.Frames(() => {
				frames++;
				if (animation.currentFrameIndex != index) { stepFrames.Add(frames); frames = 0; index = animation.currentFrameIndex; }
				return stepFrames.Count == 3;
			});

			Assert.Equal("day" + (index + 1), animation.currentFrameId);
			// 0.2 seconds at 30 frames a second; the first count starts mid-interval.
			Assert.All(stepFrames.Skip(1), n => Assert.InRange(n, 6, 8));
			Assert.Equal(3, stepFrames.Count);
		}
	}
}
