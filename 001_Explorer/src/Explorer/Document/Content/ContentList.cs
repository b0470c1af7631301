using System;
using System.Collections;
using System.Collections.Generic;

using EcmaScript;
using UnityEngine;
using Common;
using Common.IO;
using Common.UI;
using Common.Xml;

namespace Explorer.Document.Content
{
	/// <summary>
	/// ContentList is a component of the document
	/// It contains one or more DocumentDescriptions and/or RSS URLs
	/// to be used as a list in UI Widgets.  Once download the rss
	/// is converted into DocumentDescriptions.
	/// </summary>
	public class ContentList : Content, IEnumerable
	{
		/// <summary>
		/// List of DocumentDescriptions
		/// </summary>
		private List<DocumentDescription> _contentList;

		/// <summary>
		/// Limits the number of rss items in the contentList.
		/// </summary>
		[ExposedMember] public int rssLimit = 10;


		/// <summary>
		/// Constructor.
		/// </summary>
		public ContentList(string id, Document parentDocument) : base(id, parentDocument)
		{
			_contentList = new List<DocumentDescription>();
		}

		/// <summary>
		/// Returns the list of DocumentDescriptions
		/// </summary>
		public List<DocumentDescription> contentList { get { return this._contentList; } }

		/// <summary>
		/// ECMA Accessor for the number of documents in the contentList.
		/// </summary>
		[ExposedMember]
		public int count { get { return this._contentList.Count; }}


		#region IEnumerable methods


		/// <summary>
		/// Returns an IEnumerator object of the contentList.
		/// </summary>
		public IEnumerator GetEnumerator() { return this.contentList.GetEnumerator(); }

		#endregion

		public void OnRssDownloadDone(Download download, WWW webObject)
		{
			// The URL is only passed for parse messages; all items share the list, which is gone
			// once the list is disposed.
			if (!disposed) { ParseRss(webObject.text, DownloadManager.Get().GetURL(webObject)); }
		}

		public static ContentList Parse(XmlElement rootElem, Document parentDocument)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
			if (id != string.Empty)
			{
				ContentList contentList = new ContentList(id, parentDocument);
				contentList.Parse(rootElem);
				return contentList;
			}
			return null;
		}
		private void Parse(XmlElement rootElem)
		{
			//Limit the number of RSS items loaded in to the list
			rssLimit = XmlParser.ParseIntAttribute("rssLimit", rootElem, rssLimit);

			if (rootElem["content"] != null)
			{//Parse out the DocumentDescriptions

				// Child elements of the content element each become one DocumentDescription;
				// unparseable ones are skipped.
				foreach (XmlElement contentElement in rootElem["content"])
				{
					DocumentDescription description = DocumentDescription.Parse(contentElement);
					if (description != null) { _contentList.Add(description); }
				}
			}

			if (rootElem["rss"] != null)
			{//Parse out the rss and queue up the downloads
				foreach (XmlElement rssElement in rootElem["rss"])
				{
					string url = XmlParser.ParseUrlAttribute("url", rssElement, string.Empty);
					if (url != string.Empty)
					{
						// Downloads finish asynchronously, so feed items are appended after the
						// static content entries, in whatever order the feeds arrive.
						DownloadManager.Get().AddDownload(
																	DownloadQueueLocation.Immediate,
																	DownloadPriority.Urgent,
																	url,
																	null,
																	OnRssDownloadDone,
																	null
																 );
					}
				}
			}
		}

		public void ParseRss(string contents, string url)
		{
			String pattern="";
			// Throws if contents are not valid XML; a failed download passes its text unchanged.
			XmlElement xmlElement = XmlParser.Parse(contents, url, false);
			if (xmlElement.HasElem("rss"))
			{
				XmlElement rss = xmlElement.GetFirstElem("rss");
				if (rss.HasElem("channel"))
				{
					XmlElement channel = rss.GetFirstElem("channel");
					if (channel["item"] != null)
					{
						int totalLoaded = 0;
						foreach (XmlElement item in channel["item"])
						{
							// Every feed item opens through the server's link opener template,
							// which receives the item link through the linkUrl environment
							// variable.
							DocumentDescription description = new DocumentDescription(
																								item.GetFirstElemContentSafe("link").Trim()
																								, Application.Get().serverUrl + "/content/templates/link_opener.xml"
																								, string.Empty);
							// The publication date is shown as the description text of the entry.
							description.description = item.GetFirstElemContentSafe("pubDate").Trim();
							description.name = item.GetFirstElemContentSafe("title").Trim();
							description.AddEnvironmentVariable("linkUrl", item.GetFirstElemContentSafe("link").Trim());
							pattern = item.GetFirstElemContentSafe("description");
							int imgStart = pattern.IndexOf("<img src=");
							// The thumbnail is the text from the first img src up to the first
							// quote followed by a space; the prefix is stripped, so the closing
							// quote is already excluded. Tags without that quote-space end give no
							// thumbnail.
							if (imgStart >= 0 && pattern.IndexOf("\" ", imgStart) > imgStart)
							{
								pattern = pattern.Substring(imgStart, pattern.IndexOf("\" ", imgStart) - imgStart);
								description.thumbnailUrl = pattern.Replace("<img src=\"", "");
							}
							if (description != null) { _contentList.Add(description); ++totalLoaded; }
							// A limit of zero or less loads every item. The count applies per
							// feed, so several feeds can each add up to rssLimit items.
							if (totalLoaded >= rssLimit && rssLimit > 0) break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Update any resources that have dynamic text content.
		/// </summary>
		public override void Update()
		{
			foreach (DocumentDescription content in this._contentList)
			{
				content.Update();
			}
		}

		/// <summary>
		/// Dispose of all of the managed resources and call the ApplicationResource Dispose().
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!disposed && disposing)
			{
				foreach (DocumentDescription content in this._contentList)
				{
					content.Dispose();
				}
				this._contentList = null;
			}

			base.Dispose(disposing);
		}
	}
}
