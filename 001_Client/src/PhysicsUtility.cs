/*
 * Shared fixed-size buffers, allocated once: 100 raycast hits and 20 colliders.
 */
using UnityEngine;

namespace Client {
    internal static class PhysicsUtility {
		internal static readonly RaycastHit[] raycastHitBuffer = new RaycastHit[100];
		internal static readonly Collider[] castColliderBuffer = new Collider[20];
	}
}
