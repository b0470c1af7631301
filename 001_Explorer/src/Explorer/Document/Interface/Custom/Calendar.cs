using System;
using System.Collections.Generic;
using Common.Xml;

namespace Explorer.Document.Interface.Custom {
	/// <summary>
	/// A date element that knows which dates have data: those from validDateRangeStart to
	/// validDateRangeEnd, except the missing dates. EyesOnTheEarth fills these from a data
	/// inventory.
	/// </summary>
	public class Calendar : FloatingContentElement {
		[EcmaScript.ExposedMember]
		public DateTime validDateRangeStart = DateTime.MinValue;

		[EcmaScript.ExposedMember]
		public DateTime validDateRangeEnd = DateTime.MaxValue;

		private List<DateTime> _missingDates = new List<DateTime>();

		public Calendar(string id, Document parentDocument, Element parentElement) : base(id, parentDocument, parentElement) {
		}

		public static Calendar Parse(XmlElement rootElem, Document parentDocument, Element parentElement) {
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);

			Calendar calendar = new Calendar(id, parentDocument, parentElement);
			calendar.Parse(rootElem);

			if (id != string.Empty) {
				parentDocument.AddToDocument(calendar);
			}

			return calendar;
		}

		[EcmaScript.ExposedFunction]
		public void ClearMissingDates() {
			_missingDates.Clear();
		}

		/// <summary>
		/// Only the day counts; the time of day is dropped.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public void AddMissingDate(DateTime date) {
			_missingDates.Add(date.Date);
		}

		/// <summary>Whether the day is in the valid range and not a missing date.</summary>
		[EcmaScript.ExposedFunction]
		public bool IsDateValid(DateTime date) {
			return date.Date >= validDateRangeStart && date.Date <= validDateRangeEnd && !_missingDates.Contains(date.Date);
		}
	}
}
