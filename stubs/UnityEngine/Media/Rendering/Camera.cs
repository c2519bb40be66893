// Stand-in for the Unity engine (UnityEngine.Camera): projection settings and the world/screen/viewport maths of a camera at its transform; renders nothing; not Unity's code.
namespace UnityEngine {
	public class Camera : Behaviour {
		float? fixedAspect;

		// The first enabled camera tagged "MainCamera" on an active object, as Unity finds it; after a scene load, when none, a placeholder.
		public static Camera main {
			get {
				foreach (Camera camera in FindObjectsOfType<Camera>()) {
					if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera"))
						return camera;
				}
				if (!Engine.sceneLoadedOnce)
					return null;
				Camera placeholder = (Camera)Placeholders.CreateSceneObject("Main Camera", typeof(Camera));
				placeholder.tag = "MainCamera";
				return placeholder;
			}
		}

		public float fieldOfView { get; set; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public RenderTexture targetTexture { get; set; }

		int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
		int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

		// Width over height of what the camera renders to, unless set.
		public float aspect {
			get { return fixedAspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
			set { fixedAspect = value; }
		}

		public Vector3 WorldToViewportPoint(Vector3 position) {
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfHeight = HalfHeightAt(local.z);
			float halfWidth = halfHeight * aspect;
			return new Vector3(local.x / halfWidth * 0.5f + 0.5f, local.y / halfHeight * 0.5f + 0.5f, local.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 viewport = WorldToViewportPoint(position);
			return new Vector3(viewport.x * pixelWidth, viewport.y * pixelHeight, viewport.z);
		}

		// The point `position.z` in front of the camera that shows at screen point (x, y).
		public Vector3 ScreenToWorldPoint(Vector3 position) {
			float halfHeight = HalfHeightAt(position.z);
			float halfWidth = halfHeight * aspect;
			float x = (pixelWidth > 0 ? position.x / pixelWidth : 0.5f) * 2f - 1f;
			float y = (pixelHeight > 0 ? position.y / pixelHeight : 0.5f) * 2f - 1f;
			Vector3 local = new Vector3(x * halfWidth, y * halfHeight, position.z);
			return transform.position + transform.rotation * local;
		}

		// Half the height of the view at a depth in front of the camera.
		float HalfHeightAt(float depth) {
			if (orthographic)
				return orthographicSize;
			return depth * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
		}
	}
}
