using UnityEngine;
using Common.Xml;
using EcmaScript;
using Explorer.Objects;

namespace Explorer.Document.Content
{
	/// <summary>
	/// Placemarks of a document, held in a body's placemark container.
	/// </summary>
	public class PlacemarkContent : Content
	{
		private PlacemarkContainer container;

		public PlacemarkContent(string id, Document parentDocument, PlacemarkContainer container) : base(id, parentDocument)
		{
			this.container = container;
		}

		/// <summary>
		/// Shows the placemark of that id alone; false when this content holds no such placemark.
		/// </summary>
		[ExposedFunction]
		public bool EnablePlacemarkById(string placemarkId)
		{
			if (container == null
				|| (container.GetTextPlacemarkById(placemarkId) == null && container.GetImagePlacemarkById(placemarkId) == null))
			{
				return false;
			}
			container.activeIndividualPlacemarkId = placemarkId;
			return true;
		}

		/// <summary>
		/// Sets the colour of the text placemark of that id; false when there is none.
		/// </summary>
		[ExposedFunction]
		public bool ChangePlacemarkColorById(string placemarkId, Color color)
		{
			if (container == null)
			{
				return false;
			}
			PlacemarkContainer.TextPlacemark placemark = container.GetTextPlacemarkById(placemarkId);
			if (placemark == null)
			{
				return false;
			}
			placemark.label.color = color;
			return true;
		}

		/// <summary>
		/// &lt;placemarkContent id targetBody [active]&gt; puts a placemark container on the target
		/// body; each &lt;placemark id lat lon (degrees) [text] [image] [pixelSize] [offset] [onClick]
		/// [onHover] [onHoverExit]&gt; child adds a text placemark (text), an image placemark (image:
		/// the id of a document &lt;image&gt;) or both under one id, the text right of the image.
		/// Null without an id or a known target body with a spheroid.
		/// </summary>
		public static PlacemarkContent Parse(XmlElement rootElem, Document document)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
			SystemObject body = Application.Get().GetObjectById(XmlParser.ParseStringAttribute("targetBody", rootElem, string.Empty));
			if (id == string.Empty || body == null || body.GetSpheroidBody() == null)
			{
				return null;
			}
			PlacemarkContainer container = new PlacemarkContainer(body, id);
			body.AddComponent(container);
			foreach (XmlElement elem in rootElem.children)
			{
				string placemarkId = XmlParser.ParseStringAttribute("id", elem, string.Empty);
				Vector2 location = new Vector2(XmlParser.ParseFloatAttribute("lat", elem, 0f), XmlParser.ParseFloatAttribute("lon", elem, 0f));
				string onClick = Parser.ParseEvent("onClick", elem, document, string.Empty);
				string onHover = Parser.ParseEvent("onHover", elem, document, string.Empty);
				string onHoverExit = Parser.ParseEvent("onHoverExit", elem, document, string.Empty);
				PlacemarkContainer.ImagePlacemark symbol = null;
				if (elem.HasAttr("image"))
				{
					symbol = container.AddImagePlacemark(placemarkId, location, document, onClick, onHover, onHoverExit);
					symbol.textureId = elem.GetAttr("image");
					symbol.pixelSize = XmlParser.ParseVector2Attribute("pixelSize", elem, symbol.pixelSize);
					Vector2 offset = XmlParser.ParseVector2Attribute("offset", elem, Vector2.zero);
					symbol.offset = new Vector3(offset.x, offset.y, 0f);
				}
				if (elem.HasAttr("text"))
				{
					container.AddTextPlacemark(placemarkId, location, elem.GetAttr("text"), document, onClick, onHover, onHoverExit).imagePlacemark = symbol;
				}
			}
			container.isActive = XmlParser.ParseBoolAttribute("active", rootElem, false);
			return new PlacemarkContent(id, document, container);
		}

		/// <summary>
		/// Gives each image placemark the texture of its document image once that has loaded.
		/// </summary>
		public override void Update()
		{
			foreach (PlacemarkContainer.ImagePlacemark symbol in container.imagePlacemarks)
			{
				Image image = symbol.imageLabel.texture == null ? parentDocument.GetImageById(symbol.textureId) : null;
				if (image != null)
				{
					symbol.imageLabel.texture = image.texture;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed && disposing)
			{
				// The placemarks go with the document.
				container.Dispose();
				container = null;
			}
			base.Dispose(disposing);
		}
	}
}
