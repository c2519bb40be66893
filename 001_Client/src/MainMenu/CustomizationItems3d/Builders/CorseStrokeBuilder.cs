/*
 * Supplies ItemBuilder with a transform, reusing the current instance or else creating an empty
 * named GameObject.
 */
using UnityEngine;

namespace Client.MainMenu.CustomizationItems3d.Builders {
    internal class CorseStrokeBuilder : ItemBuilder {
        protected override Transform Create() {
            // Reusing keeps one object across item changes rather than creating a new one each
            // time.
            if (instance) { return instance; }
            GameObject gameObject = new GameObject("DefaultCorseStroke");
            return gameObject.transform;
        }
    }
}
