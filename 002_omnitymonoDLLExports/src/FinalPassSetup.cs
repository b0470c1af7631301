namespace omnitymono.DLLExports
{
	/// <summary>
	/// Chooses where the FinalPass* setters take their shader from: true looks the shader up by
	/// name (Shader.Find), false builds it from the shader text embedded in each setter.
	/// </summary>
	public static class FinalPassSetup
	{
		public static bool useShaderSource = false;
	}
}
