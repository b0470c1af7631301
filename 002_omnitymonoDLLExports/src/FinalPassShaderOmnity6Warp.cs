/*
 * Supplies a full-screen warp shader for a final render pass and attaches it to a renderer. The
 * compiled property builds ShaderLab source around shadername; its fragment program remaps each
 * pixel's uv through convert_uv_to_uv, which calls convert_cyl_to_dome, and then samples _MainTex
 * at the remapped uv. Apply gives the renderer a new material, either by looking the shader up by
 * name or by building it from that embedded source. The choice depends on the static
 * FinalPassSetup.useShaderSource flag.
 */
using UnityEngine;

namespace omnitymono.DLLExports {
	partial class FinalPassShaderOmnity6Warp {
	   
		/// <summary>
		/// The shader first maps uv from [0,1] to about [-2.83, 2.83] through
		/// (uv*1.8-0.9)*3.1415926. For example, uv 0.5 gives 0 and uv 1 gives 2.827.
		/// convert_cyl_to_dome reads only k[0] to k[21] of the 32-entry array, and forces theta2y
		/// to 0 when k[14] exceeds v.y. A pixel whose squared warped distance is below 1.5 takes x
		/// from frac of the scaled position. Any other pixel takes x = uv.x*0.1825+0.8175, so uv.x
		/// 0 gives 0.8175 and uv.x 1 gives 1.0. The y value always comes from the position and
		/// never from the in_dome test, and frac wraps both coordinates into [0,1).
		/// </summary>
		private static string compiled { get { return 
			"Shader \"" + shadername + @"""
{
	Properties 
	{
		_MainTex (""Base (RGB)"", 2D) = ""white"" {}
	}
	SubShader 
	{
		Pass 
		{
		CGPROGRAM

#pragma vertex vert_img
#pragma fragment frag
#pragma fragmentoption ARB_precision_hint_fastest
#pragma target 3.0


#include ""UnityCG.cginc""
uniform sampler2D _MainTex;

uniform float _k1;  
uniform float _k2;  
uniform float _k3;  
uniform float _k4;  
uniform float _k5;  
uniform float _k6;  
uniform float _k7;  
uniform float _k8;
uniform float _k9;  
uniform float _k10; 
uniform float _k11; 
uniform float _k12; 
uniform float _k13; 
uniform float _k14; 
uniform float _k15; 
uniform float _k16;
uniform float _k17; 
uniform float _k18; 
uniform float _k19; 
uniform float _k20; 
uniform float _k21; 
uniform float _k22; 
uniform float _k23; 
uniform float _k24;
uniform float _k25; 
uniform float _k26; 
uniform float _k27; 
uniform float _k28; 
uniform float _k29; 
uniform float _k30; 
uniform float _k31; 
uniform float _k32;
uniform float _k33; 
uniform float _k34; 
uniform float _k35; 
uniform float _k36; 
uniform float _k37; 
uniform float _k38; 
uniform float _k39; 
uniform float _k40;
uniform float _k41; 
uniform float _k42; 
uniform float _k43; 
uniform float _k44; 
uniform float _k45; 
uniform float _k46; 
uniform float _k47; 
uniform float _k48;
uniform float _k49; 
uniform float _k50; 
uniform float _k51; 
uniform float _k52; 
uniform float _k53; 
uniform float _k54; 
uniform float _k55; 
uniform float _k56;
uniform float _k57; 
uniform float _k58; 
uniform float _k59; 
uniform float _k60; 
uniform float _k61; 
uniform float _k62; 
uniform float _k63; 
uniform float _k64;
uniform float _k65; 
uniform float _k66; 
uniform float _k67; 
uniform float _k68; 
uniform float _k69; 
uniform float _k70; 
uniform float _k71; 
uniform float _k72;
uniform float _k73; 
uniform float _k74; 
uniform float _k75; 
uniform float _k76; 
uniform float _k77; 
uniform float _k78; 
uniform float _k79; 
uniform float _k80;
uniform float _k81; 
uniform float _k82; 
uniform float _k83; 
uniform float _k84; 
uniform float _k85; 
uniform float _k86; 
uniform float _k87; 
uniform float _k88;
uniform float _k89; 
uniform float _k90; 
uniform float _k91; 
uniform float _k92; 
uniform float _k93; 
uniform float _k94; 
uniform float _k95; 
uniform float _k96;
uniform float _k97; 
uniform float _k98; 
uniform float _k99; 
uniform float _k100; 
uniform float _k101; 
uniform float _k102; 
uniform float _k103; 
uniform float _k104;
uniform float _k105; 
uniform float _k106; 
uniform float _k107; 
uniform float _k108; 
uniform float _k109; 
uniform float _k110; 
uniform float _k111; 
uniform float _k112;
uniform float _k113; 
uniform float _k114; 
uniform float _k115; 
uniform float _k116; 
uniform float _k117; 
uniform float _k118; 
uniform float _k119; 
uniform float _k120;
uniform float _k121; 
uniform float _k122; 
uniform float _k123; 
uniform float _k124; 
uniform float _k125; 
uniform float _k126; 
uniform float _k127; 
uniform float _k128;
uniform float _k129; 
uniform float _k130; 
uniform float _k131; 
uniform float _k132; 


/* v = pixel location in cylindrical space (after a LOT of math). */
float2 convert_cyl_to_dome(float2 v)
{
	float k[32] = {_k1,  _k2,  _k3,  _k4,  _k5,  _k6,  _k7,  _k8, 
	               _k9,  _k10, _k11, _k12, _k13, _k14, _k15, _k16,
				   _k17, _k18, _k19, _k20, _k21, _k22, _k23, _k24,
				   _k25, _k26, _k27, _k28, _k29, _k30, _k31, _k32 };

	if (0) { /* if there is no math required */
		return v;
	}
	else {
		float r2y =            (k[0] * v.y  + k[1]);
		float thetay = atan  ( (k[2] * v.y  + k[3])   );
		float sthetay = sin  ( thetay );
		float cthetay = cos  ( thetay );

		float result_x = 
			(((k[4] *  v.x - k[5])*cthetay + (k[6] * v.x - k[7])*sthetay)*r2y + k[8]*2)/(k[9]);

		float  theta2y = 
			acos ( (cthetay - k[11]) * r2y/(k[10]*v.y)   + (v.x * atan(r2y*cthetay -k[12])/(k[13]*r2y)));

		theta2y = (k[14] > v.y ) ? 0.0 : theta2y;

		float  stheta2y = sin (theta2y ) ;
		float  ctheta2y = cos (theta2y ) ;
	
		float result_y = ((-(k[15]*v.x  + k[16])* ctheta2y + sthetay * (  k[17] * v.x + k[18])) * k[19]/r2y + k[20]*2)/k[21] ; 

		float2 result_v = {result_x, result_y} ;      
		return result_v;
	}
}
	 

/* uvcoord is the uv location in the FRAG or pixel shader */
float2 convert_uv_to_uv (float2 uvcoord)
{
	/* xyÂ is the coordinates in long and lat as calculated by the format given from the vertex shader	 */
	float2 xy = ( (uvcoord * 1.8 ) - 0.9 ) * 3.1415926;

	/* the position output is the cylindrical space to dome space function */
	float2 position = convert_cyl_to_dome(xy);

	/* at this point some math is done in a vacuum until we use the position output to pick a location to write to */
	float distsq = dot(position, position);

	/* the cutoff is we still use the black border so anything within 1.35 of the center should be pulled from the source camera [Dome] image else we pull from the right black bar [Black] image */
	bool in_dome = (distsq < 1.5);

	/*  we do % here on some math to write from corner to corner of the image */
	/*  the in_dome variable makes it so black or dome picked based on cutoff above */
	/*  black bar is 28.0777 degrees from center, this function reached 135.376535 degrees so... 0.1825  */
	float2 results;
	results.x = 
		frac(position.x * 1.138888897 * 0.5 + 0.5) * in_dome +
		!in_dome * (uvcoord.x * 0.1825 + 0.8175);

	results.y = frac(-position.y * .3189964815 * 0.5 + 0.5);

	/* because uvcoord is in we can use it here without doing math, when we use position this function fails on the black part because position doesnt have a real-object based answer, it has an attempted answer */
	return results;
}


	/**
	 *  NOTE:
	 * For the most part the remaining code can simply be copied from a similar
	 * Image Effect shader.  The only place things change is when sampling the
	 * texture.  The custom function must be used in order to use the un-warped
	 * uv coordinates.
	 */

	 fixed4 frag (v2f_img i) : COLOR
	{
		fixed4 output;
		
		output = tex2D ( _MainTex , convert_uv_to_uv  ( i.uv) );
		return output;
	}


		ENDCG
		}
	} 
}
"; } }
		/// <summary>
		/// The same name goes into the embedded source and into Shader.Find, so both paths produce
		/// a shader with one name. Renaming it changes both paths at once.
		/// </summary>
		static string shadername = "Mitebex/Omnity/FinalPass6Warp";

		/// <summary>
		/// Each call assigns a newly created Material, which replaces whatever material the
		/// renderer held before.
		/// </summary>
		internal static void Apply(Renderer r) {
			// A single static flag decides the path for every renderer passed in.
			if (FinalPassSetup.useShaderSource) {
				Debug.Log("loading shader " + shadername);
				// Shader.Find only finds a shader with this exact name that is available to the
				// project.
				r.material = new Material( Shader.Find( shadername ));
			} else {
				// Builds the material straight from the source text, so this path needs no
				// separate shader asset.
				r.material = new Material(compiled);
			}
		}
	}
}
