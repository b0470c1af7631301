// Stand-in for the Unity engine: cameras (perspective projection math only; nothing is drawn),
// the audio listener and the system information the project reads.
namespace UnityEngine
{
	public partial struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
	}

	public partial class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		/// <summary>The camera views the whole screen.</summary>
		public Rect pixelRect { get { return new Rect(0, 0, Screen.width, Screen.height); } }
		public float pixelHeight { get { return pixelRect.height; } }
		public float aspect { get { Rect r = pixelRect; return r.height == 0f ? 1f : r.width / r.height; } }

		public static Camera main {
			get {
				foreach (GameObject go in PlayerLoop.Objects())
					if (go.tag == "MainCamera" && go.activeInHierarchy) { Camera c = go.GetComponent<Camera>(); if (c != null) return c; }
				return null;
			}
		}

		/// <summary>Viewport coordinates (0..1 across the view) and, in z, the distance along the view.</summary>
		public Vector3 WorldToViewportPoint(Vector3 p) {
			Vector3 local = transform.InverseTransformDirection(p - transform.position);
			float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			float z = local.z == 0f ? 1E-06f : local.z;
			return new Vector3(0.5f + local.x / (z * t * aspect) * 0.5f, 0.5f + local.y / (z * t) * 0.5f, local.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 v) {
			float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			Vector3 local = new Vector3((v.x - 0.5f) * 2f * v.z * t * aspect, (v.y - 0.5f) * 2f * v.z * t, v.z);
			return transform.position + transform.TransformDirection(local);
		}
		public Ray ViewportPointToRay(Vector3 v) {
			Vector3 far = ViewportToWorldPoint(new Vector3(v.x, v.y, 1f));
			// This ray starts at the camera's position, while Unity's starts on the near clip
			// plane.
			return new Ray(transform.position, far - transform.position);
		}
	}

	public sealed partial class GameObject
	{
		public Camera camera { get { return GetComponent<Camera>(); } }
	}

	public partial class AudioListener : Behaviour { }

	public static partial class SystemInfo
	{
		/// <summary>
		/// This stub always returns this fixed string, while Unity reports the version of the
		/// graphics device in use.
		/// </summary>
		public static string graphicsDeviceVersion { get { return "OpenGL 2.1 (engine stand-in)"; } }
	}
}
