// The part of FinalPassShaderPosterWarp that holds its compiled shader text. That text is not in the
// project and cannot be had, so this is a blank placeholder shader under the class's shader name.
namespace omnitymono.DLLExports
{
    internal partial class FinalPassShaderPosterWarp
    {
        static FinalPassShaderPosterWarp()
        {
            compiled = "Shader \"" + shadername + "\" {\r\nSubShader { Pass { } }\r\n}\r\n";
        }
    }
}
