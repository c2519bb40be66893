// Stand-in for the Unity engine (UnityEngine.PhysicMaterial): a collider's surface, told apart by name; not Unity's code.
namespace UnityEngine {
	public class PhysicMaterial : Object {
		public PhysicMaterial() {
		}
	}
}
