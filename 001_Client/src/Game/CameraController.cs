using Client.Game.Attributes;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
	/// <summary>
	/// The match camera: it follows the local avatar from behind and above at the camera yaw,
	/// pulls back (binocular mode) while the player stands still, kicks on shots and punches,
	/// circles the pair during a finishing and rises over the body after death.
	/// </summary>
	internal class CameraController
	{
		private const float AimPunchPower = 0.3f;
		private const float FireKickScale = 0.02f;
		private const float KickReturnSpeed = 2f;

		private readonly GameManager gameManager;
		private readonly Camera camera;
		private float yaw;
		private float lastMoveTime;
		private float zoom = 1f;
		private float heightMultiplier = 1f;
		private Vector3 punch;
		private float fireKick;
		private bool finishing;
		private float finishingAngle;
		private Vector3 finishingTarget;
		private Vector3 target;

		internal CameraController(GameManager gameManager)
		{
			this.gameManager = gameManager;
			camera = Camera.main;
		}

		/// <summary>
		/// After the local player's death the camera rises over the place it died.
		/// </summary>
		internal bool DeathCamMode { get; set; }

		internal Transform transform => camera.transform;

		internal float CameraRotationDeg => yaw;

		internal float CameraRotationRad => yaw * Mathf.Deg2Rad;

		/// <summary>
		/// Where the camera looks, flat on the ground.
		/// </summary>
		internal Vector3 DirectionHorizontal => Quaternion.Euler(0, yaw, 0) * Vector3.forward;

		internal void SetRot(float rotation)
		{
			yaw = rotation;
		}

		/// <summary>
		/// Marks that the player moved or fired, which ends binocular mode.
		/// </summary>
		internal void UpdateLastMoveTime()
		{
			lastMoveTime = Time.time;
		}

		/// <summary>
		/// Knocks the camera away from a hit on the local avatar.
		/// </summary>
		internal void AimPunch(Vector3 direction)
		{
			punch += direction.normalized * AimPunchPower;
		}

		/// <summary>
		/// Kicks the camera back by the recoil of the weapon fired.
		/// </summary>
		internal void Fire(AttributesContainer attributes)
		{
			fireKick += attributes.GetCalculatedValue(AttributeType.WeaponRecoil) * FireKickScale;
		}

		internal void StartFinishing(float angle, Vector3 opponentPosition)
		{
			finishing = true;
			finishingAngle = angle;
			finishingTarget = opponentPosition;
		}

		/// <summary>
		/// Before the landing the camera rides with the plane.
		/// </summary>
		internal void SetPlaneCameraTransform(Vector3 position, Quaternion rotation)
		{
			Vector3 cameraPosition = position + rotation * Settings.Instance.cameraSettings.mainCamOffset;
			transform.SetPositionAndRotation(cameraPosition, Quaternion.LookRotation(position - cameraPosition));
		}

		internal void Update()
		{
			Settings.CameraSettings settings = Settings.Instance.cameraSettings;
			AvatarController localAvatar = gameManager.AvatarManager.LocalAvatar;
			float heightOffset = 0f;
			if (localAvatar != null)
			{
				target = localAvatar.character.transform.position;
				finishing &= localAvatar.CurrentState == AvatarController.State.Finishing;
				heightOffset = localAvatar.attributes.GetCalculatedValue(AttributeType.CameraHeightOffset);
				if (localAvatar.CurrentState == AvatarController.State.InVehicle)
				{
					heightOffset += Settings.Instance.playerSettings.camHeightOffsetInVehicle;
				}
			}
			else if (!DeathCamMode)
			{
				return;
			}

			if (Time.time - lastMoveTime > settings.binocularModeDelayTime)
			{
				zoom = Mathf.MoveTowards(zoom, settings.binocularMaxMultiplier, settings.binocularEnableSpeed * Time.deltaTime);
			}
			else
			{
				zoom = Mathf.MoveTowards(zoom, 1f, settings.binocularDisableSpeed * Time.deltaTime);
			}

			float wantedHeight = DeathCamMode ? settings.deathCamHeightMultiplier : finishing ? settings.finishingCamHeightMultiplier : 1f;
			heightMultiplier = Mathf.MoveTowards(heightMultiplier, wantedHeight, settings.deathCamSpeed * Time.deltaTime);

			Vector3 lookTarget = finishing ? finishingTarget : target;
			Vector3 offset = settings.mainCamOffset;
			offset.y = offset.y * heightMultiplier + heightOffset;
			offset.z -= fireKick;
			offset = Quaternion.Euler(0, finishing ? finishingAngle : yaw, 0) * (offset * zoom);

			Vector3 position = Vector3.Lerp(transform.position, lookTarget + offset, settings.positoinLerpSpeed * Time.deltaTime);
			position += punch + CameraShake.Offset;
			transform.SetPositionAndRotation(position, Quaternion.LookRotation(lookTarget - position));

			punch = Vector3.MoveTowards(punch, Vector3.zero, KickReturnSpeed * Time.deltaTime);
			fireKick = Mathf.MoveTowards(fireKick, 0f, KickReturnSpeed * Time.deltaTime);
		}
	}
}
