namespace Client.MainMenu.CustomizationItems3d.Builders
{
	using UI;
	using UnityEngine;


	/// <summary>
	/// Menu character model: its unlocked look and the weapon models in its hands, one shown at a
	/// time and found by the weapon's object name.
	/// </summary>
	internal class CharacterUI : MonoBehaviour
	{
		[SerializeField]
		private ItemUnlockedSwitch unlockedSwitch;

		[SerializeField]
		private WeaponUI[] weapons;

		[SerializeField]
		private string defaultWeaponName;

		private WeaponUI curWeapon;


		public bool IKEnabled            { get { return this.GetCurWeapon() && this.curWeapon.IKEnabled; } }
		public bool IsCurrentWeaponMelee { get { return this.GetCurWeapon() && this.curWeapon.IsMelee; } }

		public bool CharacterUnlocked
		{
			set
			{
				if(this.unlockedSwitch)
					this.unlockedSwitch.SetUnlocked(value);
			}
		}

		public bool WeaponUnlocked
		{
			set
			{
				if(this.GetCurWeapon())
					this.curWeapon.SetUnlocked(value);
			}
		}

		public bool WeaponActionEnabled
		{
			set
			{
				if(this.GetCurWeapon())
					this.curWeapon.ActionStateEnabled = value;
			}
		}

		public void SetSelected(bool selected)
		{
			if(this.unlockedSwitch)
				this.unlockedSwitch.SetSelected(selected);
		}

		public string GetDefaultWeaponName() { return this.defaultWeaponName; }

		public string GetCurWeaponName() { return this.GetCurWeapon() ? this.curWeapon.name : this.defaultWeaponName; }

		/// <summary>
		/// -1 for a weapon the character doesn't have.
		/// </summary>
		public int GetWeaponPoseNum(string weaponName)
		{
			var weapon = this.FindWeapon(weaponName);
			return weapon ? weapon.GetWeaponPoseNum() : -1;
		}

		public Vector3    GetLeftHandIKPosition() { return this.GetCurWeapon().GetLeftHandIKPosition(); }
		public Quaternion GetLeftHandIKRotation() { return this.GetCurWeapon().GetLeftHandIKRotation(); }

		public float GetMeleeHitInterval() { return this.GetCurWeapon().GetHitInterval(); }

		/// <summary>
		/// Shows the named weapon and hides the others; an unknown name leaves the hands as they are.
		/// </summary>
		public void SetWeapon(string weaponName)
		{
			var weapon = this.FindWeapon(weaponName);
			if(!weapon)
				return;
			foreach(var w in this.weapons)
				w.gameObject.SetActive(w == weapon);
			this.curWeapon = weapon;
		}

		public void PlayHitSound()
		{
			if(this.GetCurWeapon())
				this.curWeapon.PlayHitSound();
		}

		/// <summary>
		/// Until a weapon is set, the character holds its default one.
		/// </summary>
		private WeaponUI GetCurWeapon()
		{
			if(!this.curWeapon)
				this.curWeapon = this.FindWeapon(this.defaultWeaponName);
			return this.curWeapon;
		}

		private WeaponUI FindWeapon(string weaponName)
		{
			if(this.weapons == null)
				return null;
			foreach(var weapon in this.weapons)
			{
				if(weapon && weapon.name == weaponName)
					return weapon;
			}
			return null;
		}
	}
}
