/*
 * Find<T> gets component T from a named child and throws if no child matches. GetRectTransform
 * casts, throwing for a plain Transform.
 */
using UnityEngine;

namespace Client {
    public static class TransformExtensions {
        public static T Find<T>(this Transform transform, string name) {
            return transform.Find(name).GetComponent<T>();
        }

        public static RectTransform GetRectTransform(this Transform transform) {
            return (RectTransform)transform;
        }
    }
}
