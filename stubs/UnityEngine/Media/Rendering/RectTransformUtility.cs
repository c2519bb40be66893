// Stand-in for the Unity engine (UnityEngine.RectTransformUtility): where a world point of the UI shows on the screen; not Unity's code.
namespace UnityEngine {
	public static class RectTransformUtility {
		// With no camera (a screen-space overlay canvas) world units are screen pixels.
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) {
			if (cam == null)
				return new Vector2(worldPoint.x, worldPoint.y);
			Vector3 screen = cam.WorldToScreenPoint(worldPoint);
			return new Vector2(screen.x, screen.y);
		}
	}
}
