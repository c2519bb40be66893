using Client.Game;
using Client.Game.Items;
using UnityEngine;

namespace Client.Lobby.Character
{
    /// <summary>
    /// Drives the animator of a character in the match: its state (on foot, kneeling, in a
    /// vehicle...), movement blend, weapon and the finishing animations.
    /// </summary>
    public class CharacterAnimatorFacade : MonoBehaviour
    {
        private enum AnimState
        {
            Foot,
            Death,
            InVehicle,
            UsingConsumable,
            Stun,
            Parachute,
            Knee,
            Finishing
        }

        [SerializeField] private Animator animator;

        /// <summary>
        /// The speed the movement blend is scaled by; at this speed the run plays at full weight.
        /// </summary>
        internal float MaxVelocity { get; set; } = 1f;

        internal bool Enabled
        {
            get { return animator.enabled; }
            set { animator.enabled = value; }
        }

        internal bool ApplyRootMotion
        {
            get { return animator.applyRootMotion; }
            set { animator.applyRootMotion = value; }
        }

        internal AvatarController.WeaponState WeaponState
        {
            set { animator.SetInteger(AnimatorHashes.WeaponState, (int)value); }
        }

        /// <summary>
        /// Animation speeds follow the avatar's attributes: a 0.5 s preparation plays the one
        /// second clip twice as fast.
        /// </summary>
        internal void Configure(float movementSpeed, float preparationDuration, float disarmamentDuration, float riseFromKneesDuration)
        {
            animator.SetFloat(AnimatorHashes.MovementSpeed, movementSpeed);
            animator.SetFloat(AnimatorHashes.PreparationSpeed, 1f / preparationDuration);
            animator.SetFloat(AnimatorHashes.DisarmamentSpeed, 1f / disarmamentDuration);
            animator.SetFloat(AnimatorHashes.RiseFromKneesSpeed, 1f / riseFromKneesDuration);
        }

        internal void SetMovement(float forward, float right)
        {
            float scale = MaxVelocity > 0 ? 1f / MaxVelocity : 0f;
            animator.SetFloat(AnimatorHashes.Forward, forward * scale);
            animator.SetFloat(AnimatorHashes.Right, right * scale);
        }

        internal void SetMovementForce(float x, float z)
        {
            animator.SetFloat(AnimatorHashes.ForceX, x);
            animator.SetFloat(AnimatorHashes.ForceZ, z);
        }

        internal void SetWeaponType(WeaponType weaponType)
        {
            animator.SetInteger(AnimatorHashes.WeaponType, (int)weaponType);
        }

        /// <summary>
        /// Holds the weapon pose of a finishing: the weapon its animations are made for.
        /// </summary>
        internal void SetWeaponType(FinishingAnimWeapon weaponType)
        {
            animator.SetInteger(AnimatorHashes.FinishingWeapon, (int)weaponType);
        }

        internal void SetMeleeWeaponType(int meleeHitAnimNum)
        {
            animator.SetInteger(AnimatorHashes.MeleeWeaponType, meleeHitAnimNum);
        }

        internal void PlayShot()
        {
            animator.SetTrigger(AnimatorHashes.Shot);
        }

        internal void SetFootState(bool crouch)
        {
            SetState(AnimState.Foot);
            animator.SetBool(AnimatorHashes.Crouch, crouch);
        }

        internal void SetDeathState()
        {
            SetState(AnimState.Death);
        }

        internal void SetInVehicleState()
        {
            SetState(AnimState.InVehicle);
        }

        internal void SetUsingConsumableState(ConsumableAnimationType animationType)
        {
            animator.SetInteger(AnimatorHashes.ConsumableType, (int)animationType);
            SetState(AnimState.UsingConsumable);
        }

        internal void SetStunState()
        {
            SetState(AnimState.Stun);
        }

        internal void SetParachute()
        {
            SetState(AnimState.Parachute);
        }

        internal void SetKneeState()
        {
            SetState(AnimState.Knee);
        }

        internal void SetFinishingState()
        {
            SetState(AnimState.Finishing);
        }

        /// <summary>
        /// Starts the paired finishing animation: the killer's or the victim's side of the clip
        /// chosen by the killer's character and weapon, or the universal one.
        /// </summary>
        internal void PlayFinishAnim(bool isKiller, CharacterType killerType, FinishingAnimWeapon killerWeapon, float speed, bool universalAnim)
        {
            animator.SetBool(AnimatorHashes.FinishingKiller, isKiller);
            animator.SetInteger(AnimatorHashes.FinishingCharacter, (int)killerType);
            animator.SetInteger(AnimatorHashes.FinishingWeapon, (int)killerWeapon);
            animator.SetBool(AnimatorHashes.FinishingUniversal, universalAnim);
            animator.SetFloat(AnimatorHashes.FinishingSpeed, speed);
            animator.SetTrigger(AnimatorHashes.Finish);
        }

        private void SetState(AnimState state)
        {
            animator.SetInteger(AnimatorHashes.State, (int)state);
        }
    }
}
