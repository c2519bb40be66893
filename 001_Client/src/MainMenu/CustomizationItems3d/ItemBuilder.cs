/*
 * Holds one built transform per builder and calls the subclass's Create only when the requested
 * item's type or name differs from the cached one, then optionally moves the result to a target
 * pose.
 */
using Client.Lobby.CharCustomization;
using UnityEngine;

namespace Client.MainMenu.CustomizationItems3d {
    internal abstract class ItemBuilder {
        public bool SetPositionAndRotation { get; set; }
        protected Transform instance;
        protected ItemData curItemData;
        public Vector3 TargetPosition;
        public Quaternion TargetRotation;

        protected abstract Transform Create();
        public void Build(ItemData itemData) {
            // Only a live instance with the same type and name returns early, so Create runs only
            // on a change.
            if (instance && curItemData && curItemData.type == itemData.type && curItemData.name == itemData.name) { return; }
            curItemData = itemData;
            instance = Create();
            // The pose is applied after Create, including when Create handed back the reused
            // instance.
            if (SetPositionAndRotation) { instance.SetPositionAndRotation(TargetPosition, TargetRotation); }
        }

        public Transform GetInstance() {
            return instance;
        }
    }
}
