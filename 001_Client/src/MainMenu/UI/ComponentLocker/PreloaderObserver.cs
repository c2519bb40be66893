/*
 * Shows the preloader object while locked and hides it when unlocked by toggling its active state.
 */
using UnityEngine;

namespace Client.MainMenu.UI.ComponentLocker {
    public class PreloaderObserver : LockerObserver {
        [SerializeField] GameObject preloaderObj;

        protected override void ProcessLockChanged(bool locked) {
            preloaderObj.SetActive(locked);
        }
    }
}
