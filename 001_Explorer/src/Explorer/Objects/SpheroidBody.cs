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
			this.BuildGameObject("SpheroidBody");
		}

		public override string TypeName() { return "SpheroidBody"; }

		public static SpheroidBody Parse(XmlElement rootElem, SystemObject parentSystemObject)
		{
			if (parentSystemObject == null)
			{
				return null;
			}
			string id;
			float equatorialRadius, polarRadius;
			ShaderDefinition shaderDefinition;
			ParseShape(rootElem, parentSystemObject, out id, out equatorialRadius, out polarRadius, out shaderDefinition);

			SpheroidBody body = new SpheroidBody(parentSystemObject, id, equatorialRadius, polarRadius, shaderDefinition);
			body.Parse(rootElem);
			return body;
		}
	}
}
