using System;
using System.Reflection;
using System.Threading;
using Client.Game;
using Client.Game.Items;
using GameSparks.Backend;
using Client.Tests.Jobs;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Client.Tests.Game {
	// A match joined from the world map as the program joins it, once for these jobs (joining runs at the player's pace).
	public class MatchInPlay : IDisposable {
		public readonly BootedGame Game = new BootedGame();
		internal readonly GameManager Manager;

		public MatchInPlay() {
			Boot.Program.Tap("MainCanvas/ButtonsGroup/Buttons/WorldMap");
			for (int i = 0; i < 450 && Main.CurrentState != Main.State.Game; i++) {
				Thread.Sleep((int)(EngineHost.FrameStep * 1000));
				EngineHost.RunFrame();
			}
			EngineHost.RunFrames(30);
			Manager = (GameManager)typeof(Main).GetField("gameManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Object.FindObjectOfType<Main>());
		}

		public void Dispose() => Game.Dispose();
	}

	public class MatchPlayTests : IClassFixture<MatchInPlay> {
		readonly MatchInPlay match;

		public MatchPlayTests(MatchInPlay match) {
			this.match = match;
		}

		internal AvatarController Local => match.Manager.AvatarManager.LocalAvatar;

		static void RunUntil(Func<bool> done, int frames = 600) {
			for (int i = 0; i < frames && !done(); i++)
				EngineHost.RunFrame();
			Assert.True(done());
		}

		// Drops from the plane (once) and runs until the avatar stands on the ground.
		void Land() {
			if (Local == null)
				Boot.Program.Tap("LandingCanvas(Clone)/LandingScreen/DropButton/Button");
			RunUntil(() => Local != null && Local.CurrentState == AvatarController.State.Foot);
			EngineHost.RunFrames(60);
		}

		[Fact]
		public void TheDropFromThePlaneLandsOnTheGround() {
			Land();
			Assert.InRange(Local.character.transform.position.y, -0.1f, 0.3f);
		}

		[Fact]
		public void TheChestBesideTheLandingOpensAndItsLootIsPickedUp() {
			Land();
			RunUntil(() => match.Manager.ChestManager.openChests.Count > 0);
			Assert.Contains(70, RealTimeSession.Current.Received);
			RunUntil(() => match.Manager.LootManager.items.Count == 0);
			Assert.Contains(4, RealTimeSession.Current.Received);
			Assert.NotEmpty(Local.Inventory);
		}

		[Fact]
		public void ARifleDroppedBesideTheAvatarIsPickedUpAndEquipped() {
			Land();
			int rifle = match.Manager.ItemManager.assaultRifleItemId;
			match.Manager.RequestItemDrop(rifle, Local.character.transform.position + Vector3.right);
			RunUntil(() => Local.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon) == rifle);
			Assert.True(Local.HasAmmo);
		}
	}
}
