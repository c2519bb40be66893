using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
	/// <summary>
	/// What the local avatar can see: points within its vision distance that no wall hides. Other
	/// avatars out of sight are hidden; the shaders get the vision circle to draw the fog.
	/// </summary>
	internal class FogOfWarManager
	{
		private static readonly int obstacleLayerMask = LayerMask.GetMask("Default");

		private readonly GameManager gameManager;

		internal FogOfWarManager(GameManager gameManager)
		{
			this.gameManager = gameManager;
		}

		/// <summary>
		/// Without a local avatar (before the landing or after death) everything can be seen.
		/// </summary>
		internal bool PointIsVisible(Vector3 point)
		{
			AvatarController localAvatar = gameManager.AvatarManager.LocalAvatar;
			if (localAvatar == null)
			{
				return true;
			}
			Settings.FogOfWarSettings settings = Settings.Instance.fagOfWarSettings;
			Vector3 eye = localAvatar.character.transform.position + Vector3.up * settings.upVision;
			if (Utility.DistanceXZ(eye, point) > settings.distance)
			{
				return false;
			}
			return !Physics.Linecast(eye, point, obstacleLayerMask);
		}

		internal void Update()
		{
			AvatarController localAvatar = gameManager.AvatarManager.LocalAvatar;
			foreach (AvatarController avatar in gameManager.AvatarManager.avatars)
			{
				if (avatar == localAvatar)
				{
					continue;
				}
				bool visible = PointIsVisible(avatar.character.center.position);
				avatar.SetInvisibleFlag(AvatarController.InvisibleFlags.FogOfWar, !visible);
				if (visible)
				{
					avatar.LastVisibleTime = Time.time;
				}
			}
			if (localAvatar != null)
			{
				Settings.FogOfWarSettings settings = Settings.Instance.fagOfWarSettings;
				Vector3 position = localAvatar.character.transform.position;
				Shader.SetGlobalVector("_FogOfWarParams", new Vector4(position.x, position.z, settings.distance, settings.distanceSmoothSize));
				Shader.SetGlobalColor("_FogColor", settings.fogColor);
			}
		}
	}
}
