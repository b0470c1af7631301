using System;
using UnityEngine;

namespace Explorer
{
	/// <summary>
	/// The dome projection. The program's settings turn it on: EXPLORER_USE_OMNITY=1 (or true) in
	/// the environment when the program starts sets SettingsManager.useOmnity, and the projection
	/// plugin, the GUI positioner and the callback example go on the main camera. While it is on,
	/// the F12 key asks the plugin to reload its configuration. EXPLORER_USE_OSC_NETWORKING=1 (or
	/// true) likewise sets SettingsManager.useOSCNetworking: the video layers then also take OSC
	/// commands over UDP and HTTP (see BaseImageCollection.Build).
	/// </summary>
	public partial class Application
	{
		public const string useOmnityVariable = "EXPLORER_USE_OMNITY";
		public const string useOSCNetworkingVariable = "EXPLORER_USE_OSC_NETWORKING";
		public const string omnityReloadKey = "f12";

		partial void StartParts()
		{
			string setting = System.Environment.GetEnvironmentVariable(useOmnityVariable);
			if (setting == "1" || string.Equals(setting, "true", StringComparison.OrdinalIgnoreCase))
			{
				StartDome();
			}
			setting = System.Environment.GetEnvironmentVariable(useOSCNetworkingVariable);
			if (setting == "1" || string.Equals(setting, "true", StringComparison.OrdinalIgnoreCase))
			{
				SettingsManager.useOSCNetworking = true;
			}
		}

		/// <summary>
		/// Turns the dome projection on: the plugin (once) and the parts that hook into its reload
		/// go on the main camera's object.
		/// </summary>
		public void StartDome()
		{
			SettingsManager.useOmnity = true;
			UnityEngine.Camera camera = UnityEngine.Camera.main;
			if (camera == null)
			{
				camera = mainCamera.unityCamera;
			}
			GameObject cameraObject = camera.gameObject;
			if (cameraObject.GetComponent<Omnity>() == null)
			{
				cameraObject.AddComponent<Omnity>();
			}
			cameraObject.AddComponent<GUIPositioner>();
			cameraObject.AddComponent<EventCallbackExample>();
			Console.Get().Write("Dome projection on (camera " + cameraObject.name + ").", false);
		}

		partial void UpdateParts()
		{
			if (SettingsManager.useOmnity && Omnity.anOmnity != null && Input.GetKeyDown(omnityReloadKey))
			{
				Omnity.anOmnity.Reload();
			}
		}
	}
}
