/*
 * Extension helpers that map a collider to the GameObject it stands for, through an optional
 * ColliderParent, and compute squared distances without a square root.
 */
using UnityEngine;

namespace Client
{
	using MonoBehaviours;

	public static class ComponentExtension
	{
		public static GameObject GetColliderParent(this Collider collider)
		{
			ColliderParent cp = collider.GetComponent<ColliderParent>();
			// Without a ColliderParent component, the collider's own GameObject is used.
			if (cp == null) return collider.gameObject;
			return cp.parent;
		}
		public static float SqrDistance(this Vector3 from, Vector3 to)
		{
			Vector3 diff = to - from;
			return diff.x * diff.x + diff.y * diff.y + diff.z * diff.z;
		}
		public static float SqrDistance(this Vector2 from, Vector2 to)
		{
			Vector2 diff = to - from;
			return diff.x * diff.x + diff.y * diff.y;
		}
	}
}
