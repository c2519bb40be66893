/*
 * Reacts to lock changes by blocking interaction on a CanvasGroup and, if enabled, dimming it to
 * lockedOpacity; unlocking restores full opacity.
 */
using UnityEngine;

namespace Client.MainMenu.UI.ComponentLocker {
    public class CanvasGroupObserver : LockerObserver {
        [SerializeField] float lockedOpacity = 0.75f;
        [SerializeField] CanvasGroup drivenCanvasGroup;
        [SerializeField] bool changeOpacity;

        protected override void ProcessLockChanged(bool locked) {
            drivenCanvasGroup.interactable = !locked;

            // When the flag is off, alpha keeps whatever value it already had.
            if (changeOpacity) {
                drivenCanvasGroup.alpha = locked
                    ? lockedOpacity
                    : 1f;
            }
        }
    }
}
