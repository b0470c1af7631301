using System;
using System.Collections;
using UnityEngine;
using Common.Xml;
using EcmaScript;

namespace Explorer.Document
{
	/// <summary>
	/// Describes a document that can be opened from a list: its id and URL, the name, description
	/// and thumbnail a list shows, and the environment variables the document is to receive.
	/// </summary>
	public class DocumentDescription : IDisposable
	{
		[ExposedMember]
		public string id;
		[ExposedMember]
		public string url;
		[ExposedMember]
		public string name = string.Empty;
		[ExposedMember]
		public string description = string.Empty;
		[ExposedMember]
		public string thumbnailUrl;

		private Hashtable environmentVariables = new Hashtable();
		private Texture2D _thumbnail;
		private string requestedThumbnailUrl = string.Empty;
		private bool disposed;

		public DocumentDescription(string id, string url, string thumbnailUrl)
		{
			this.id = id;
			this.url = url;
			this.thumbnailUrl = thumbnailUrl;
		}

		/// <summary>
		/// The downloaded thumbnail, null until it arrives.
		/// </summary>
		[ExposedMember]
		public Texture2D thumbnail
		{
			get { return _thumbnail; }
		}

		[ExposedFunction]
		public void AddEnvironmentVariable(string name, object value)
		{
			environmentVariables[name] = value;
		}

		/// <summary>
		/// Opens the described document under its id, its environment variables in its scope.
		/// </summary>
		[ExposedFunction]
		public void Open()
		{
			Document document = Application.Get().OpenDocument(id, url);
			foreach (DictionaryEntry variable in environmentVariables)
			{
				document.AddEnvironmentVariable((string)variable.Key, variable.Value);
			}
		}

		/// <summary>
		/// Reads a &lt;content id url name description thumbnailUrl&gt; element; null without a url.
		/// </summary>
		public static DocumentDescription Parse(XmlElement rootElem)
		{
			string url = XmlParser.ParseUrlAttribute("url", rootElem, string.Empty);
			if (url == string.Empty)
			{
				return null;
			}
			string id = XmlParser.ParseStringAttribute("id", rootElem, url);
			string thumbnailUrl = XmlParser.ParseUrlAttribute("thumbnailUrl", rootElem, string.Empty);

			DocumentDescription description = new DocumentDescription(id, url, thumbnailUrl);
			description.name = XmlParser.ParseStringAttribute("name", rootElem, description.name);
			description.description = XmlParser.ParseStringAttribute("description", rootElem, description.description);
			return description;
		}

		/// <summary>
		/// Fetches the thumbnail when its URL is set or changes.
		/// </summary>
		public void Update()
		{
			if (disposed || string.IsNullOrEmpty(thumbnailUrl) || thumbnailUrl == requestedThumbnailUrl)
			{
				return;
			}
			requestedThumbnailUrl = thumbnailUrl;
			DownloadManager.Get().AddDownload(
				DownloadQueueLocation.Back,
				DownloadPriority.Low,
				thumbnailUrl,
				null,
				OnThumbnailDownloadDone,
				OnThumbnailDownloadFail);
		}

		private void OnThumbnailDownloadDone(Download download, WWW webObject)
		{
			if (disposed)
			{
				return;
			}
			if (_thumbnail != null)
			{
				UnityEngine.Object.Destroy(_thumbnail);
			}
			_thumbnail = webObject.texture;
		}

		private void OnThumbnailDownloadFail(Download download)
		{
			Console.Get().Write("Error downloading thumbnail: " + download.url, false);
		}

		public void Dispose()
		{
			if (!disposed)
			{
				if (_thumbnail != null)
				{
					UnityEngine.Object.Destroy(_thumbnail);
				}
				_thumbnail = null;
				environmentVariables.Clear();
				disposed = true;
			}
		}
	}
}
