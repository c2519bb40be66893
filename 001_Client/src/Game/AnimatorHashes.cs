/*
 * Hashes the animator parameter names once, in the static initializer, so code that drives
 * character animators can pass an int instead of hashing a string on every call. Each string must
 * match a parameter name in the animator controller exactly, or setting the parameter has no
 * effect.
 */
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// Hashes of the animator parameters of the characters, in the match and in the menu.
    /// </summary>
    internal static class AnimatorHashes
    {
        /// <summary>
        /// Parameters used by the avatar animator during a match: movement, speeds, state, weapon
        /// and consumable poses, and the finishing move.
        /// </summary>
        internal static readonly int Forward = Animator.StringToHash("Forward");
        internal static readonly int Right = Animator.StringToHash("Right");
        internal static readonly int ForceX = Animator.StringToHash("ForceX");
        internal static readonly int ForceZ = Animator.StringToHash("ForceZ");
        internal static readonly int MovementSpeed = Animator.StringToHash("MovementSpeed");
        internal static readonly int PreparationSpeed = Animator.StringToHash("PreparationSpeed");
        internal static readonly int DisarmamentSpeed = Animator.StringToHash("DisarmamentSpeed");
        internal static readonly int RiseFromKneesSpeed = Animator.StringToHash("RiseFromKneesSpeed");
        internal static readonly int State = Animator.StringToHash("State");
        internal static readonly int Crouch = Animator.StringToHash("Crouch");
        internal static readonly int WeaponType = Animator.StringToHash("WeaponType");
        internal static readonly int MeleeWeaponType = Animator.StringToHash("MeleeWeaponType");
        internal static readonly int WeaponState = Animator.StringToHash("WeaponState");
        internal static readonly int ConsumableType = Animator.StringToHash("ConsumableType");
        internal static readonly int Shot = Animator.StringToHash("Shot");
        internal static readonly int FinishingKiller = Animator.StringToHash("FinishingKiller");
        internal static readonly int FinishingCharacter = Animator.StringToHash("FinishingCharacter");
        internal static readonly int FinishingWeapon = Animator.StringToHash("FinishingWeapon");
        internal static readonly int FinishingUniversal = Animator.StringToHash("FinishingUniversal");
        internal static readonly int FinishingSpeed = Animator.StringToHash("FinishingSpeed");
        internal static readonly int Finish = Animator.StringToHash("Finish");

        /// <summary>
        /// Parameters of the menu character animator. The field names end in UI, but the hashed
        /// strings do not; for example, AnimationPoseUI hashes "AnimationPose".
        /// </summary>
        internal static readonly int AnimationPoseUI = Animator.StringToHash("AnimationPose");
        internal static readonly int WeaponPoseUI = Animator.StringToHash("WeaponPose");
        internal static readonly int meleeHitUI = Animator.StringToHash("MeleeHit");
        internal static readonly int PoseNumUI = Animator.StringToHash("PoseNum");
    }
}
