using UnityEngine;
using EcmaScript;

namespace Explorer.Document.Content
{
	/// <summary>
	/// How a DataMap's raw values read as quantities: value = raw * scalingFactor + numOffset,
	/// shown with formatString and units, and coloured in bands of interval from bottom (colors),
	/// with variation the span a cursor covers.
	/// </summary>
	public class ValueDefinition : Content
	{
		[ExposedMember]
		public float scalingFactor = 1f;
		[ExposedMember]
		public float numOffset = 0f;
		[ExposedMember]
		public float interval = 1f;
		[ExposedMember]
		public float bottom = 0f;
		[ExposedMember]
		public float variation = 1f;
		[ExposedMember]
		public string formatString = string.Empty;
		[ExposedMember]
		public string units = string.Empty;
		[ExposedMember]
		public Color[] colors = new Color[] { Color.white };

		public ValueDefinition(string id, Document parentDocument) : base(id, parentDocument)
		{
		}
	}
}
