/*
 * Gives a renderer a new material that draws its main texture unchanged, either from a shader
 * looked up by name at runtime or from the same shader built from embedded source text. The static
 * Apply method chooses between the two using FinalPassSetup.useShaderSource.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace omnitymono.DLLExports

{
    class FinalPassShaderOmnity6
    {
        //compiled shader that is embedded in the file... note this changes when the shader changes...
        // we need to keep it updated with the one in Assets/Resources if we want to debut it...
        private static string compiled
        {
            get
            {
                // Each vertex is transformed by the model-view-projection matrix and _MainTex is
                // sampled at its UV. Depth testing always passes, with no depth write, culling,
                // fog or blending, in the Background queue, so the texture is copied as is.
                return "Shader \"Mitebex/Omnity/FinalPass6\" { \n" +
"Properties {\n" +
"    _MainTex (\"Base (RGB)\", 2D) = \"white\" {}\n" +
"}\n" +
"\n" +
"\n" +
"// ------------------------------------------------------------------------------\n" +
"// Fragment Shader\n" +
"// ------------------------------------------------------------------------------\n" +
"\n" +
"CGINCLUDE\n" +
"// shader parameters\n" +
"\n" +
"// Shader properties\n" +
"	sampler2D _MainTex;\n" +
"\n" +
"	struct appdata {\n" +
"		float4 vertex : POSITION;\n" +
"		half2 texcoord : TEXCOORD0;\n" +
"	};\n" +
"\n" +
"	struct v2f\n" +
"	{\n" +
"		float4 pos : POSITION;\n" +
"		half2 uv : TEXCOORD0;\n" +
"	};\n" +
"\n" +
"	v2f VertexProgram(appdata IN){\n" +
"		v2f o;\n" +
"		o.pos = mul(UNITY_MATRIX_MVP, IN.vertex);\n" +
"		o.uv = IN.texcoord;\n" +
"		return o;\n" +
"	}\n" +
"\n" +
"	half4 FragmentProgram(v2f i) : COLOR{\n" +
"		return  tex2D(_MainTex, i.uv);\n" +
"	}\n" +
"\n" +
"ENDCG\n" +
"\n" +
"// ------------------------------------------------------------------------------\n" +
"// SHADER DEFINITION\n" +
"// ------------------------------------------------------------------------------\n" +
"\n" +
"SubShader {\n" +
"	Tags {\"Queue\"=\"Background\"  \"IgnoreProjector\"=\"True\"}\n" +
"	// ------- PASS 0\n" +
"	Pass {\n" +
"	    ZTest Always Cull Off ZWrite Off Fog { Mode off } Blend Off \n" +
"\n" +
"\n" +
"		CGPROGRAM // ------- CGPROGRAM\n" +
"\n" +
"		#pragma vertex VertexProgram\n" +
"		#pragma fragment FragmentProgram\n" +
"		\n" +
"		ENDCG // ------- ENDCGPROGRAM\n" +
"	} // ------- end PASS\n" +
"}\n" +
"}\n";
            }
        }

        public FinalPassShaderOmnity6() { }

        /// <summary>
        /// This must match the name declared in the embedded source, or the two branches of Apply
        /// would load different shaders.
        /// </summary>
        private static String shadername = "Mitebex/Omnity/FinalPass6";
        internal static void Apply(Renderer r)
        {
            // When true, the shader is found by name among those Unity already has. Otherwise a
            // material is built from the embedded text. Either way, each call assigns a fresh
            // material to r.
            if (FinalPassSetup.useShaderSource)
            {
                Debug.Log("loading shader " + shadername);
                r.material = new Material(Shader.Find(shadername));
            }
            else
                r.material = new Material(compiled);
        }
    }
}
