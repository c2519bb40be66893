/*
 * Drives the menu character's Animator: callers pick a pose, a weapon pose or a melee hit, and the
 * component writes the matching animator parameters. A melee hit also steps a pose counter, so
 * repeated hits cycle through posesAmount poses. Picking the Unlocked pose restarts the purchase
 * effect objects and starts a timer; when the timer runs out, UpdatePurchaseEffect hides them and
 * switches to the Inspection pose. During the IK pass the left hand is pulled toward the position
 * and rotation set from outside, with a weight that ramps up. Weapon state and swap steps arrive
 * as integers and are turned into the events below.
 */
using System;
using Client.Game;
using UnityEngine;

namespace Client.MainMenu
{
    class CharacterAnimatorFacadeUI : MonoBehaviour
    {
        [SerializeField] private Animator animator;
        [SerializeField] private float purchaseEffectLength = 1.5f;
        [SerializeField] private GameObject[] purchaseEffectObjects;
        [SerializeField] private int posesAmount = 2;
        /// <summary>
        /// Blend weight for the left-hand IK goals, kept in 0..1 by OnAnimatorIK.
        /// </summary>
        private float ikWeight = 1;

        private int poseNum;

        /// <summary>
        /// Seconds since the unlock effects started; float.MaxValue means no effect is running, so
        /// UpdatePurchaseEffect returns at once.
        /// </summary>
        private float purchaseEffectTime = float.MaxValue;

        private Vector3 ikPosition;
        private Quaternion ikRotation;


        public bool IKEnabled { get; set; }

        public void SetIKPosition(Vector3 pos)
        {
            ikPosition = pos;
        }

        public void SetIKRotation(Quaternion rot)
        {
            ikRotation = rot;
        }

        /// <summary>
        /// Вызывается когда начинается смена состояний анимации оружия
        /// </summary>
        public event Action OnWeaponStateChanged;

        /// <summary>
        /// Вызывается когда можно менять оружие на переднем плане
        /// </summary>
        public event Action OnWeaponSwapPositionReached;

        /// <summary>
        /// Вызывается когда смена оружия закончилась
        /// </summary>
        public event Action OnWeaponSwapFinished;

        /// <summary>
        /// Вызывается для проигрывания звука хвита
        /// </summary>
        public event Action OnPlayHitSoundReached;

        public int WeaponState { get; private set; }

        public void PlayPoseAnim(AnimationPose pose)
        {
            animator.SetInteger(AnimatorHashes.AnimationPoseUI, (int) pose);
            if (pose == AnimationPose.Unlocked)
            {
                PlayUnlockEffects();
            }
        }

        public void SetWeaponPose(int poseNum)
        {
            animator.SetInteger(AnimatorHashes.WeaponPoseUI, poseNum);
        }

        public void PlayMeleeHit()
        {
            animator.SetTrigger(AnimatorHashes.meleeHitUI);
            SwitchPose();
        }

        private void SwitchPose()
        {
            // Wraps the counter so hits cycle through the poses: with posesAmount 2 the values go
            // 0, 1, 0, 1. A posesAmount of 0 keeps it at 0 instead of taking an integer modulo by
            // zero, which would throw.
            poseNum = posesAmount == 0 ? 0 : (poseNum + 1) % posesAmount;
            animator.SetInteger(AnimatorHashes.PoseNumUI, poseNum);
        }

        private void OnAnimatorIK()
        {
            // Dropping the weight to 0 while IK is off means that, once it is on again, the hand
            // blends in from the animated pose instead of snapping to the target.
            if (!IKEnabled)
            {
                ikWeight = 0;
                return;
            }

            // Adds one unit per second, so the full blend takes about one second: at 0.02 s per
            // frame it reaches 1 after 50 frames.
            ikWeight = Mathf.Clamp01(ikWeight + Time.deltaTime);

            animator.SetIKPosition(AvatarIKGoal.LeftHand, ikPosition);
            animator.SetIKRotation(AvatarIKGoal.LeftHand, ikRotation);
            animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, ikWeight);
            animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, ikWeight);
        }

        private void PlayUnlockEffects()
        {
            foreach (var effectsObj in purchaseEffectObjects)
            {
                // An object that is already active is switched off first, so the SetActive(true)
                // that follows enables it again and its effects restart from the beginning.
                if (effectsObj.activeSelf)
                {
                    effectsObj.SetActive(false);
                }

                effectsObj.SetActive(true);
            }

            purchaseEffectTime = 0;
        }

        private void UpdatePurchaseEffect()
        {
            // Also covers the idle case, since purchaseEffectTime starts at float.MaxValue.
            if (purchaseEffectTime > purchaseEffectLength)
            {
                return;
            }

            purchaseEffectTime += Time.deltaTime;

            // With purchaseEffectLength 1.5, the effects stay on until the accumulated frame time
            // reaches 1.5 seconds.
            if (purchaseEffectTime < purchaseEffectLength)
            {
                return;
            }

            foreach (var effectsObj in purchaseEffectObjects)
            {
                effectsObj.SetActive(false);
            }

            PlayPoseAnim(AnimationPose.Inspection);
        }

        private void OnDestroy()
        {
            // Dropping every subscriber keeps listeners from being called, or held, after this
            // component is gone.
            OnWeaponSwapFinished = null;
            OnWeaponStateChanged = null;
            OnWeaponSwapPositionReached = null;
            OnPlayHitSoundReached = null;
        }

        private void WeaponActionState(int state)
        {
            // State is stored before the event fires, so handlers can read it through WeaponState.
            WeaponState = state;
            OnWeaponStateChanged?.Invoke();
        }

        private void WeaponSwapPosition(int pos)
        {
            // Можно менять оружие
            if (pos == 1)
            {
                OnWeaponSwapPositionReached?.Invoke();
            }
            // Смена оружия полностью закончилась
            else if (pos == 2)
            {
                OnWeaponSwapFinished?.Invoke();
            }
        }

        private void PlayHitSound()
        {
            OnPlayHitSoundReached?.Invoke();
        }
    }
}
