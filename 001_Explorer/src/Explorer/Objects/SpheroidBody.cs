using Common.Xml;

namespace Explorer.Objects
{
	/// <summary>
	/// The solid surface of a body (&lt;spheroidBody radius= equatorialRadius= polarRadius=&gt;
	/// with an optional &lt;shader&gt; child).
	/// </summary>
	public class SpheroidBody : BaseSpheroidBody
	{
		public SpheroidBody(SystemObject parent, string id, float equatorialRadius, float polarRadius, ShaderDefinition shaderDefinition)
			: base(parent, id, equatorialRadius, polarRadius, shaderDefinition)
		{
		}

		public static SpheroidBody Parse(XmlElement rootElem, SystemObject parentSystemObject)
		{
			return ParseBody(rootElem, parentSystemObject, (id, equatorialRadius, polarRadius, shaderDefinition) =>
				new SpheroidBody(parentSystemObject, id, equatorialRadius, polarRadius, shaderDefinition));
		}
	}
}
