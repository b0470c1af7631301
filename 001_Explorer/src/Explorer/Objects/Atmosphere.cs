using UnityEngine;
using Common.Xml;
using EcmaScript;

namespace Explorer.Objects
{
	/// <summary>
	/// A shell around a body (&lt;atmosphere height= color=&gt; with an optional &lt;shader&gt;
	/// child): the body's spheroid raised by its height in kilometres, tinted by its colour.
	/// </summary>
	public class Atmosphere : BaseSpheroidBody
	{
		[ExposedMember]
		public float height;

		[ExposedMember]
		public Color color = new Color(0.5f, 0.7f, 1.0f, 0.5f);

		public Atmosphere(SystemObject parent, string id, float equatorialRadius, float polarRadius, float height, ShaderDefinition shaderDefinition)
			: base(parent, id, equatorialRadius, polarRadius, shaderDefinition)
		{
			this.height = height;
			this.shellScale = (equatorialRadius + height) / equatorialRadius;
			this.BuildGameObject("Atmosphere");
		}

		public override string TypeName() { return "Atmosphere"; }

		public static Atmosphere Parse(XmlElement rootElem, SystemObject parentSystemObject)
		{
			if (parentSystemObject == null)
			{
				return null;
			}
			string id;
			float equatorialRadius, polarRadius;
			ShaderDefinition shaderDefinition;
			ParseShape(rootElem, parentSystemObject, out id, out equatorialRadius, out polarRadius, out shaderDefinition);
			float height = XmlParser.ParseFloatAttribute("height", rootElem, equatorialRadius * 0.02f);

			Atmosphere atmosphere = new Atmosphere(parentSystemObject, id, equatorialRadius, polarRadius, height, shaderDefinition);
			atmosphere.Parse(rootElem);
			return atmosphere;
		}

		public override void Parse(XmlElement rootElem)
		{
			if (rootElem != null)
			{
				this.color = XmlParser.ParseColorAttribute("color", rootElem, this.color);
			}
			base.Parse(rootElem);
		}

		public override void PostCameraUpdate(Camera.Camera explorerCamera)
		{
			this.shellScale = (this.equatorialRadius + this.height) / this.equatorialRadius;
			if (this.material != null)
			{
				this.material.color = this.color;
			}
			base.PostCameraUpdate(explorerCamera);
		}
	}
}
