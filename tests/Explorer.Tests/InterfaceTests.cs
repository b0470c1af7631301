using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Explorer.Document.Interface;
using Explorer.Document.Interface.Custom;
using UnityEngine;
using Xunit;

namespace Explorer.Tests
{
	using Document = Explorer.Document.Document;

	// Starts the program once per process, as the host does, and opens interface documents in it.
	static class InterfaceStart
	{
		/// <summary>Opens the document with this markup under a unique id and runs it until ready.</summary>
		public static Document Open(string id, string xml)
		{
			TestProgram.Start();
			string path = Path.Combine(Path.GetTempPath(), "explorer-interface-" + System.Environment.ProcessId, id + ".xml");
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, xml);
			Application.Get().AddDocument(id, path);
			Document document = null;
			TestProgram.Frames(() => (document = DocumentManager.Get().GetDocumentById(id)) != null && document.isReady);
			TestProgram.Frames(3);
			return document;
		}

		public static void Close(Document document)
		{
			document.Close();
			TestProgram.Frames(() => document.isDisposed);
		}

		public static List<GUIEvents.DrawnControl> Drawn(string text)
		{
			return GUIEvents.lastFrame.Where(c => c.text == text).ToList();
		}

		public static GUIStyle StyleOf(Element element)
		{
			return (GUIStyle)typeof(Element).GetField("style", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(element);
		}
	}

	// Records which GUI events reach it, to show which root elements receive input.
	class InterfaceEventProbe : FloatingContentElement
	{
		public List<EventType> events = new List<EventType>();

		public InterfaceEventProbe(string id, Document document) : base(id, document, null) { }

		public override void Render()
		{
			events.Add(Event.current.type);
			base.Render();
		}
	}

	public class InterfaceTests
	{
		[Fact]
		public void StyleGivesAnElementsGuiStyleItsValuesAndFallsBack()
		{
			Document document = InterfaceStart.Open("ifStyle",
				"<document><style id='title'><font name='Futura' size='18'/><normal textColor='1,0,0,1'/><hover textColor='0,1,0'/>"
				+ "<textAlignment horizontal='left' vertical='top'/><internalPadding left='4' right='6' top='2' bottom='3'/></style>"
				+ "<calendar id='styled' style='title' text='ifStyled' width='80' height='20'/>"
				+ "<calendar id='plain' style='none' text='ifPlain' width='80' height='20'/>"
				+ "<calendar id='unknown' style='nosuch' text='ifUnknown' width='80' height='20'/></document>");

			GUIStyle styled = InterfaceStart.StyleOf(document.GetElementById("styled"));
			Assert.Equal("Futura", styled.font.name);
			Assert.Equal(18, styled.fontSize);
			Assert.Equal(new Color(1, 0, 0, 1), styled.normal.textColor);
			Assert.Equal(new Color(0, 1, 0), styled.hover.textColor);
			Assert.Equal(TextAnchor.UpperLeft, styled.alignment);
			Assert.Equal(new[] { 4, 6, 2, 3 }, new[] { styled.padding.left, styled.padding.right, styled.padding.top, styled.padding.bottom });
			Assert.Same(GUIStyle.none, InterfaceStart.StyleOf(document.GetElementById("plain")));
			Assert.Null(InterfaceStart.StyleOf(document.GetElementById("unknown")));
			Assert.Single(InterfaceStart.Drawn("ifUnknown"));
			InterfaceStart.Close(document);
		}

		[Fact]
		public void ElementScriptsRunWithElementAndDisabledElementsAreHidden()
		{
			Document document = InterfaceStart.Open("ifScripts",
				"<document><calendar id='shy' enabled='false' text='ifShy' width='50' height='20'"
				+ " onStart=\"document.PutIdentifier('started', element.id)\""
				+ " onUpdate=\"document.PutIdentifier('updated', element.text)\""
				+ " onEnable=\"document.PutIdentifier('enabled', element.id + ' ' + element.isEnabled)\"/></document>");

			Assert.Empty(InterfaceStart.Drawn("ifShy"));
			Assert.Null(document.GetIdentifier("started"));

			document.GetElementById("shy").isEnabled = true;
			TestProgram.Frames(2);

			Assert.Equal("shy true", document.GetIdentifier("enabled"));
			Assert.Equal("shy", document.GetIdentifier("started"));
			Assert.Equal("ifShy", document.GetIdentifier("updated"));
			Assert.Single(InterfaceStart.Drawn("ifShy"));
			InterfaceStart.Close(document);
		}

		[Fact]
		public void AModalElementAloneReceivesInput()
		{
			Document document = InterfaceStart.Open("ifModal", "<document/>");
			InterfaceEventProbe modal = new InterfaceEventProbe("ifModalOne", document);
			InterfaceEventProbe other = new InterfaceEventProbe("ifModalOther", document);
			document.AddRootElement(modal);
			document.AddRootElement(other);
			document.modalElementId = "ifModalOne";

			GUIEvents.Press("ifNoSuchButton");
			TestProgram.Frames(1);

			Assert.Equal(new[] { EventType.MouseUp, EventType.Repaint }, modal.events);
			Assert.Equal(new[] { EventType.Repaint }, other.events);
			InterfaceStart.Close(document);
		}

		[Fact]
		public void HoverSetsTooltipStateAndHandCursorIsDrawnUnlessDefaultIsForced()
		{
			Vector3 mouse = Input.mousePosition;
			try
			{
				// Mouse at (10, 10) from the bottom left: GUI point (10, Screen.height - 10).
				Input.mousePosition = new Vector3(10, 10, 0);
				Document document = InterfaceStart.Open("ifHover",
					"<document><calendar id='tip' text='ifTip' tooltip='a tip' width='40' height='40' anchorLocation='0,1' anchorPosition='0,1'/>"
					+ "<slideshow id='cursorAsker' width='10' height='10' preItemRender='interfaceManager.HandCursor(true)'>"
					+ "<data><row><n>1</n></row></data></slideshow></document>");

				InterfaceManager manager = InterfaceManager.Get();
				Assert.Equal("ifHover", manager.hoverDocument);
				Assert.Equal("tip", manager.hoverElement);
				Assert.Equal("a tip", manager.tooltip);
				Assert.True(manager.IsHoveringOverElement(document.GetElementById("tip")));
				Assert.Single(GUIEvents.lastFrame, c => c.kind == "Texture" && c.text == "hand_cursor");
				Assert.False(Screen.showCursor);

				Application.Get().isGlobalForceDefaultCursor = true;
				TestProgram.Frames(1);
				Application.Get().isGlobalForceDefaultCursor = false;

				Assert.DoesNotContain(GUIEvents.lastFrame, c => c.kind == "Texture" && c.text == "hand_cursor");
				Assert.True(Screen.showCursor);
				InterfaceStart.Close(document);
			}
			finally
			{
				Input.mousePosition = mouse;
			}
		}

		[Fact]
		public void CollapsiblePanelTogglesAndLaysOutItsSectionsWithTheOffsetStack()
		{
			Document document = InterfaceStart.Open("ifPanel",
				"<document><collapsiblePanel id='panel' width='200' offset='300,10' transitionTime='0.1'>"
				+ "<titleElements height='20'><calendar id='t' text='ifTitle' width='200' height='20'/></titleElements>"
				+ "<expandedElements height='60'><calendar id='e' text='ifMore' width='200' height='60'/></expandedElements>"
				+ "<permanentElements height='40'><calendar id='p' text='ifBody' width='200' height='40'/></permanentElements>"
				+ "</collapsiblePanel></document>");
			CollapsiblePanel panel = (CollapsiblePanel)document.GetElementById("panel");
			TestProgram.Frames(() => !panel.isRectTransitioning && panel.panelHeight == 40, 60);

			Assert.Equal(60, panel.rect.height);
			Assert.Empty(InterfaceStart.Drawn("ifMore"));
			Assert.Equal(new Rect(300, 30, 200, 40), InterfaceStart.Drawn("ifBody")[0].rect);

			panel.state = true;
			TestProgram.Frames(() => panel.panelHeight == 100, 60);
			TestProgram.Frames(1);

			Assert.Equal(120, panel.rect.height);
			Assert.Equal(new Rect(300, 30, 200, 60), InterfaceStart.Drawn("ifMore")[0].rect);
			Assert.Equal(new Rect(300, 90, 200, 40), InterfaceStart.Drawn("ifBody")[0].rect);
			Assert.Equal(new Rect(300, 10, 200, 20), InterfaceStart.Drawn("ifTitle")[0].rect);
			Assert.Equal(Vector2.zero, InterfaceManager.Get().currentOrigin);

			panel.state = false;
			TestProgram.Frames(() => panel.panelHeight == 40, 60);
			Assert.Equal(40, panel.panelHeight);
			InterfaceStart.Close(document);
		}

		[Fact]
		public void SlideshowShowsItsItemsAtItsInterval()
		{
			Document document = InterfaceStart.Open("ifSlides",
				"<document><slideshow id='show' interval='0.5' width='100' height='30'"
				+ " preItemRender=\"document.GetElementById('slideText').text = element.id + ' ' + item.name\">"
				+ "<data><row><name>one</name></row><row><name>two</name></row></data>"
				+ "<item><calendar id='slideText' width='100' height='30'/></item>"
				+ "<nothing><calendar text='ifNothing' width='100' height='30'/></nothing></slideshow>"
				+ "<slideshow id='empty' width='100' height='30'><data/>"
				+ "<nothing><calendar text='ifEmpty' width='100' height='30'/></nothing></slideshow>"
				+ "<slideshow id='bare' width='100' height='30'><nothing><calendar text='ifNoData' width='100' height='30'/></nothing></slideshow>"
				+ "<calendar text='ifAfter' width='50' height='20'/></document>");
			Slideshow show = (Slideshow)document.GetElementById("show");

			int first = show.frameIndex;
			TestProgram.Frames(() => show.frameIndex == first + 1, 60);
			TestProgram.Frames(() => show.frameIndex == first + 2, 60);
			Assert.Equal(first + 2, show.frameIndex);
			TestProgram.Frames(2);

			string current = (show.frameIndex % 2 == 0) ? "show one" : "show two";
			Assert.Single(InterfaceStart.Drawn(current));
			Assert.Empty(InterfaceStart.Drawn("ifNothing"));
			Assert.Single(InterfaceStart.Drawn("ifEmpty"));
			// Without <data> there are no items: the nothing template shows, later elements draw.
			Assert.Single(InterfaceStart.Drawn("ifNoData"));
			Assert.Single(InterfaceStart.Drawn("ifAfter"));
			InterfaceStart.Close(document);
			Assert.True(document.isDisposed);
		}

		[Fact]
		public void MarqueePausesThenScrollsAtItsSpeedAndLoops()
		{
			Document document = InterfaceStart.Open("ifMarquee",
				"<document><style id='m'/><marquee id='ticker' style='m' text='ifScrolling text here' width='40' height='20'"
				+ " speed='300' pauseLength='0.1' loop='true'/><marquee id='bare' text='ifUnstyled text here' width='40' height='20'/></document>");
			Marquee marquee = (Marquee)document.GetElementById("ticker");
			GUIStyle style = InterfaceStart.StyleOf(marquee);
			Vector2 size = style.CalcSize(marquee.GetContentComponent().content);

			List<float> xs = new List<float>();
			for (int i = 0; i < 40; i++)
			{
				TestProgram.Frames(1);
				xs.Add(InterfaceStart.Drawn("ifScrolling text here")[0].rect.x);
			}

			// Wraps to 0 once the first copy has moved a text width plus gap, pauses there
			// (pauseLength 0.1 s, 3 frames), then scrolls left at speed pixels a second.
			float step = 300f * PlayerLoop.frameTime;
			int wrapped = xs.FindIndex(x => x == 0);
			Assert.True(wrapped > 0);
			Assert.True(xs[wrapped - 1] <= -(size.x + size.y));
			Assert.Equal(new float[] { 0, 0, 0 }, xs.GetRange(wrapped, 3));
			Assert.Equal(-step, xs[wrapped + 3], 3);
			Assert.Equal(-step, xs[wrapped + 5] - xs[wrapped + 4], 3);
			// Without a style it is measured with the label's default style, and scrolls too.
			Assert.True(InterfaceStart.Drawn("ifUnstyled text here")[0].rect.x < 0);
			InterfaceStart.Close(document);
		}

		[Fact]
		public void ScreenElementReportsTheScreenSize()
		{
			Document document = InterfaceStart.Open("ifScreen",
				"<document><marquee id='probe' style='none' width='1' height='1' onUpdate=\"document.PutIdentifier('size', element.parent.width + 'x' + element.parent.height)\"/></document>");
			int w = Screen.width, h = Screen.height;
			try
			{
				Screen.SetResolution(800, 600, false);
				TestProgram.Frames(1);
				Assert.Equal("800x600", document.GetIdentifier("size"));
				Assert.Equal(800, ScreenElement.Get().width);

				// Side-by-side stereo lays the interface out for one eye's half.
				Application.Get().mainCamera.isUsingStereoscopic = true;
				Assert.Equal(400, ScreenElement.Get().width);
			}
			finally
			{
				Application.Get().mainCamera.isUsingStereoscopic = false;
				Screen.SetResolution(w, h, false);
			}
			InterfaceStart.Close(document);
		}
	}
}
