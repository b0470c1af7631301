/*
 * Builds an atmosphere as a spheroid shell around its object, scaled out from the body's radii by
 * its height. Its colour is copied onto the material in every camera pass.
 */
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
			: base(parent, id, equatorialRadius, polarRadius, shaderDefinition, (equatorialRadius + height) / equatorialRadius)
		{
			this.height = height;
		}

		public static Atmosphere Parse(XmlElement rootElem, SystemObject parentSystemObject)
		{
			// Height defaults to 2% of the equatorial radius. For a radius of 6000 that gives a
			// height of 120 and a shell scale of 6120/6000 = 1.02.
			return ParseBody(rootElem, parentSystemObject, (id, equatorialRadius, polarRadius, shaderDefinition) =>
				new Atmosphere(parentSystemObject, id, equatorialRadius, polarRadius, XmlParser.ParseFloatAttribute("height", rootElem, equatorialRadius * 0.02f), shaderDefinition));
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
			// Recomputed every pass, so a new height or colour set from script shows in the next
			// frame.
			this.shellScale = (this.equatorialRadius + this.height) / this.equatorialRadius;
			if (this.material != null)
			{
				this.material.color = this.color;
			}
			base.PostCameraUpdate(explorerCamera);
		}
	}
}
