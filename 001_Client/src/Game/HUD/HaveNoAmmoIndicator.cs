using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{
    /// <summary>
    /// Flashes a warning when a ranged weapon is ready but out of ammo while a target is locked.
    /// </summary>
    public class HaveNoAmmoIndicator : MonoBehaviour
    {
        [SerializeField]
        private float transitionTime;
        
        [SerializeField]
        private float targetLockedDelay;

        [SerializeField]
        private Graphic[] graphicsToShow = new Graphic[0];

        private float targetNotLockedTimer;

        private bool visible;
        
        /// <summary>
        /// This empty Unity Update is kept separate from the overload below, which takes the avatar
        /// and is driven by the caller.
        /// </summary>
        void Update()
        {
        }

        public void Update(AvatarController localAvatar)
        {
            var enabled = false;
            
            if (localAvatar != null)
            {
                // Counts the time since the target was last locked, and resets to 0 while it is
                // locked.
                targetNotLockedTimer = localAvatar.TargetLocked ? 0 : targetNotLockedTimer + Time.deltaTime;

                var ammoCondition = localAvatar.CurWeaponState == AvatarController.WeaponState.Ready && localAvatar.HasRangeWeapon && !localAvatar.HasAmmo;
                
                enabled = ammoCondition && localAvatar.TargetLocked;

                // Grace period: a warning already on stays visible for targetLockedDelay seconds
                // after the lock drops, so brief lock losses do not make it flicker.
                if (visible && ammoCondition && !enabled && targetNotLockedTimer < targetLockedDelay)
                {
                    enabled = true;
                }
            }
            
            // The fade starts only when the state changes. Restarting CrossFadeAlpha every frame
            // would keep restarting the transition.
            if (visible == enabled) return;
            SetEnabled(enabled);
        }

        void SetEnabled(bool enabled)
        {
            visible = enabled;
            var alphaValue = enabled ? 1f : 0f;
            
            foreach (var graphic in graphicsToShow)
            {
                if (graphic == null) continue;
                graphic.CrossFadeAlpha(alphaValue, transitionTime, false);
            }
        }

        void Awake()
        {
            foreach (var graphic in graphicsToShow)
            {
                if (graphic == null) continue;
                // Hides every graphic at once on start so the warning does not show before the
                // first update.
                graphic.CrossFadeAlpha(0, 0, true);
            }
        }
    }
}
