using Client.Game.Items;
using Client.Game.Trajectories;
using Client.MonoBehaviours;
using Client.UI;
using UnityEngine;

namespace Client.Game
{
	/// <summary>
	/// Turns the player's input (the on-screen sticks and buttons, or the keyboard and mouse) into
	/// the local avatar's movement, aim, buttons, reloads, weapon switches, vehicle use and
	/// consumables. Movement is relative to the camera.
	/// </summary>
	internal class InputManager
	{
		private readonly GameManager gameManager;
		private readonly ExtendedButton fireButton;
		private bool sprint;

		internal InputManager(GameManager gameManager)
		{
			this.gameManager = gameManager;
			fireButton = gameManager.HUD.canvas.transform.FindChildComponent<ExtendedButton>("FireButton");
			gameManager.HUD.sprintButton.onClick.AddListener(() => sprint = !sprint);
			gameManager.HUD.consumables.OnConsumableClick += UseConsumable;
		}

		internal void Update()
		{
			AvatarController avatar = gameManager.AvatarManager.LocalAvatar;
			if (avatar == null)
			{
				return;
			}
			Vector3 forward = gameManager.CameraController.DirectionHorizontal;
			Vector3 right = Quaternion.Euler(0, 90, 0) * forward;
			float horizontal = Input.GetAxis("Horizontal") + gameManager.HUD.moveJoystick.Horizontal;
			float vertical = Input.GetAxis("Vertical") + gameManager.HUD.moveJoystick.Vertical;
			Vector3 move = forward * vertical + right * horizontal;
			if (move.magnitude > 1f)
			{
				move.Normalize();
			}

			Buttons buttons = Buttons.None;
			if (fireButton.IsPressed || Input.GetKey(KeyCode.Mouse0) || Input.GetKey(KeyCode.Space))
			{
				buttons |= Buttons.Fire;
			}
			if (Input.GetKey(KeyCode.F))
			{
				buttons |= Buttons.Melee;
			}
			if (Input.GetKey(KeyCode.C))
			{
				buttons |= Buttons.Seat;
			}
			avatar.Buttons = buttons;
			if (move != Vector3.zero || buttons != Buttons.None)
			{
				gameManager.CameraController.UpdateLastMoveTime();
			}

			switch (avatar.CurrentState)
			{
				case AvatarController.State.Foot:
				case AvatarController.State.Knee:
					avatar.CalculateVelocityByInput(move, sprint && move != Vector3.zero);
					if (move != Vector3.zero)
					{
						avatar.WishDirection = move.normalized;
					}
					// The local avatar aims where it is turned, as the others' shots go along their wish direction.
					avatar.ShotDirection = avatar.WishDirection;
					if (Input.GetKeyDown(KeyCode.R) && avatar.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon) >= 0)
					{
						avatar.ReloadWeapon();
					}
					if (Input.GetKeyDown(KeyCode.Q) || Input.GetKeyDown(KeyCode.Tab))
					{
						avatar.SwitchWeapon();
					}
					if (Input.GetKeyDown(KeyCode.E) && avatar.CurrentState == AvatarController.State.Foot)
					{
						avatar.TryEnterInNearestVehicle();
					}
					break;
				case AvatarController.State.InVehicle:
					if (Input.GetKeyDown(KeyCode.E))
					{
						avatar.LeaveFromVehicle();
					}
					else if (avatar.VehicleSeatId == 1)
					{
						Vehicle.Vehicle vehicle = gameManager.VehicleManager.GetVehicle(avatar.VehicleId);
						vehicle.controls.throttle = Mathf.Clamp(vertical, -1f, 1f);
						vehicle.controls.steering = gameManager.HUD.steerJoystick.Input;
					}
					break;
			}
		}

		/// <summary>
		/// Uses the consumable tapped: a thrown one flies the item's reach along the aim first,
		/// and a dash or roll takes effect at once.
		/// </summary>
		private void UseConsumable(int itemId)
		{
			AvatarController avatar = gameManager.AvatarManager.LocalAvatar;
			var consumable = (ConsumableItemData)Settings.Instance.itemSettings.Items[itemId].data;
			if (avatar == null || !avatar.GetCanUseConsumable(consumable))
			{
				return;
			}
			avatar.chosenConsumable = itemId;
			if (!consumable.Projectile)
			{
				gameManager.consumablesManger.UseChosenConsumable(avatar);
				return;
			}
			Vector3 direction = avatar.WishDirection;
			direction.y = 0;
			var trajectory = new BulletTrajectory
			{
				startPosition = avatar.character.center.position + direction.normalized,
				direction = direction.normalized,
				distance = consumable.ReachDistance
			};
			gameManager.grenadeManager.Launch(trajectory, itemId, avatar.id);
			if (consumable.Dash || consumable.Roll)
			{
				gameManager.consumablesManger.Consume(avatar);
			}
			else
			{
				gameManager.consumablesManger.UseChosenConsumable(avatar);
			}
		}
	}
}
