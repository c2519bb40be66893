using System.Linq;
using Client.Game;
using Client.Game.Items;
using Client.Game.Trajectories;
using Client.MonoBehaviours;
using Client.Tests.Jobs;
using Client.UI;
using UnityEngine;
using Xunit;
using static Client.Tests.TestGame;

namespace Client.Tests.Game {
	// Fights on the ground: shots and knives strike the avatars' hit colliders, blasts kill, and the real-time stand-in counts what they report.
	static class Combat {
		// Joins a match from the world map, drops from the plane at once (over the landing) and waits until the player stands on the ground.
		internal static AvatarController Land(out MultiplayerGameManager gm) {
			var match = gm = JoinFromWorldMap();
			Boot.Program.Tap("LandingCanvas(Clone)/LandingScreen/DropButton/Button");
			RunUntil(() => match.AvatarManager.LocalAvatar?.CurrentState == AvatarController.State.Foot);
			// The chest beside the landing, between the player and the camera's direction, opens (5 s standing still).
			RunUntil(() => match.ChestManager.openChests.Count > 0);
			return gm.AvatarManager.LocalAvatar;
		}

		// A bot of this client (the id of the match's last, which BotManager spawns late) at the given distance along the camera's direction from the player, holding the weapon given (the knife alone for -1).
		internal static AvatarController Bot(MultiplayerGameManager gm, float distance, int weapon) {
			AvatarController local = gm.AvatarManager.LocalAvatar;
			AvatarController bot = gm.AvatarManager.AddAvatar(299, gm.LocalClientId, CharacterType.Bandit, null, null, null);
			bot.IsBot = true;
			bot.character.transform.position = local.character.transform.position + gm.CameraController.DirectionHorizontal * distance;
			bot.OnSpawn();
			bot.Health = bot.MaxHealth;
			bot.SetMeleeWeapon(gm.ItemManager.knifeItemId);
			if (weapon >= 0) {
				bot.Inventory[Settings.Instance.itemSettings.Items[weapon].baseItem] = 90;
				bot.Equipment.EquipItem(weapon, EquipmentSlotType.None);
			}
			bot.CalculateAttributes();
			bot.ResetWeapon(false);
			bot.WishDirection = -gm.CameraController.DirectionHorizontal;
			return bot;
		}
	}

	public class MatchBotFightTests : IClassFixture<BootedGame> {
		readonly BootedGame game;

		public MatchBotFightTests(BootedGame game) {
			this.game = game;
		}

		[Fact]
		public void ABotsRifleKnocksThePlayerDownAndFinishesItAndTheMenusResultShowsThePlace() {
			AvatarController local = Combat.Land(out var gm);
			AvatarController bot = Combat.Bot(gm, 1.5f, gm.ItemManager.assaultRifleItemId);
			// The bot is one of BotManager's, whose hits on the player the game sends, with its AI held (its fire button is the test's).
			gm.BotManager.bots.Add(new BotManager.BotController { avatarController = bot, deathProcessed = true });
			bot.Buttons = Buttons.Fire;

			RunUntil(() => local.Health < local.MaxHealth);
			RunUntil(() => local.CurrentState == AvatarController.State.Knee);
			RunUntil(() => game.Lobby.MatchResultInfo != null);
			Assert.Equal(50, game.Lobby.MatchResultInfo.place);

			Boot.Program.Tap("HUD(Clone)/MatchFinished(Clone)/ContinueButton");
			RunUntil(() => Main.CurrentState == Main.State.MainMenu);
			RunUntil(() => Score("PlaceCard") == "50" && Score("KillsCard") == "0");
		}

		// The score a card of the menu's match result shows.
		static string Score(string card) =>
			GameObject.Find("MainCanvas/MatchResultView/WindowBg/" + card)?.GetComponentsInChildren<ITextMeshProUGUIAdapter>(true).FirstOrDefault(t => ((Component)t).gameObject.name == "scoreLabelObj")?.Text;
	}

	public class MatchPlayerFightTests : IClassFixture<BootedGame> {
		[Fact]
		public void ThePlayersKnifeOnFAndRifleOnSpaceKillABotInFront() {
			AvatarController local = Combat.Land(out var gm);
			AvatarController bot = Combat.Bot(gm, 1.5f, -1);
			int health = bot.Health;

			Input.SetKey(KeyCode.F, true);
			RunUntil(() => bot.Health < health);
			Input.SetKey(KeyCode.F, false);

			// The rifle as a pick-up gives it (MatchPlayTests shoots one picked up).
			int rifle = gm.ItemManager.assaultRifleItemId;
			local.Inventory[Settings.Instance.itemSettings.Items[rifle].baseItem] = 90;
			gm.RequestLocalPlayerEquip(rifle);
			// The stick, pushed up for a frame, turns the player toward the camera's direction, where the bot stands.
			Boot.Program.Press("HUD(Clone)/Joysticks/MoveJoystick(Clone)/Area@0,50", true);
			EngineHost.RunFrame();
			Boot.Program.Press("HUD(Clone)/Joysticks/MoveJoystick(Clone)/Area", false);
			Input.SetKey(KeyCode.Space, true);
			RunUntil(() => gm.LocalClient.kills == 1);
			Input.SetKey(KeyCode.Space, false);
			Assert.Equal(AvatarController.State.Dead, bot.CurrentState);
		}
	}

	public class MatchBlastTests : IClassFixture<BootedGame> {
		[Fact]
		public void ABotInThePlayersMolotovsRadiusDiesAndTheServerCreditsThePlayer() {
			AvatarController local = Combat.Land(out var gm);
			AvatarController bot = Combat.Bot(gm, 5f, -1);
			var arc = new BulletTrajectory { startPosition = local.character.transform.position, direction = gm.CameraController.DirectionHorizontal, distance = 4f };
			// The molotov deals no blow: the bot in its radius dies outright, and the kill reaches the server through the bot-death log.
			gm.grenadeManager.Launch(arc, gm.ItemManager.MolotovItemId, local.id);
			RunUntil(() => bot.CurrentState == AvatarController.State.Dead);
			RunUntil(() => gm.LocalClient.kills == 1);
		}
	}
}
