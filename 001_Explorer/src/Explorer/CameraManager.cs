/*
 * Keeps one shared list of cameras: Add skips a camera already listed, Remove drops it, and
 * GetCameraById scans the list in order and returns the first camera whose id matches, or null.
 */
using System.Collections.Generic;
using EcmaScript;

namespace Explorer
{
	/// <summary>
	/// Every camera made, in order (each registers itself).
	/// </summary>
	public class CameraManager
	{
		private static CameraManager instance;

		public List<Camera.Camera> cameraList = new List<Camera.Camera>();

		private CameraManager()
		{
		}

		public static CameraManager Get()
		{
			if (instance == null)
			{
				instance = new CameraManager();
			}
			return instance;
		}

		public void Add(Camera.Camera explorerCamera)
		{
			// Keeping duplicates out means a camera added twice is listed once, so a single Remove
			// takes it out.
			if (!this.cameraList.Contains(explorerCamera))
			{
				this.cameraList.Add(explorerCamera);
			}
		}

		public void Remove(Camera.Camera explorerCamera)
		{
			this.cameraList.Remove(explorerCamera);
		}

		[ExposedFunction]
		public Camera.Camera GetCameraById(string id)
		{
			foreach (Camera.Camera explorerCamera in this.cameraList)
			{
				if (explorerCamera.id == id)
				{
					return explorerCamera;
				}
			}
			return null;
		}
	}
}
