// Stand-in for the Unity engine (UnityEngine.WheelCollider): a vehicle wheel; it has no shape the physics queries hit; not Unity's code.
namespace UnityEngine {
	public class WheelCollider : Collider {
	}
}
