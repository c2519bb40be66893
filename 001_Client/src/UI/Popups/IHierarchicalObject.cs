/*
 * Transform hierarchy operations: sibling order, reparenting, and destruction after an optional
 * delay that defaults to 0.
 */
using UnityEngine;

namespace Client.UI.Popups {
    interface IHierarchicalObject {
        int GetSiblingIndex();
        void SetSiblingIndex(int index);
        void SetParent(Transform parent);
        void Destroy(float time = 0f);
    }
}
