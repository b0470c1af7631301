using UnityEngine;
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

		protected override void Dispose(bool disposing)
		{
			if (!disposed && disposing)
			{
				container = null;
			}
			base.Dispose(disposing);
		}
	}
}
