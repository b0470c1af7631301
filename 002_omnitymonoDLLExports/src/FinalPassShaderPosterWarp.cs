/*
 * Gives a renderer a new poster-warp material, built from a shader found by name or from the
 * stored compiled string, as chosen by FinalPassSetup.useShaderSource.
 */
using System;
using UnityEngine;

namespace omnitymono.DLLExports
{
    internal partial class FinalPassShaderPosterWarp
    {
        private static String compiled { get; }

        private static String shadername = "Mitebex/Omnity/FinalPassShaderPosterWarp";


        internal static void Apply(Renderer r)
        {
            if (FinalPassSetup.useShaderSource)
            {
                Debug.Log("loading shader " + FinalPassShaderPosterWarp.shadername);
                // Both branches build a new Material on every call, so the renderer's material is
                // replaced each time.
                r.material = new Material(Shader.Find(FinalPassShaderPosterWarp.shadername));
            }
            else
            {
                r.material = new Material(FinalPassShaderPosterWarp.compiled);
            }
        }
    }
}
