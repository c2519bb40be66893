/*
 * Builds the match HUD from a prefab and owns every view drawn on it. The constructor instantiates
 * the canvas and then creates each view, passing itself, so those views can read the canvas and
 * game manager. Update runs once per frame: registered observers first, then each view in a fixed
 * order. After that it shows or hides the steering joystick, feeds zone information to the minimap
 * and zone scheme, and updates the indicators that depend on the local avatar. Concealers built
 * with this instance as updater are driven through the observer list.
 */
using System.Collections.Generic;
using Client.Game.HUD.MatchFinished;
using Client.Game.Zone;
using Client.UI;
using Client.UI.Concealers.Builders;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{
    /// <summary>
    /// The match HUD: the canvas and every view on it. It updates them each frame and, as the
    /// updater of their concealers and timers, drives those too.
    /// </summary>
    internal class HUDView : IObservable<IUpdatable>
    {
        /// <summary>
        /// What a notification is about.
        /// </summary>
        internal enum NotificationType
        {
            /// <summary>
            /// ShowNotification does not use the type, so every type is shown the same way.
            /// </summary>
            Default,
            FirstWeaponPickedUp,
            SecondWeaponPickedUp,
            GrenadePickedUp,
            MedkitPickedUp,
            MinePickedUp,
            EnemyDetected,
            ZoneDetected,
            ZoneMoved,
            ZoneMoveComplete,
            Airdrop,
            AirdropReady
        }

        /// <summary>
        /// Display times in seconds passed to the messengers.
        /// </summary>
        private const float KillMessageTime = 3f;
        private const float LocalPlayerMessageTime = 3f;
        private const float ImportantLocalPlayerMessageTime = 5f;

        /// <summary>
        /// Read by the views built in the constructor, so they must be assigned before those views
        /// are created.
        /// </summary>
        internal readonly GameManager gameManager;
        internal readonly Canvas canvas;
        internal readonly Transform localPlayerStateBars;
        internal readonly Button sprintButton;
        internal readonly Map.Map map;
        internal readonly Map.Minimap minimap;
        internal readonly RespawnTimer respawnTimer;
        internal readonly MatchFinishedScreen matchFinishedScreen;
        internal readonly ConsumablesView consumables;
        internal readonly MoveJoystick moveJoystick;
        internal readonly SteerJoystick steerJoystick;

        private readonly List<IUpdatable> observers = new List<IUpdatable>();
        private readonly Messenger notificationMessenger;
        private readonly Messenger killMessenger;
        private readonly Messenger localPlayerMessenger;
        private readonly QuestsProgressView questsProgressView;
        private readonly PickUpLootViewManager pickUpLootViewManager;
        private readonly ConsumeProgress consumeProgress;
        private readonly PlayerDamagedIndicator playerDamagedIndicator;
        private readonly AirdropView airdropView;
        private readonly SettingsWindow settingsWindow;
        private readonly StealthImage stealthImage;
        private readonly NoiseMarkerView noiseMarkerView;
        private readonly PlayerZoneSchemeView zoneSchemeView;
        private readonly HaveNoAmmoIndicator haveNoAmmoIndicator;

        internal HUDView(GameManager gameManager)
        {
            this.gameManager = gameManager;
            // Each HUDView makes its own copy of the prefab under a new canvas.
            canvas = Object.Instantiate(Resources.Load<Canvas>("Prefabs/UI/HUD/HUD"));
            localPlayerStateBars = canvas.transform.Find("LocalPlayerStateBars");
            sprintButton = canvas.transform.Find<Button>("SprintButton");
            haveNoAmmoIndicator = canvas.GetComponentInChildren<HaveNoAmmoIndicator>(true);

            // The views below look things up under the canvas, which is why they are created only
            // after it exists.
            map = new Map.Map(this);
            minimap = new Map.Minimap(this);
            // The full map starts hidden, while the minimap is shown from the start.
            map.Enabled = false;
            minimap.Enable();
            respawnTimer = new RespawnTimer(this);
            matchFinishedScreen = new MatchFinishedScreen(this);
            consumables = new ConsumablesView(this);
            moveJoystick = new MoveJoystick(this);
            steerJoystick = new SteerJoystick(this);
            notificationMessenger = new Messenger(this, "Prefabs/UI/HUD/NotificationMessenger");
            killMessenger = new Messenger(this, "Prefabs/UI/HUD/KillMessenger");
            localPlayerMessenger = new Messenger(this, "Prefabs/UI/HUD/LocalPlayerMessenger");
            questsProgressView = new QuestsProgressView(this);
            // The builder gets this instance as its updater, so its concealers animate only while
            // Update runs.
            pickUpLootViewManager = new PickUpLootViewManager(this, new AlphaScaleConcealerBuilder(this));
            consumeProgress = new ConsumeProgress(this);
            playerDamagedIndicator = new PlayerDamagedIndicator(this);
            airdropView = new AirdropView(this);
            settingsWindow = new SettingsWindow(this);
            stealthImage = new StealthImage(this);
            noiseMarkerView = new NoiseMarkerView(gameManager);
            zoneSchemeView = new PlayerZoneSchemeView(gameManager.CameraController, canvas.transform, new AlphaScaleConcealerBuilder(this));
        }

        public void AddObserver(IUpdatable observer)
        {
            // Nothing stops the same observer being added twice; it would then be updated twice
            // per frame.
            observers.Add(observer);
        }

        public void RemoveObserver(IUpdatable observer)
        {
            // List.Remove drops only the first match.
            observers.Remove(observer);
        }

        /// <summary>
        /// The notification's text; its type only tells what it is about.
        /// </summary>
        internal void ShowNotification(NotificationType type, string text, float time)
        {
            notificationMessenger.ShowMessage(text, time);
        }

        internal void ShowKillMessage(string victimName)
        {
            // The victim's name is put into the localized "messageYouKilled" format.
            killMessenger.ShowMessage(LocalizationManager.GetFormat("messageYouKilled", victimName), KillMessageTime);
        }

        /// <summary>
        /// A hint for the local player; an important one stays longer.
        /// </summary>
        internal void ShowLocalPlayerMessage(string message, bool important)
        {
            // Important hints stay 5 seconds, others 3.
            localPlayerMessenger.ShowMessage(message, important ? ImportantLocalPlayerMessageTime : LocalPlayerMessageTime);
        }

        internal void Update()
        {
            // Observers may leave the list while they update, so a copy is walked.
            foreach (IUpdatable observer in observers.ToArray())
            {
                observer.Update();
            }

            // Views update in this fixed order each frame, after every observer.
            map.Update();
            minimap.Update();
            respawnTimer.Update();
            consumables.Update();
            moveJoystick.Update();
            steerJoystick.Update();
            questsProgressView.Update();
            pickUpLootViewManager.Update();
            consumeProgress.Update();
            playerDamagedIndicator.Update();
            airdropView.Update();
            settingsWindow.Update();
            stealthImage.Update();
            noiseMarkerView.Update();

            AvatarController localAvatar = gameManager.AvatarManager.LocalAvatar;
            // The steering joystick is shown only while the local avatar is in a vehicle in seat
            // 1.
            bool driving = localAvatar != null && localAvatar.CurrentState == AvatarController.State.InVehicle && localAvatar.VehicleSeatId == 1;
            // Show or Hide is called only when the state changes, not every frame.
            if (driving != steerJoystick.concealer.IsVisible)
            {
                if (driving)
                {
                    steerJoystick.concealer.Show();
                }
                else
                {
                    steerJoystick.concealer.Hide();
                }
            }

            ZoneInfo zoneInfo = gameManager.ZoneInfoProcessor.GetZoneInfo(0f);
            minimap.SetSafeZoneInfo(zoneInfo);
            zoneSchemeView.Enabled = localAvatar != null && zoneInfo.state != ZoneState.WaitPlayers;
            // The int cast applies before the division, so 125.7 seconds becomes 125 and shows as
            // 2 minutes 5 seconds.
            zoneSchemeView.UpdateStateTime(zoneInfo.state, (int)zoneInfo.remainingTime / 60, (int)zoneInfo.remainingTime % 60);
            // The minimap and zone scheme are updated above even with no local avatar; only the
            // avatar indicators below need one.
            if (localAvatar == null)
            {
                return;
            }
            playerDamagedIndicator.Update(localAvatar);
            haveNoAmmoIndicator.Update(localAvatar);
            if (zoneInfo.state != ZoneState.WaitPlayers)
            {
                // Escape progress runs from 1 at the zone's center to 0 at its border, and below 0
                // outside it.
                Vector3 position = localAvatar.character.transform.position - gameManager.MapOffset;
                Vector2 toCenter = zoneInfo.curZone.center - new Vector2(position.x, position.z);
                // With radius 100, an avatar 25 from the center gives 0.75 and one 150 away gives
                // -0.5. At the exact center the direction is a zero vector.
                zoneSchemeView.UpdatePlayerImage(1f - toCenter.magnitude / zoneInfo.curZone.radius, toCenter.normalized);
            }
        }
    }
}
