using System;
using System.Collections.Generic;
using UnityEngine;

namespace omnitymono.DLLExports

{
    /// <summary>
    /// Gives a renderer a material that only draws its main texture.
    /// </summary>
    class FinalPassShaderOmnity6
    {
        //compiled shader that is embedded in the file... note this changes when the shader changes...
        // we need to keep it updated with the one in Assets/Resources if we want to debut it...
        private static string compiled
        {
            get
            {
                // The pass draws the texture with no depth test, no depth write, no culling and no
                // blending.
                return "Shader \"Mitebex/Omnity/FinalPass6\" { " +
"Properties {" +
"    _MainTex (\"Base (RGB)\", 2D) = \"white\" {}" +
"}" +
"}" +
"" +
"" +
"// ------------------------------------------------------------------------------" +
"// Fragment Shader" +
"// ------------------------------------------------------------------------------" +
"" +
"CGINCLUDE" +
"// shader parameters" +
"" +
"// Shader properties" +
"	sampler2D _MainTex;" +
"" +
"	struct appdata {" +
"		float4 vertex : POSITION;" +
"		half2 texcoord : TEXCOORD0;" +
"	};" +
"" +
"	struct v2f" +
"	{" +
"		float4 pos : POSITION;" +
"		half2 uv : TEXCOORD0;" +
"	};" +
"" +
"	v2f VertexProgram(appdata IN){" +
"		v2f o;" +
"		o.pos = mul(UNITY_MATRIX_MVP, IN.vertex);" +
"		o.uv = IN.texcoord;" +
"		return o;" +
"	}" +
"" +
"	half4 FragmentProgram(v2f i) : COLOR{" +
"		return  tex2D(_MainTex, i.uv);" +
"	}" +
"" +
"ENDCG" +
"" +
"// ------------------------------------------------------------------------------" +
"// SHADER DEFINITION" +
"// ------------------------------------------------------------------------------" +
"" +
"SubShader {" +
"	Tags {\"Queue\"=\"Background\"  \"IgnoreProjector\"=\"True\"}" +
"	// ------- PASS 0" +
"	Pass {" +
"	    ZTest Always Cull Off ZWrite Off Fog { Mode off } Blend Off " +
"" +
"" +
"		CGPROGRAM // ------- CGPROGRAM" +
"" +
"		#pragma vertex VertexProgram" +
"		#pragma fragment FragmentProgram" +
"		" +
"		ENDCG // ------- ENDCGPROGRAM" +
"	} // ------- end PASS" +
"}" +
"}";
            }
        }

        public FinalPassShaderOmnity6() { }

        /// <summary>
        /// This must match the name declared at the start of the embedded shader text, so both
        /// paths give the same shader.
        /// </summary>
        private static String shadername = "Mitebex/Omnity/FinalPass6";
        internal static void Apply(Renderer r)
        {
            // The flag picks the source: when set, the shader is looked up by name among the
            // project's shaders, otherwise the embedded text below is used.
            if (FinalPassSetup.useShaderSource)
            {
                Debug.Log("loading shader " + shadername);
                // A new material is made on each call, so every renderer gets its own instance and
                // the one it had before is replaced.
                r.material = new Material(Shader.Find(shadername));
            }
            else
                r.material = new Material(compiled);
        }
    }
}
