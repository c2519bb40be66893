using Client.Game.Attributes;
using UnityEngine;

namespace Client.Game
{
	/// <summary>
	/// The aiming laser of the local avatar's weapon: a line from the muzzle along the aim to the
	/// first thing a shot would strike, or to the weapon's range.
	/// </summary>
	internal class Laser
	{
		private readonly GameManager gameManager;
		private readonly LineRenderer line;

		/// <summary>
		/// Where the laser ends, in world space.
		/// </summary>
		internal Vector3 TargetPoint { get; private set; }

		internal Laser(GameManager gameManager)
		{
			this.gameManager = gameManager;
			line = Object.Instantiate(Resources.Load<LineRenderer>("Prefabs/Laser"));
			line.gameObject.SetActive(false);
		}

		internal void Update()
		{
			AvatarController localAvatar = gameManager.AvatarManager.LocalAvatar;
			bool aiming = localAvatar != null && localAvatar.CurrentState == AvatarController.State.Foot && localAvatar.primaryWeapon != null;
			line.gameObject.SetActive(aiming);
			if (!aiming)
			{
				return;
			}
			Vector3 start = localAvatar.primaryWeapon.bulletSpawn.position;
			Vector3 direction = localAvatar.LookDirection;
			direction.y = 0;
			float range = localAvatar.attributes.GetCalculatedValue(AttributeType.WeaponRange);
			RaycastHit hit;
			TargetPoint = Physics.Raycast(start, direction, out hit, range, AvatarController.hitMask) ? hit.point : start + direction.normalized * range;
			line.SetPosition(0, start);
			line.SetPosition(1, TargetPoint);
		}
	}
}
