using System;
using Common;
using Common.Xml;
using EcmaScript;
using Explorer.Document.Content;
using Explorer.Document.Interface;
using Explorer.Document.Interface.Custom;

namespace Explorer.Document
{
	/// <summary>
	/// Reads a document's XML into the document. Each child of the document element names a class
	/// by its lower-camel name (&lt;image&gt;, &lt;documentTimer&gt;, &lt;marquee&gt;...) whose static
	/// Parse builds it; &lt;script&gt; holds script source; &lt;import url&gt; adds another document's
	/// file to it. Event attributes of the document element (onStart, onReady, onUpdate, onDestroy
	/// and the mouse events) become the document's scripts.
	/// </summary>
	public static class Parser
	{
		/// <summary>
		/// Document event names and the fields they set.
		/// </summary>
		private static readonly string[] documentEvents = {
			"onStart", "onReady", "onUpdate", "onDestroy",
			"onObjectMouseOver", "onObjectMouseEnter", "onObjectMouseExit",
			"onBackgroundLeftClicked", "onBackgroundRightClicked",
			"onBackgroundLeftClickedNotDragged", "onBackgroundRightClickedNotDragged",
			"onObjectLeftClicked", "onObjectLeftClickedNotDragged",
			"onObjectRightClicked", "onObjectRightClickedNotDragged",
			"onObjectClickedSecondTime", "onObjectDoubleClicked",
		};

		private static int generatedScriptCount = 0;

		/// <summary>
		/// Text that is not well-formed XML is reported on the console and adds nothing.
		/// </summary>
		public static void Parse(Document document, string xml, string sourceLabel)
		{
			XmlElement root;
			try
			{
				root = XmlParser.Parse(xml, sourceLabel, false);
			}
			catch (Exception e)
			{
				Console.Get().Write("Failed to parse document '" + document.id + "' from " + sourceLabel + ": " + e.Message, true);
				return;
			}

			foreach (XmlElement documentElem in root.children)
			{
				ParseDocumentEvents(documentElem, document);

				foreach (XmlElement elem in documentElem.children)
				{
					try
					{
						ParseDocumentChild(elem, document, sourceLabel);
					}
					catch (Exception e)
					{
						Console.Get().Write("Failed to parse <" + elem.tag + "> in " + sourceLabel + ": " + e.Message, true);
					}
				}
			}
		}

		private static void ParseDocumentEvents(XmlElement elem, Document document)
		{
			document.onStartScriptId = ParseEvent("onStart", elem, document, document.onStartScriptId);
			document.onReadyScriptId = ParseEvent("onReady", elem, document, document.onReadyScriptId);
			document.onUpdateScriptId = ParseEvent("onUpdate", elem, document, document.onUpdateScriptId);
			document.onDestroyScriptId = ParseEvent("onDestroy", elem, document, document.onDestroyScriptId);
			document.onObjectMouseOverScriptId = ParseEvent("onObjectMouseOver", elem, document, document.onObjectMouseOverScriptId);
			document.onObjectMouseEnterScriptId = ParseEvent("onObjectMouseEnter", elem, document, document.onObjectMouseEnterScriptId);
			document.onObjectMouseExitScriptId = ParseEvent("onObjectMouseExit", elem, document, document.onObjectMouseExitScriptId);
			document.onBackgroundLeftClickedScriptId = ParseEvent("onBackgroundLeftClicked", elem, document, document.onBackgroundLeftClickedScriptId);
			document.onBackgroundRightClickedScriptId = ParseEvent("onBackgroundRightClicked", elem, document, document.onBackgroundRightClickedScriptId);
			document.onBackgroundLeftClickedNotDraggedScriptId = ParseEvent("onBackgroundLeftClickedNotDragged", elem, document, document.onBackgroundLeftClickedNotDraggedScriptId);
			document.onBackgroundRightClickedNotDraggedScriptId = ParseEvent("onBackgroundRightClickedNotDragged", elem, document, document.onBackgroundRightClickedNotDraggedScriptId);
			document.onObjectLeftClickedScriptId = ParseEvent("onObjectLeftClicked", elem, document, document.onObjectLeftClickedScriptId);
			document.onObjectLeftClickedNotDraggedScriptId = ParseEvent("onObjectLeftClickedNotDragged", elem, document, document.onObjectLeftClickedNotDraggedScriptId);
			document.onObjectRightClickedScriptId = ParseEvent("onObjectRightClicked", elem, document, document.onObjectRightClickedScriptId);
			document.onObjectRightClickedNotDraggedScriptId = ParseEvent("onObjectRightClickedNotDragged", elem, document, document.onObjectRightClickedNotDraggedScriptId);
			document.onObjectClickedSecondTimeScriptId = ParseEvent("onObjectClickedSecondTime", elem, document, document.onObjectClickedSecondTimeScriptId);
			document.onObjectDoubleClickedScriptId = ParseEvent("onObjectDoubleClicked", elem, document, document.onObjectDoubleClickedScriptId);
		}

		private static void ParseDocumentChild(XmlElement elem, Document document, string sourceLabel)
		{
			switch (elem.tag)
			{
				case "script":
					ParseScript(elem, document, sourceLabel);
					return;
				case "import":
					// Fetched and parsed into this document before it is ready.
					document.AddDocumentToImport(XmlParser.ParseStringAttribute("url", elem, string.Empty));
					return;
				case "style":
					// Style.Parse adds the style to the document itself.
					Style.Parse(elem, document);
					return;
				case "image":
					AddContent(Image.Parse(elem, document), elem, document, sourceLabel);
					return;
				case "video":
					AddContent(Video.Parse(elem, document), elem, document, sourceLabel);
					return;
				case "documentTimer":
					AddContent(DocumentTimer.Parse(elem, document), elem, document, sourceLabel);
					return;
				case "eventListTrigger":
					AddContent(EventListTrigger.Parse(elem, document), elem, document, sourceLabel);
					return;
				case "constantTimeStepArray":
					AddContent(ConstantTimeStepArray.Parse(elem, document), elem, document, sourceLabel);
					return;
				case "contentList":
					AddContent(ContentList.Parse(elem, document), elem, document, sourceLabel);
					return;
				case "datasetAnimation":
					AddContent(DatasetAnimation.Parse(elem, document), elem, document, sourceLabel);
					return;
				case "dataset":
					AddContent(Dataset.Parse(elem, document), elem, document, sourceLabel);
					return;
				case "dataPatch":
					AddContent(DataPatch.Parse(elem, document), elem, document, sourceLabel);
					return;
				case "documentObject":
					AddContent(DocumentObject.Parse(elem, document), elem, document, sourceLabel);
					return;
				case "placemarkContent":
					AddContent(PlacemarkContent.Parse(elem, document), elem, document, sourceLabel);
					return;
				case "hierarchyDataSource":
					AddContent(Explorer.Document.Data.HierarchyDataSource.Parse(elem, document), elem, document, sourceLabel);
					return;
				case "metaDatabase":
					AddContent(Explorer.Utility.MetaDatabase.Parse(elem, document), elem, document, sourceLabel);
					return;
			}

			// Event children of the document element were read as its events.
			if (Array.IndexOf(documentEvents, elem.tag) >= 0)
			{
				return;
			}

			// Anything else is an interface element at the top of the screen.
			Element element = ParseFloatingElement(elem, document, ScreenElement.Get());
			if (element != null)
			{
				document.AddRootElement(element);
			}
			else
			{
				Console.Get().Write("Unknown tag <" + elem.tag + "> in " + sourceLabel, false);
			}
		}

		private static void AddContent(IIdentifiable content, XmlElement elem, Document document, string sourceLabel)
		{
			if (content != null)
			{
				document.AddToDocument(content);
			}
			else
			{
				Console.Get().Write("<" + elem.tag + "> in " + sourceLabel + " lacks an id or a required attribute and was skipped", false);
			}
		}

		private static void ParseScript(XmlElement elem, Document document, string sourceLabel)
		{
			string id = XmlParser.ParseStringAttribute("id", elem, string.Empty);
			if (id == string.Empty)
			{
				Console.Get().Write("<script> without an id in " + sourceLabel + " was skipped", false);
				return;
			}
			document.AddToDocument(new Script(id, elem.content));
		}

		/// <summary>
		/// Reads an event of elem, given as an attribute or as a child element holding script
		/// source, into a new script of the document and returns its id. Without the event, returns
		/// currentId; an empty event clears it.
		/// </summary>
		public static string ParseEvent(string eventName, XmlElement elem, Document document, string currentId)
		{
			if (elem == null || (object)document == null)
			{
				return currentId;
			}

			string source;
			if (elem.HasAttr(eventName))
			{
				source = elem.GetAttr(eventName);
			}
			else if (elem.HasElem(eventName))
			{
				source = elem.GetFirstElemContentSafe(eventName);
			}
			else
			{
				return currentId;
			}

			if (source.Trim() == string.Empty)
			{
				return string.Empty;
			}

			string ownerId = XmlParser.ParseStringAttribute("id", elem, elem.tag);
			generatedScriptCount++;
			string scriptId = ownerId + "." + eventName + "#" + generatedScriptCount;
			document.AddToDocument(new Script(scriptId, source));
			return scriptId;
		}

		/// <summary>
		/// Builds the interface element the tag names, as a child of parentElement; null for a tag
		/// that names no element. Elements with an id add themselves to the document.
		/// </summary>
		public static Element ParseFloatingElement(XmlElement rootElem, Document document, Element parentElement)
		{
			switch (rootElem.tag)
			{
				case "marquee":
					return Marquee.Parse(rootElem, document, parentElement);
				case "slideshow":
					return Slideshow.Parse(rootElem, document, parentElement);
				case "collapsiblePanel":
					return CollapsiblePanel.Parse(rootElem, document, parentElement);
				case "calendar":
					return Calendar.Parse(rootElem, document, parentElement);
				default:
					return null;
			}
		}
	}
}
