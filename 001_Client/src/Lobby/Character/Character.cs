using Client.Game;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Lobby.Character
{
    /// <summary>
    /// The character model of an avatar in the match: its bones and mount points, the weapons it
    /// holds and carries, its sounds and the avatar that drives it.
    /// </summary>
    public class Character : MonoBehaviour
    {
        public Transform center;
        public Transform head;
        public Transform leftHand;
        public Transform rightHand;
        public Transform weapon;
        public Transform weaponBagOnBackLeft;
        public Transform weaponBagOnBackRight;
        public Transform effectTransform;
        public GameObject boundingSphere;
        public AudioSource useConsumableAudioSource;
        public AudioSource changeWeaponAudioSource;

        [SerializeField] private Renderer bodyRenderer;

        /// <summary>
        /// Tells which back bag the primary weapon rides in; the secondary one takes the other.
        /// </summary>
        public bool isPrimaryOnLeft;

        internal Weapon currentWeapon;
        internal Weapon secondaryWeapon;
        internal AvatarController avatar;
        internal EffectManager EffectManager;

        /// <summary>
        /// The body's own material instances, so fading one character leaves the others as they
        /// are.
        /// </summary>
        internal Material[] materials => bodyRenderer.materials;

        internal Weapon WeaponOnBackLeft => weaponBagOnBackLeft.GetComponentInChildren<Weapon>();

        internal Weapon WeaponOnBackRight => weaponBagOnBackRight.GetComponentInChildren<Weapon>();
    }
}
