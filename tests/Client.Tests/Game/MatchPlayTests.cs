using System;
using System.Linq;
using System.Reflection;
using Client.Game;
using Client.Game.Items;
using Client.Game.Vehicle;
using Client.Game.Zone;
using Client.MonoBehaviours;
using GameSparks.Backend;
using Client.Tests.Jobs;
using Client.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Client.Tests.TestGame;
using Object = UnityEngine.Object;

namespace Client.Tests.Game {
	// A match joined from the world map as the program joins it, once for these jobs (joining runs at the player's pace).
	public class MatchInPlay : IDisposable {
		public readonly BootedGame Game = new BootedGame();
		internal readonly GameManager Manager;

		public MatchInPlay() {
			Manager = JoinFromWorldMap();
			// The player's own jobs follow one another in this one match: no bot comes to fight it meanwhile.
			typeof(BotManager).GetField("botSpawnedCount", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Manager.BotManager, int.MaxValue);
		}

		public void Dispose() => Game.Dispose();
	}

	// A player's fourth match, the first normal one (three played, as the lobby's account says).
	public class FourthMatch : BootedGame {
		public FourthMatch() : base(3) {
		}
	}

	public class NormalMatchTests : IClassFixture<FourthMatch> {
		// A location's Ready, and no Drop: the plane drops the player at its path's end, and it lands on the ground inside the map.
		[Fact]
		public void APlayerWhoNeverTapsDropIsDroppedOnTheGroundInsideTheMap() {
			Boot.Program.Tap("MainCanvas/ButtonsGroup/Buttons/WorldMap");
			EngineHost.RunFrames(30);
			Boot.Program.Tap("MainCanvas/WorldMapWindow/LocationInteractiveButton(Clone)[1]");
			EngineHost.RunFrames(30);
			Boot.Program.Tap("MainCanvas/LandingPlacePopup(Clone)/readyButton");
			RunUntil(() => Main.CurrentState == Main.State.Game, true);
			var gm = (MultiplayerGameManager)Match;
			RunUntil(() => gm.AvatarManager.LocalAvatar?.CurrentState == AvatarController.State.Foot, frames: 1500);
			EngineHost.RunFrames(30);
			Vector3 landed = gm.AvatarManager.LocalAvatar.character.transform.position;
			Assert.False(gm.IsEasyMode);
			Assert.InRange(landed.x, 0f, 200f);
			Assert.InRange(landed.z, 0f, 200f);
			Assert.InRange(landed.y, -0.1f, 0.3f);
			// Walked toward the nearest edge for longer than it takes to reach it (the stick as the camera turns it), the player stops inside the map, on the ground.
			float[] edges = { landed.x, 200f - landed.x, landed.z, 200f - landed.z };
			int nearest = Array.IndexOf(edges, edges.Min());
			Vector3 toEdge = new[] { new Vector3(-1, 0, 0), Vector3.right, new Vector3(0, 0, -1), Vector3.forward }[nearest];
			Vector3 forward = gm.CameraController.DirectionHorizontal;
			Input.SetAxis("Vertical", Vector3.Dot(toEdge, forward));
			Input.SetAxis("Horizontal", Vector3.Dot(toEdge, Quaternion.Euler(0, 90, 0) * forward));
			EngineHost.RunFrames(30 * (int)(edges[nearest] + 10f));
			Input.SetAxis("Vertical", 0f);
			Input.SetAxis("Horizontal", 0f);
			Vector3 stopped = gm.AvatarManager.LocalAvatar.character.transform.position;
			Assert.InRange(stopped.x, 0f, 200f);
			Assert.InRange(stopped.z, 0f, 200f);
			Assert.InRange(stopped.y, -0.1f, 0.3f);
		}
	}

	public class EarlyDropTests : IClassFixture<BootedGame> {
		// Drop tapped as the match shows, before it is ready: the button waits for the plane's way, and the player stays in the plane.
		[Fact]
		public void DropBeforeTheMatchIsReadyLeavesThePlayerInThePlane() {
			Boot.Program.Tap("MainCanvas/ButtonsGroup/Buttons/WorldMap");
			RunUntil(() => Main.CurrentState == Main.State.Game, true);
			var gm = (MultiplayerGameManager)Match;
			Assert.False(gm.IsReady);
			Boot.Program.Tap("LandingCanvas(Clone)/LandingScreen/DropButton/Button");
			EngineHost.RunFrame();
			Assert.Null(gm.AvatarManager.LocalAvatar);
			Assert.NotNull(GameObject.Find("LandingCanvas(Clone)"));
		}
	}

	public class MatchPlayTests : IClassFixture<MatchInPlay> {
		readonly MatchInPlay match;

		public MatchPlayTests(MatchInPlay match) {
			this.match = match;
		}

		internal AvatarController Local => match.Manager.AvatarManager.LocalAvatar;

		// Drops from the plane (once) and runs until the avatar stands on the ground.
		void Land() {
			if (Local == null)
				Boot.Program.Tap("LandingCanvas(Clone)/LandingScreen/DropButton/Button");
			RunUntil(() => Local != null && Local.CurrentState == AvatarController.State.Foot);
			EngineHost.RunFrames(60);
		}

		// Drops the item beside the avatar and, once it is picked up, taps its slot and runs until the server has one more packet
		// of the kind its use sends. While the consumable slots are full (the loot around takes a slot as soon as one is free),
		// others are used up.
		void PickUpAndUse(int item, int packet) {
			match.Manager.RequestItemDrop(item, Local.character.transform.position + Vector3.right);
			RunUntil(() => {
				if (!Local.GetCanPickUp(item))
					Use(Consumables().First(i => i != item));
				return Local.HasItem(item);
			});
			int sent = RealTimeSession.Current.Received.Count(k => k == packet);
			Use(item);
			RunUntil(() => RealTimeSession.Current.Received.Count(k => k == packet) > sent);
		}

		int[] Consumables() => Local.Inventory.Where(i => i.Value > 0 && Settings.Instance.itemSettings.GetItem(i.Key) is ConsumableItemData).Select(i => i.Key).ToArray();

		// Taps the item's slot of the HUD's consumables (in inventory order) once the avatar can use it.
		void Use(int item) {
			RunUntil(() => Local.GetCanUseConsumable((ConsumableItemData)Settings.Instance.itemSettings.GetItem(item)));
			EngineHost.RunFrame();
			Boot.Program.Tap("HUD(Clone)/Consumables/Slot" + Array.IndexOf(Consumables(), item));
			Assert.Equal(AvatarController.State.UsingConsumable, Local.CurrentState);
			RunUntil(() => Local.CurrentState == AvatarController.State.Foot);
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
			// What the avatar can take of the loot around it is taken (a third weapon stays).
			RunUntil(() => match.Manager.LootManager.items.Values.All(i => (i.gameObject.transform.position - Local.character.transform.position).magnitude > 2.5f
				|| !Local.GetCanPickUp(i.itemId) || i.itemData is WeaponItemData));
			Assert.Contains(4, RealTimeSession.Current.Received);
		}

		[Fact]
		public void TheAnomalyBesideTheLandingIsGathered() {
			Land();
			RunUntil(() => match.Manager.anomalyManager.anomalies.Count == 0);
			Assert.Contains(72, RealTimeSession.Current.Received);
			Assert.True(match.Manager.localResourceDrop.GatheredAnomaliesCount > 0);
		}

		[Fact]
		public void AMedkitAndABoosterAreUsedFromTheHud() {
			Land();
			PickUpAndUse(match.Manager.ItemManager.MedkitItemId, 40);
			PickUpAndUse(match.Manager.ItemManager.consumableItemsMap["Booster"], 45);
		}

		[Fact]
		public void AGrenadeIsThrownAndAMolotovLeavesAMine() {
			Land();
			PickUpAndUse(match.Manager.ItemManager.GrenadeItemId, 41);
			PickUpAndUse(match.Manager.ItemManager.MolotovItemId, 43);
			Assert.NotEmpty(match.Manager.mineManager.mines);
		}

		[Fact]
		public void HoldingTheFireButtonShootsTheRifle() {
			Land();
			int rifle = match.Manager.ItemManager.assaultRifleItemId;
			if (Local.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon) != rifle) {
				match.Manager.RequestItemDrop(rifle, Local.character.transform.position + Vector3.right);
				RunUntil(() => Local.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon) == rifle);
			}
			RunUntil(() => Local.CurWeaponState == AvatarController.WeaponState.Ready && Local.Clips.ContainsKey(rifle));
			int clip = Local.Clips[rifle];
			var fire = Object.FindObjectsOfType<ExtendedButton>().First(b => b.name == "FireButton");
			fire.OnPointerDown(new PointerEventData(EventSystem.current));
			RunUntil(() => Local.Clips[rifle] < clip);
			Assert.Equal(Buttons.Fire, Local.Buttons);
			fire.OnPointerUp(new PointerEventData(EventSystem.current));
		}

		[Fact]
		public void TheAirdropLandsBesideTheAvatarAndItsCrateOpens() {
			Land();
			RunUntil(() => match.Manager.AirdropManager.Airdrops.Any(a => a.IsOpened), false, 3000);
			RunUntil(() => RealTimeSession.Current.Received.Contains(65));
		}

		[Fact]
		public void TheSafeZoneShowsAndTheChestOpensInTheMilitaryBase() {
			Land();
			Assert.NotEqual(ZoneState.WaitPlayers, match.Manager.ZoneInfoProcessor.GetZoneInfo(0f).state);
			Assert.True(match.Manager.ZoneInfoProcessor.IsPointInGreenZone(Local.character.transform.position));
			Assert.Equal(GameZoneType.MilitaryBase, match.Manager.gameZoneManager.GetZoneType(Local.character.transform.position));
			RunUntil(() => match.Manager.gameEventManager.gameEventPool.ContainsKey(match.Manager.gameEventManager.gameEventIds["open_chest_in_militarybase"]));
		}

		[Fact]
		public void TheMinimapOpensTheMapWithThePlayerAtItsPlaceOverTheWorld() {
			Land();
			Boot.Program.Tap("HUD(Clone)/Minimap");
			EngineHost.RunFrame();
			Assert.True(match.Manager.HUD.map.Enabled);
			Vector3 p = Local.character.transform.position;
			var marker = (RectTransform)GameObject.Find("HUD(Clone)/Map/Map/Marker").transform;
			Assert.Equal(new Vector2(p.x / 200 * 400 - 200, p.z / 200 * 400 - 200), marker.anchoredPosition);
			Boot.Program.Tap("HUD(Clone)/Map");
			Assert.False(match.Manager.HUD.map.Enabled);
		}

		[Fact]
		public void InTheBushTheAvatarHidesAndOnGravelItsShotsAreHeard() {
			Land();
			RunUntil(() => Local.InStealthMode);
			Assert.Equal(AudibilityZone.Kind.Noisy, Local.AudibilityZone);
			var fire = Object.FindObjectsOfType<ExtendedButton>().First(b => b.name == "FireButton");
			fire.OnPointerDown(new PointerEventData(EventSystem.current));
			RunUntil(() => Local.Audible);
			fire.OnPointerUp(new PointerEventData(EventSystem.current));
		}

		[Fact]
		public void TheAvatarWalksWhereTheStickPointsAndSwingsItsKnifeOnF() {
			Land();
			Vector3 start = Local.character.transform.position;
			Walk(90);
			Vector3 moved = Local.character.transform.position - start;
			Assert.True(moved.magnitude > 1f);
			Assert.True(Vector3.Angle(moved, Local.WishDirection) < 10f);
			Walk(-90);
			Input.SetKey(KeyCode.F, true);
			RunUntil(() => Local.IsMeleeHit);
			Assert.Equal(Buttons.Melee, Local.Buttons);
			Input.SetKey(KeyCode.F, false);
		}

		// Holds the move stick pushed sideways (short of its rim, where it would stay pushed) for a second.
		void Walk(int x) {
			Boot.Program.Press("HUD(Clone)/Joysticks/MoveJoystick(Clone)/Area@" + x + ",0", true);
			EngineHost.RunFrames(30);
			Boot.Program.Press("HUD(Clone)/Joysticks/MoveJoystick(Clone)/Area", false);
			EngineHost.RunFrames(5);
		}

		[Fact]
		public void TheVehicleBesideTheLandingIsEnteredDrivenAndLeftWithEAndTheStick() {
			Land();
			Vehicle vehicle = match.Manager.VehicleManager.GetVehicle(1);
			Vector3 start = vehicle.gameObject.transform.position;
			PressE();
			Assert.Equal(AvatarController.State.InVehicle, Local.CurrentState);
			Assert.Equal(Local.id, vehicle.DriverId);
			Drive(1f, 60);
			PressE();
			Assert.Equal(AvatarController.State.Foot, Local.CurrentState);
			Assert.Equal(0, vehicle.DriverId);
			// Left, it stays where it was driven, away from where it stood.
			Vector3 left = vehicle.gameObject.transform.position;
			Assert.True((left - start).magnitude > 3f);
			EngineHost.RunFrames(30);
			Assert.True((vehicle.gameObject.transform.position - left).magnitude < 0.5f);
			// Driven back, for the other jobs at the landing.
			PressE();
			Drive(-1f, 60);
			PressE();
		}

		static void PressE() {
			Input.SetKey(KeyCode.E, true);
			EngineHost.RunFrame();
			Input.SetKey(KeyCode.E, false);
			EngineHost.RunFrame();
		}

		// Holds the throttle (the vertical axis) for the frames given.
		static void Drive(float throttle, int frames) {
			Input.SetAxis("Vertical", throttle);
			EngineHost.RunFrames(frames);
			Input.SetAxis("Vertical", 0f);
		}
	}
}
