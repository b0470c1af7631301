using System.Globalization;

namespace Explorer.Utility
{
	/// <summary>
	/// Builds the shader markup of an exoplanet drawn from a texture set of its planet type
	/// (GasGiant, HotJupiter, LavaAtmos, ...). The planet's name seeds the shader, so planets of one
	/// type do not look the same; "Unknown" gives the shader with no texture set.
	/// </summary>
	public class ShaderStringBuilder
	{
		private string name;

		public string output = string.Empty;

		public ShaderStringBuilder(string name)
		{
			this.name = name;
		}

		// Stable across runs (string.GetHashCode is not): 0 to 1 from the characters of the name.
		private float seed
		{
			get
			{
				uint h = 2166136261;
				foreach (char c in name)
				{
					h = (h ^ c) * 16777619;
				}
				return (h % 1000) / 1000.0f;
			}
		}

		public void BuildShaderString(string type)
		{
			output = "<shader name=\"Explorer/Exoplanet\" >"
				+ "<float name=\"_BaseMapCrossFade\" value=\"0.0\" /> "
				+ "<float name=\"_Seed\" value=\"" + seed.ToString("0.000", CultureInfo.InvariantCulture) + "\" /> "
				+ "</shader> ";
			if (type != "Unknown")
			{
				string url = Application.Get().ProcessUrl("$SERVERURL/content/common/textures/exoplanets/types/" + type);
				output += "<textureSet targetPropertyName=\"_BaseMap1\" source=\"images\" baseUrl=\"" + url + "\" urlExtension=\".png\" /> ";
			}
		}
	}
}
