// Stand-in for the Unity engine: cameras (perspective projection math only; nothing is drawn),
// the audio listener and the system information the project reads.
namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public partial struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
		public Vector3 GetPoint(float distance) { return origin + direction * distance; }
	}

	public partial class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = Color.black;
		public RenderTexture targetTexture { get; set; }
		/// <summary>The viewport, normalised to the screen.</summary>
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		public Rect pixelRect {
			get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
			set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
		}
		public float pixelWidth { get { return pixelRect.width; } }
		public float pixelHeight { get { return pixelRect.height; } }
		public float aspect { get { return pixelHeight == 0f ? 1f : pixelWidth / pixelHeight; } }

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
		public Vector3 WorldToScreenPoint(Vector3 p) {
			Vector3 v = WorldToViewportPoint(p);
			Rect r = pixelRect;
			return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 v) {
			float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			Vector3 local = new Vector3((v.x - 0.5f) * 2f * v.z * t * aspect, (v.y - 0.5f) * 2f * v.z * t, v.z);
			return transform.position + transform.TransformDirection(local);
		}
		public Ray ViewportPointToRay(Vector3 v) {
			Vector3 far = ViewportToWorldPoint(new Vector3(v.x, v.y, 1f));
			return new Ray(transform.position, far - transform.position);
		}
		public Ray ScreenPointToRay(Vector3 p) {
			Rect r = pixelRect;
			return ViewportPointToRay(new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, 0f));
		}
	}

	public sealed partial class GameObject
	{
		public Camera camera { get { return GetComponent<Camera>(); } }
	}

	public partial class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}

	public static partial class SystemInfo
	{
		public static string graphicsDeviceVersion { get { return "OpenGL 2.1 (engine stand-in)"; } }
	}
}
