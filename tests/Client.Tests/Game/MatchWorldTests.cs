using System.Linq;
using System.Reflection;
using Client.Game;
using Client.Game.Items;
using Client.Game.Trajectories;
using Client.Tests.Jobs;
using UnityEngine;
using UnityEngine.AI;
using Xunit;
using static Client.Tests.TestGame;

namespace Client.Tests.Game {
	// The match's world around the player: the zone, a bot's roll, a dead avatar's chest, a late bot's spawn point.
	public class MatchZoneTests : IClassFixture<MatchInPlay> {
		[Fact]
		public void TheZoneClosesWithinTheMapAndAPlayerLeftOutsideItLosesHealth() {
			var gm = Match;
			Boot.Program.Tap("LandingCanvas(Clone)/LandingScreen/DropButton/Button");
			RunUntil(() => gm.AvatarManager.LocalAvatar?.CurrentState == AvatarController.State.Foot);
			AvatarController local = gm.AvatarManager.LocalAvatar;
			local.character.transform.position = new Vector3(190f, 0f, 190f);
			EngineHost.RunFrames(2700);
			RunUntil(() => gm.ZoneInfoProcessor.GetZoneInfo(0f).curZone.radius < 141f);
			RunUntil(() => local.Health < local.MaxHealth);
		}
	}

	public class MatchWorldTests : IClassFixture<MatchInPlay> {
		readonly MultiplayerGameManager gm;

		// Each job starts with the player on the ground beside the landing's vehicle (dropped from the plane at once, the first time).
		public MatchWorldTests(MatchInPlay match) {
			gm = (MultiplayerGameManager)match.Manager;
			Boot.Program.Tap("LandingCanvas(Clone)/LandingScreen/DropButton/Button");
			RunUntil(() => gm.AvatarManager.LocalAvatar?.CurrentState == AvatarController.State.Foot);
			EngineHost.RunFrames(60);
		}

		[Fact]
		public void ABotsRollCarriesItAndLeavesItAlive() {
			AvatarController bot = Combat.Bot(gm, 3f, -1);
			var roll = new BulletTrajectory { startPosition = bot.character.transform.position, direction = -gm.CameraController.DirectionHorizontal, distance = 4f };
			gm.grenadeManager.Launch(roll, gm.ItemManager.RollItemId, bot.id);
			RunUntil(() => bot.CurrentState == AvatarController.State.Roll);
			RunUntil(() => bot.CurrentState != AvatarController.State.Roll);
			EngineHost.RunFrame();
			Assert.Equal(AvatarController.State.Foot, bot.CurrentState);
		}

		[Fact]
		public void ADeadAvatarsChestHasItsLoot() {
			// One of BotManager's bots beside the player, its health gone: its death drops its chest, which the player, standing, opens.
			AvatarController bot = Combat.Bot(gm, 1f, -1);
			gm.BotManager.bots.Add(new BotManager.BotController { avatarController = bot, navAgent = bot.character.GetComponent<NavMeshAgent>() });
			bot.Health = 0;
			int first = gm.LocalClientId * 500 + gm.LootManager.instanceOffset;
			RunUntil(() => gm.ChestManager.openChests.Any(c => c.rarity == Rarity.Player));
			// Its loot, Settings.json's for the Player chest: two medkits or boosters.
			string[] loot = gm.LootManager.items.Values.Where(i => i.instanceId >= first && i.itemData is ConsumableItemData).Select(i => i.itemData.name).ToArray();
			Assert.Equal(2, loot.Length);
			Assert.All(loot, name => Assert.Contains(name, new[] { "Medkit", "Booster" }));
		}
	}

	public class MatchBotSpawnTests : IClassFixture<MatchInPlay> {
		[Fact]
		public void ALateBotSpawnsNoNearerThan30mInThePlayersSight() {
			var gm = Match;
			Boot.Program.Tap("LandingCanvas(Clone)/LandingScreen/DropButton/Button");
			RunUntil(() => gm.AvatarManager.LocalAvatar?.CurrentState == AvatarController.State.Foot);
			RunUntil(() => gm.GameTime > 26f);
			// The only way point 20 m from the player, nothing between them: it is refused, and the zone's centre taken.
			var wayPoint = new GameObject("WayPoint").transform;
			wayPoint.SetParent(new GameObject("BotWayPoints").transform);
			wayPoint.position = gm.AvatarManager.LocalAvatar.character.transform.position + new Vector3(0f, 0f, 20f);
			typeof(BotManager).GetField("botWayPoints", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(gm.BotManager, wayPoint.parent);
			var spawnPoint = (Vector3)typeof(BotManager).GetMethod("GetSpawnPoint", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(gm.BotManager, new object[] { false });
			Assert.NotEqual(wayPoint.position, spawnPoint);
		}
	}
}
