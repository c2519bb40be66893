/*
 * Holds per-weapon display settings assigned in the Unity inspector and exposes them to code that
 * poses a character holding the weapon in the menu: pose number, hit interval, melee flag and
 * left-hand IK target. It also toggles an animator state, switches the locked or unlocked look,
 * and plays a hit sound.
 */
using UnityEngine;

namespace Client.MainMenu.UI
{
    public class WeaponUI : MonoBehaviour
    {
        [SerializeField]
        private int weaponPoseNum = -1;

        [SerializeField]
        private float hitInterval = 5f;

        [SerializeField]
        private Animator actionAnimation;

        [SerializeField]
        private Transform leftHandDummy;

        [SerializeField]
        private bool iKEnabled = false;

        [SerializeField]
        private bool isMelee = false;

        [SerializeField]
        private CustomizationItems3d.ItemUnlockedSwitch unlockedSwitch;


        public void SetUnlocked(bool value)
        {
            // A missing switch only logs a warning with the object's name, so a prefab left unset
            // does not stop the caller.
            if (!unlockedSwitch) 
            {
                Debug.LogWarning("unlocked switch isn't set! GameObject: " + name);
                return;
            }
            unlockedSwitch.SetUnlocked(value);
        }

        public bool IsMelee                 { get { return isMelee; } }
        public bool IKEnabled               { get { return iKEnabled; } }

        public bool ActionStateEnabled
        {
            set
            {
                // Without an animator, the action state is ignored.
                if(actionAnimation != null) actionAnimation.SetBool("ActionState", value);
            }
        }

        public float GetHitInterval() { return hitInterval; }

        public int GetWeaponPoseNum() { return weaponPoseNum; }

        public Vector3 GetLeftHandIKPosition() { return leftHandDummy.position; }
        public Quaternion GetLeftHandIKRotation() { return leftHandDummy.rotation; }
        
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private AudioClip hitAudioClip;

        public void PlayHitSound()
        {
            // The sound plays only when both the source and the clip are assigned; PlayOneShot
            // lets repeated hits overlap.
            if (audioSource && hitAudioClip)
                audioSource.PlayOneShot(hitAudioClip);
        }
    }
}
