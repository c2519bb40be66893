using Client.Game.Items;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
	/// <summary>
	/// Starts the use of the consumable an avatar has chosen. The avatar then plays the usage and
	/// applies the item when it is over. The local avatar's uses are counted, so the match can
	/// report each one as it happens.
	/// </summary>
	internal class ConsumablesManager
	{
		private readonly GameManager gameManager;

		/// <summary>
		/// How many consumables the local avatar has started to use.
		/// </summary>
		internal int consumeIndex;

		/// <summary>
		/// Seconds since the local avatar last started to use one.
		/// </summary>
		internal float consumeTimer;

		internal ConsumablesManager(GameManager gameManager)
		{
			this.gameManager = gameManager;
		}

		/// <summary>
		/// Turns the avatar towards the point its consumable is aimed at.
		/// </summary>
		internal void SetConsumable(AvatarController avatar, Vector3 point)
		{
			Vector3 direction = point - avatar.character.transform.localPosition;
			direction.y = 0;
			avatar.WishDirection = direction.normalized;
		}

		/// <summary>
		/// Starts using the chosen consumable for as long as the item takes.
		/// </summary>
		internal void UseChosenConsumable(AvatarController avatar)
		{
			Use(avatar, ((ConsumableItemData)Settings.Instance.itemSettings.Items[avatar.chosenConsumable].data).Time);
		}

		/// <summary>
		/// Uses the chosen consumable at once, without the usage time.
		/// </summary>
		internal void Consume(AvatarController avatar)
		{
			Use(avatar, 0f);
		}

		internal void Update()
		{
			consumeTimer += Time.deltaTime;
		}

		private void Use(AvatarController avatar, float usageTime)
		{
			if (!avatar.GetCanUseConsumable((ConsumableItemData)Settings.Instance.itemSettings.Items[avatar.chosenConsumable].data))
			{
				return;
			}
			if (avatar.isLocalAvatar)
			{
				avatar.pendingConsumable = avatar.chosenConsumable << 16;
				consumeIndex++;
				consumeTimer = 0f;
			}
			avatar.UseConsumable(gameManager.GameTime + usageTime);
		}
	}
}
