using Client.Game;
using Client.Game.Buffs;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client {
	/// <summary>
	/// The offline game manager of the tutorial and the balance test: the local player is the
	/// only client and every request is resolved on this device by GameManager's own logic.
	/// </summary>
	internal class SinglePlayerGameManger : GameManager {
		/// <summary>
		/// The weapon id a finishing hit is dealt with, as in a multiplayer match.
		/// </summary>
		private const int KneeDamagePoint = -6;

		private readonly PlayerInfo[] clients;

		internal SinglePlayerGameManger(GameMode gameMode, int gameMapSettingsIndex, int localClientId) : base(gameMode, gameMapSettingsIndex) {
			clients = new[] { new PlayerInfo { peerId = localClientId } };
		}

		internal override PlayerInfo[] Clients {
			get { return clients; }
		}

		internal override PlayerInfo LocalClient {
			get { return clients[0]; }
		}

		internal override int LocalClientId {
			get { return clients[0].peerId; }
		}

		/// <summary>
		/// Every bot runs on this device: a hit reaches it here.
		/// </summary>
		internal override void RequestHitBot(int victimId, int shooterId, int weaponId, int damage, int piercing, bool buffApplied) {
			AvatarController victim = AvatarManager.GetAvatar(victimId);
			if (victim != null && victim.IsBot) {
				BotManager.HitBot(shooterId, victim, weaponId, damage, buffApplied);
			}
		}

		/// <summary>
		/// A bot victim takes the damage that ends its knee state; a bot killer gets the
		/// adrenaline buff.
		/// </summary>
		internal override void RequestFinishingHit(int killerId, int victimId) {
			AvatarController victim = AvatarManager.GetAvatar(victimId);
			if (victim == null) {
				return;
			}

			if (victim.IsBot) {
				float miliseconds = Mathf.Abs(Settings.Instance.kneeStateSettings.deathHealth) + Settings.Instance.kneeStateSettings.kneeStateMaxHealth;
				RequestHitBot(victimId, killerId, KneeDamagePoint, (int)miliseconds, 1, false);
			}

			AvatarController killer = AvatarManager.GetAvatar(killerId);
			if (killer != null && killer.IsBot) {
				float buffTime = Settings.Instance.kneeStateSettings.adrenalineBuffTime;
				float buffAmount = Settings.Instance.kneeStateSettings.adrenalineBuffAmount;
				killer.AddBuff(BuffType.FinishingAdrenaline, (int)buffTime, 1, buffAmount, buffAmount);
			}
		}
	}
}
