/*
 * Drives the animated main-menu character for the skin category. It hooks into the character and
 * animator components on the builder's instance, and each Update advances timed pose changes,
 * left-hand IK and repeated melee swings. Weapon changes take two steps: SetWeapon starts the
 * animator's swap, and then the swap-position and swap-finished events apply the model and restore
 * IK.
 */
namespace Client.MainMenu.CustomizationItems3d.Views
{
	using System;
	using Builders;
	using Lobby.CharCustomization;
	using UI;
	using UnityEngine;


	internal class Skin3dView : CustomizationCategory3dView
	{
		private static float inspectionPoseInterval    = 17f;

		private         CharacterAnimatorFacadeUI animator;
		private         CharacterUI               character;
		private         string                    curWeaponName;
		private         float                     meleeHitTime = float.MaxValue;
		private         AnimationPose             pose;
		private         bool                      weaponUnlocked;
		private         bool                      matchMakingEnabled;
		private         float                     stateChangeTime = inspectionPoseInterval;


		public override RockView.ViewFlags RockViewFlags => RockView.ViewFlags.Skin;


		public override bool Unlocked
		{
			set
			{
				this.unlocked = value;

				if(character)
				{
					this.character.CharacterUnlocked = value;
					this.character.WeaponUnlocked    = value;
				}
			}
		}

		public bool                       WeaponUnlocked { set { this.weaponUnlocked = value; } }
		public override bool MatchSearchingEnabled
		{
			get { return this.matchMakingEnabled; }
			set
			{
				// Starting a search plays the preparation pose; stopping it returns to inspection
				// unless the character sits.
				var poseToSet = AnimationPose.Sit;
				if(value)
					poseToSet = AnimationPose.Preparation;
				else if(pose != AnimationPose.Sit)
					poseToSet = AnimationPose.Inspection;
				this.PlayPoseAnim(poseToSet);
				this.matchMakingEnabled = value;
			}
		}

		public Skin3dView() : base(ItemType.Skin) {}


		internal void SetSelected(bool selected)
		{
			if(!this.character)
				return;

			this.character.SetSelected(selected);
		}

		public void SetSitPose()
		{
			this.PlayPoseAnim(AnimationPose.Sit);
			// Overrides the timer that PlayPoseAnim just set, so the sit pose is never replaced by
			// the timer.
			this.stateChangeTime = Single.MaxValue;
		}

		public void SetInspectionPose() { this.PlayPoseAnim(AnimationPose.Inspection); }

		#region Overrides of ICustomizationView3d

		public override void Hide()
		{
			if(this.animator)
			{
				this.animator.OnWeaponSwapPositionReached -= this.Animator_OnWeaponSwapPositionReached;
				this.animator.OnWeaponStateChanged        -= this.Animator_OnWeaponStateChanged;
				this.animator.OnWeaponSwapFinished        -= this.Animator_OnWeaponSwapFinished;
			}
			base.Hide();
		}

		#endregion

		#region Overrides of CustomizationCategory3dView

		public override void Show()
		{
			base.Show();
			this.InitComponents();
			// Replays the stored pose, so a view shown again resumes where it was.
			this.PlayPoseAnim(pose);
		}

		public void PlayCharacterUnlocked()
		{
			this.PlayPoseAnim(AnimationPose.Unlocked);
		}

		public override void Update()
		{
			if(!this.Enabled)
				return;

			this.UpdatePoseState();
			this.UpdateIKParams();
			this.UpdateMeleeHit();
		}

		#endregion

		public void SetWeapon(ItemData itemData)
		{
			if(this.curWeaponName == itemData.name)
				return;
			this.SetWeapon(itemData.name);
		}

		public void SetDefaultWeapon()
		{
			if(!this.character)
				return;
			this.SetWeapon(this.character.GetDefaultWeaponName());
			// The flag only takes effect at the next ApplyWeaponUnlocked, such as when the swap
			// reaches its position.
			this.WeaponUnlocked = true;
		}

		private void InitComponents()
		{
			if (this.itemBuilder.GetInstance() == null)
				return;

			// If this instance is already hooked up, returning here avoids subscribing the event
			// handlers twice.
			if(this.character && this.character.gameObject == this.itemBuilder.GetInstance().gameObject)
				return;

			this.animator  = this.itemBuilder.GetInstance().GetComponent<CharacterAnimatorFacadeUI>();
			this.character = this.itemBuilder.GetInstance().GetComponent<CharacterUI>();

			this.animator.OnWeaponSwapPositionReached += this.Animator_OnWeaponSwapPositionReached;
			this.animator.OnWeaponStateChanged        += this.Animator_OnWeaponStateChanged;
			this.animator.OnWeaponSwapFinished        += this.Animator_OnWeaponSwapFinished;
			this.animator.OnPlayHitSoundReached       += this.Animator_OnPlayHitSoundReached;
			this.animator.IKEnabled                   =  this.character.IKEnabled;
			this.curWeaponName = this.character.GetDefaultWeaponName();

			// Running the setter again pushes the stored unlock state onto the new character
			// component.
			this.Unlocked = this.unlocked;
			this.ApplyWeaponUnlocked();
		}

		private void SetWeapon(string name)
		{
			if(!this.character || name.Equals(this.curWeaponName))
				return;
			this.curWeaponName = name;
			var poseNum = this.character.GetWeaponPoseNum(name);
			this.animator.SetWeaponPose(poseNum);
			// IK is turned off during the swap and restored in Animator_OnWeaponSwapFinished once
			// the model carries the new weapon.
			this.animator.IKEnabled = false;
		}


		private void PlayPoseAnim(AnimationPose pose)
		{
			if(this.animator)
			{
				this.animator.PlayPoseAnim(pose);
			}
			this.pose = pose;
			// Every pose restarts the 17-second timer; a pose started at time 100 reverts to
			// inspection at 117 unless it is Sit.
			this.stateChangeTime = Time.time + inspectionPoseInterval;
		}

		private void UpdateIKParams()
		{
			if(!this.character.IKEnabled)
				return;
			// Copies the left-hand target from the character each frame while IK is on.
			this.animator.SetIKPosition(this.character.GetLeftHandIKPosition());
			this.animator.SetIKRotation(this.character.GetLeftHandIKRotation());
		}

		private void UpdatePoseState()
		{
			if(this.pose == AnimationPose.Sit)
				return;

			if(Time.time < this.stateChangeTime)
				return;

			this.PlayPoseAnim(AnimationPose.Inspection);
		}

		private void UpdateMeleeHit()
		{
			if(!this.character.IsCurrentWeaponMelee)
				return;

			if(Time.time < this.meleeHitTime)
				return;
			this.animator.PlayMeleeHit();
			// Swings repeat at the character's interval; a finished weapon swap delays the first
			// swing by 3 seconds.
			this.meleeHitTime = Time.time + this.character.GetMeleeHitInterval();
		}

		private void ApplyWeaponUnlocked()
		{
			if(this.character)
				this.character.WeaponUnlocked = this.weaponUnlocked && this.unlocked;
		}

		private void Animator_OnWeaponStateChanged() { this.character.WeaponActionEnabled = this.animator.WeaponState != 0; }

		private void Animator_OnWeaponSwapPositionReached()
		{
			// The model changes weapons at the animation's swap point, not when SetWeapon is
			// called, and the unlock state is applied again to the new weapon.
			this.character.SetWeapon(this.curWeaponName);
			this.ApplyWeaponUnlocked();
		}

		private void Animator_OnWeaponSwapFinished()
		{
			// IK comes back only if the model now holds the requested weapon.
			if(this.curWeaponName.Equals(this.character.GetCurWeaponName()))
				this.animator.IKEnabled = this.character.IKEnabled;
			this.meleeHitTime = Time.time + 3f;
		}

		private void Animator_OnPlayHitSoundReached() { this.character.PlayHitSound(); }
	}
}
