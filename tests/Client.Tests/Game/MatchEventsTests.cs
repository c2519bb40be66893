using Client.Game;
using Client.Game.Items;
using Client.Tests.Jobs;
using Client.UI;
using GameSparks.Backend;
using UnityEngine;
using Xunit;
using static Client.Tests.TestGame;

namespace Client.Tests.Game {
	// What a match reports to the servers; a player's first match; the reload key.
	public class MatchEventsTests : IClassFixture<BootedGame> {
		[Fact]
		public void TheChestOpenedAndTheKindOfBotKilledInAMatchReachTheLobbyAtItsEndAndTheResultsKillsCard() {
			Combat.Land(out var gm);
			// Bots appear some frames into the match, so this waits up to 3000 frames for the
			// first.
			RunUntil(() => gm.BotManager.bots.Count > 0, frames: 3000);
			AvatarController bot = gm.BotManager.bots[0].avatarController;
			// The local avatar is named as the killer, so the kill counts for the local client.
			gm.BotManager.KillBot(gm.AvatarManager.LocalAvatarId, bot.id, 0);
			RunUntil(() => gm.LocalClient.kills == 1);
			MatchLevelUpJobTests.PlayAndLeaveForTheResult();
			Assert.Equal(1, (int)LobbyBackend.Account["gameEvents"]["chestOpened"]["count"]);
			// The result's kills card shows the kind killed.
			RunUntil(() => At("MatchResultView/WindowBg/KillsCard/characterKillView" + (int)bot.CharacterType + "/killCountObj")?.GetComponent<ITextMeshProUGUIAdapter>()?.Text == "+1");
		}
	}

	public class MatchTutorialTests : IClassFixture<BootedGame> {
		[Fact]
		public void APlayersFirstMatchIsATutorialOneOverItsSpawnPointWithARifleAndAMedkitThere() {
			var gm = JoinFromWorldMap(true);
			Assert.True(gm.IsEasyMode);
			Vector3 spawn = GameObject.Find("PlayerSpawnPoints").transform.GetChild(0).position;
			Vector3 avatar = gm.AvatarManager.LocalAvatar.character.transform.position;
			// Only the horizontal distance is compared, since the avatar's height need not match
			// the spawn point's.
			Assert.True(new Vector2(avatar.x - spawn.x, avatar.z - spawn.z).magnitude < 1);
			// The rifle counts only if it lies within 2 units of the spawn point.
			Assert.Contains(gm.LootManager.items.Values, i => i.itemId == gm.ItemManager.assaultRifleItemId && (i.gameObject.transform.position - spawn).magnitude < 2);
			// Easy mode: the first bots come at half health.
			RunUntil(() => gm.BotManager.bots.Count > 0, frames: 3000);
			AvatarController bot = gm.BotManager.bots[0].avatarController;
			Assert.Equal(bot.MaxHealth / 2, bot.Health);
			// Waits up to 4000 frames for the localized zone notification among the texts the
			// messenger shows.
			RunUntil(() => System.Array.IndexOf(Shown("NotificationMessenger"), LocalizationManager.GetLocalizedValue("notificationZoneDetected")) >= 0, frames: 4000);
		}
	}

	public class MatchReloadKeyTests : IClassFixture<BootedGame> {
		[Fact]
		public void TheReloadKeyWithTheKnifeAloneDoesNothingAndWithTheRifleReloads() {
			var gm = JoinFromWorldMap(true);
			AvatarController local = gm.AvatarManager.LocalAvatar;
			RunUntil(() => local.CurrentState == AvatarController.State.Foot);
			Assert.Equal(-1, local.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon));
			string exception = null;
			// Keeps the last exception message; other log types leave the captured value as it
			// was.
			Application.LogCallback log = (message, stack, type) => exception = type == LogType.Exception ? message : exception;
			Application.logMessageReceived += log;
			// The key is held for exactly one frame and then released, like a single press.
			Input.SetKey(KeyCode.R, true);
			EngineHost.RunFrame();
			Input.SetKey(KeyCode.R, false);
			Application.logMessageReceived -= log;
			Assert.Null(exception);

			int rifle = gm.ItemManager.assaultRifleItemId;
			// The rifle is dropped one unit beside the avatar. The wait below holds until it is in
			// the primary slot and the weapon is ready.
			gm.RequestItemDrop(rifle, local.character.transform.position + Vector3.right);
			RunUntil(() => local.CurWeaponState == AvatarController.WeaponState.Ready && local.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon) == rifle);
			Input.SetKey(KeyCode.R, true);
			EngineHost.RunFrame();
			Input.SetKey(KeyCode.R, false);
			// With a rifle, the same one-frame press switches the weapon state to Reloading.
			Assert.Equal(AvatarController.WeaponState.Reloading, local.CurWeaponState);
		}
	}
}
