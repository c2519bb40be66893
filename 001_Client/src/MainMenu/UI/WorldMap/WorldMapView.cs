/*
 * Shows the world map menu: a rendered map texture as the background, with UI overlays for three
 * locations and for the player's characters, each placed by projecting map-scene points into the
 * background rect. Character icons follow profile move data (source, target, start and finish
 * times in server time), except that the current character can be driven by the local
 * fakeCharacterData while isLocalAnimation is set. ProcessBattleMove starts such a fake move
 * toward a battle location during matchmaking, and SetFastTravelMode compresses a real move into a
 * short one back to the base. The per-frame Update slides the background, refreshes icons and
 * locations, reverses an interrupted outbound move, and lets the game load once a found match's
 * sped-up move ends. Character.Update reports the end of a fake move through OnFakeAnimationEnd,
 * which advances the isOnFakeLocation and isFastTravel flags that Show and Hide also set or reset.
 */
using System;
using System.Collections.Generic;
using Client.Analytics;
using Client.Game;
using Client.MonoBehaviours;
using Client.Network.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.WorldMap
{
    internal sealed class WorldMapView : MenuView
    {
        /// <summary>
        /// Length in seconds that SetFastTravelMode squeezes the current character's remaining real
        /// move into.
        /// </summary>
        private const float fastTravelSec = 3f;

        private readonly MainMenuManager mainMenuManager;

        private readonly RawImage background;
        /// <summary>
        /// Reused buffer for GetWorldCorners; Unity fills index 0 with bottom-left and index 2 with
        /// top-right, which UpdateTextureSize relies on.
        /// </summary>
        private readonly Vector3[] backgroundWorldCorners = new Vector3[4];
        private readonly RectTransform backgroundRectTransform;
        private readonly GameObject characterIconTemplate;
        /// <summary>
        /// Pool of character icons, grown on demand and reused by position; entries beyond the
        /// visible count are deactivated, never destroyed.
        /// </summary>
        private readonly List<Character> characters = new List<Character>();
        /// <summary>
        /// Indexed by location id, so a CharacterData source or target location can index it
        /// directly: 0 is the base, 1 and 2 are battle locations.
        /// </summary>
        private readonly Location[] locations;
        private readonly GameObject particlesObject;
        private readonly WorldMapMatchSearching worldMapMatchSearching;
        internal CharacterData fakeCharacterData = new CharacterData();
        /// <summary>
        /// Static so every view shares one grayscale material; it is created on the first
        /// construction.
        /// </summary>
        private static Material grayscaleMaterial;
        /// <summary>
        /// While true, the current character's icon follows fakeCharacterData, and location buttons
        /// ignore clicks.
        /// </summary>
        private bool isLocalAnimation;
        /// <summary>
        /// Set when a fake move has arrived (the first OnFakeAnimationEnd) or preset by fast
        /// travel; the next end of a fake move clears it.
        /// </summary>
        private bool isOnFakeLocation;
        /// <summary>
        /// Set by ProcessBattleMove and cleared by Show and Hide; together with isOnFakeLocation it
        /// makes Show replay the move in reverse.
        /// </summary>
        private bool isOnFakeWay;

        private bool isFastTravel;
        /// <summary>
        /// Defaults to the first CharacterType value until SetCurrentCharacter runs; fast travel,
        /// battle moves and clicks all index profile data with it.
        /// </summary>
        private CharacterType currentCharacter;

        internal bool IsCharacterSelected { get; private set; }
        /// <summary>
        /// Downward shift of the background in pixels, kept within 0..90: it drops toward 0 while
        /// matchmaking is running or found and rises back to 90 otherwise.
        /// </summary>
        private float pos = 90f;

        /// <summary>
        /// Makes the MatchFound speed-up in Update happen on the first such frame only, since it
        /// rewrites the times it reads.
        /// </summary>
        private bool fastCharacterMoveOnMatchFound;
        /// <summary>
        /// Set by Show for players with fewer than three matches and consumed by Update once the
        /// show animation has finished.
        /// </summary>
        private bool startMatchMaking;

        internal WorldMapView(MainMenuManager mainMenuManager) : base
            (mainMenuManager.canvasTransform, "Prefabs/UI/MainMenu/WorldMapWindow")
        {
            this.mainMenuManager = mainMenuManager;
            // The matchmaking search widget is built from the prefab's "Matchmaking" child and is
            // shown and hidden along with battle moves.
            this.worldMapMatchSearching = new WorldMapMatchSearching(this.Transform.Find("Matchmaking"),
                mainMenuManager.lobbyNetwork);
            this.background = this.Transform.GetComponent<RawImage>();
            this.background.texture = WorldMapTextureRenderer.WorldMapRenderTexture;
            this.backgroundRectTransform = (RectTransform)this.Transform;
            // Needs background and backgroundRectTransform assigned first, because it measures
            // that rect on screen.
            this.UpdateTextureSize();
            // Location 0 is the base; the loop makes every later slot a battle location. Each
            // Location looks up scene objects by its id, so the scene must contain them.
            this.locations = new Location[3];
            this.locations[0] = new Location(0, Location.LocationType.Base, this);
            for (int i = 1; i < this.locations.Length; i++)
            {
                this.locations[i] = new Location(i, Location.LocationType.Battle, this);
            }

            this.characterIconTemplate = Resources.Load<GameObject>("Prefabs/UI/MainMenu/WorldMap/Character");
            if (grayscaleMaterial == null)
            {
                grayscaleMaterial = new Material(Shader.Find("UI/Grayscale"));
            }

            // The scene must have UIParticlesCamera with a Sparks child; the sparks are turned off
            // while the map is shown and back on in Hide.
            this.particlesObject = GameObject.Find("UIParticlesCamera").transform.Find("Sparks").gameObject;
        }

        /// <summary>
        /// Scales the current character's real, in-progress move to fastTravelSec seconds while
        /// keeping the fraction already done, and aims it at the base. Example: a 60 s move with 15
        /// s elapsed gives scale 20, so 0.75 s done and 2.25 s left, a 3 s move that is 25%
        /// complete. The three flags are set before the zero check, so they stay set even when the
        /// method returns early.
        /// </summary>
        internal void SetFastTravelMode()
        {
            this.isFastTravel = true;
            this.isOnFakeLocation = true;
            this.isLocalAnimation = true;
            var charData = this.mainMenuManager.lobbyNetwork.LocalProfile.characterData[
                (int)this.currentCharacter];
            var fullTime = charData.moveFinishTime - charData.moveStartTime;
            var currentTime = DateTime.UtcNow + this.mainMenuManager.lobbyNetwork.ServerTimeDiff -
                              charData.moveStartTime;
            var timeLeft = fullTime - currentTime;
            // Real seconds per fake second; it is zero only when the real move has zero length,
            // where dividing by it below is not possible.
            float scale = (float)fullTime.TotalSeconds / fastTravelSec;
            if (scale == 0f)
                return;

            timeLeft = TimeSpan.FromSeconds(timeLeft.TotalSeconds / scale);
            currentTime = TimeSpan.FromSeconds(currentTime.TotalSeconds / scale);

            // Re-anchoring both ends around the current server time keeps the elapsed-to-remaining
            // ratio of the real move.
            this.fakeCharacterData.moveStartTime =
                DateTime.UtcNow + this.mainMenuManager.lobbyNetwork.ServerTimeDiff - (currentTime);
            this.fakeCharacterData.moveFinishTime =
                DateTime.UtcNow + this.mainMenuManager.lobbyNetwork.ServerTimeDiff + (timeLeft);

            var characterData = this.mainMenuManager.lobbyNetwork.LocalProfile.characterData;
            // Only the source comes from real data; the target is always the base, which is what
            // OnFakeAnimationEnd expects for a fast travel.
            this.fakeCharacterData.moveSourceLocation = charData.moveSourceLocation;
            this.fakeCharacterData.moveTargetLocation = 0;
        }

        /// <summary>
        /// Projects the background's bottom-left and top-right world corners through the canvas
        /// camera and hands the pixel difference to the renderer, so the render texture can match
        /// the on-screen size of the map.
        /// </summary>
        private void UpdateTextureSize()
        {
            this.backgroundRectTransform.GetWorldCorners(this.backgroundWorldCorners);
            var bl = RectTransformUtility.WorldToScreenPoint(this.mainMenuManager.canvas.worldCamera,
                this.backgroundWorldCorners[0]);
            var tr = RectTransformUtility.WorldToScreenPoint(this.mainMenuManager.canvas.worldCamera,
                this.backgroundWorldCorners[2]);
            WorldMapTextureRenderer.textureSize = tr - bl;
        }

        private Character CreateCharacterItem()
        {
            // Parenting with worldPositionStays false keeps the template's local layout under the
            // view.
            var o = UnityEngine.Object.Instantiate(this.characterIconTemplate, this.Transform, false);
            var c = new Character(o, this);
            this.characters.Add(c);
            return c;
        }

        /// <summary>
        /// Per-frame driver; it does the map work only while visible, though it keeps the texture
        /// current during show or hide animations.
        /// </summary>
        internal void Update()
        {
            // Skipped while the show or hide animation plays, so the size is not taken from a rect
            // that is mid-animation.
            if (WorldMapTextureRenderer.renderEnabled && !this.anim.isPlaying)
            {
                this.UpdateTextureSize();
            }

            if (this.IsVisible || this.anim.isPlaying)
            {
                // Reassigned every frame instead of once, so the background always shows the
                // texture the renderer currently exposes.
                this.background.texture = WorldMapTextureRenderer.WorldMapRenderTexture;
            }

            if (this.IsVisible)
            {
                if (this.mainMenuManager.lobbyNetwork.MatchMakingStatus == MatchMakingStatus.InProgress ||
                    this.mainMenuManager.lobbyNetwork.MatchMakingStatus == MatchMakingStatus.MatchFound)
                {
                    // Falls at 720 px/s and rises at 360 px/s; at 60 fps that is 12 px per frame
                    // down, so 90 to 0 takes 0.125 s and the way back 0.25 s.
                    pos -= Time.deltaTime * 90f * 8f;
                    if (pos < 0f) pos = 0f;
                }
                else
                {
                    pos += Time.deltaTime * 90f * 4f;
                    if (pos > 90f) pos = 90f;
                }

                // Giving both offsets the same value moves the rect down by pos without changing
                // its height.
                this.backgroundRectTransform.offsetMax = new Vector2(0, -pos);
                this.backgroundRectTransform.offsetMin = new Vector2(0, -pos);

                this.UpdateCharacterIcons();
                this.UpdateLocations();

                this.worldMapMatchSearching.Update();

                // On MatchFound the remaining fake move is re-timed once to 1.5 s with the same
                // fraction done, and the game may load once that move is over. Example: a 10 s
                // move 4 s in gives scale 6.67, so 0.6 s done and 0.9 s left.
                if (this.mainMenuManager.lobbyNetwork.MatchMakingStatus == MatchMakingStatus.MatchFound)
                {
                    if (!fastCharacterMoveOnMatchFound)
                    {
                        fastCharacterMoveOnMatchFound = true;

                        var fullTime = fakeCharacterData.moveFinishTime - fakeCharacterData.moveStartTime;
                        var currentTime = DateTime.UtcNow + this.mainMenuManager.lobbyNetwork.ServerTimeDiff -
                                          fakeCharacterData.moveStartTime;
                        var timeLeft = fullTime - currentTime;

                        float scale = (float)fullTime.TotalSeconds / 1.5f;
                        // A zero-length fake move cannot be scaled, so loading is allowed at once;
                        // the return also skips the rest of this frame's work.
                        if (scale == 0f)
                        {
                            this.mainMenuManager.matchMaking.allowLoadGame = true;
                            return;
                        }

                        timeLeft = TimeSpan.FromSeconds(timeLeft.TotalSeconds / scale);
                        currentTime = TimeSpan.FromSeconds(currentTime.TotalSeconds / scale);

                        fakeCharacterData.moveStartTime =
                            DateTime.UtcNow + this.mainMenuManager.lobbyNetwork.ServerTimeDiff - (currentTime);
                        fakeCharacterData.moveFinishTime =
                            DateTime.UtcNow + this.mainMenuManager.lobbyNetwork.ServerTimeDiff + (timeLeft);
                    }

                    // Checked every frame, so allowLoadGame turns on as soon as server time passes
                    // the scaled finish time.
                    if (this.fakeCharacterData.moveFinishTime <
                        DateTime.UtcNow + this.mainMenuManager.lobbyNetwork.ServerTimeDiff)
                    {
                        this.mainMenuManager.matchMaking.allowLoadGame = true;
                    }
                }

                // While the outbound fake move is still running (local animation, not yet
                // arrived), losing the search widget, authorization or the connection sends the
                // character back to the base and cancels a running search.
                if (this.isLocalAnimation && !this.isOnFakeLocation)
                {
                    if (!this.worldMapMatchSearching.IsVisible || !this.mainMenuManager.lobbyNetwork.IsAuthorized ||
                        this.mainMenuManager.lobbyNetwork.NetworkStatus != LobbyNetworkStatus.Connected)
                    {
                        this.isOnFakeLocation = true;
                        if (!this.mainMenuManager.headView.IsVisible)
                        {
                            this.mainMenuManager.headView.Show();
                        }

                        if (this.mainMenuManager.lobbyNetwork.MatchMakingStatus == MatchMakingStatus.InProgress)
                        {
                            this.mainMenuManager.lobbyNetwork.CancelMatchMaking();
                        }

                        // Ticks divided by 10,000,000 gives seconds as a double, so all three
                        // times share one scale.
                        var startTime = (double)this.fakeCharacterData.moveStartTime.Ticks / 10000000;
                        var finishTime = (double)this.fakeCharacterData.moveFinishTime.Ticks / 10000000;
                        var currentTime =
                            ((double)(DateTime.UtcNow + this.mainMenuManager.lobbyNetwork.ServerTimeDiff).Ticks /
                             10000000 - startTime);
                        var escapeTime = finishTime - startTime;
                        // Fraction of the outbound move already done, measured in server time.
                        double percent = currentTime / escapeTime;

                        // With almost nothing done, the reverse move is dropped and the icon goes
                        // back to real profile data.
                        if (Math.Abs(percent) < 0.001)
                        {
                            this.isLocalAnimation = false;
                        }
                        else
                        {
                            // Times the reverse move so it is 1 − p complete with 1.5 s left.
                            // Example: p = 0.25 gives 4, newTime = 4.5, so the move started 4.5 s
                            // ago and ends in 1.5 s, which is 75% of its 6 s, the same map point
                            // the outbound move had reached.
                            percent = 1.0 / percent;

                            double newTime = percent * 1.5 - 1.5;
                            this.fakeCharacterData.moveStartTime = DateTime.UtcNow +
                                                                   this.mainMenuManager.lobbyNetwork.ServerTimeDiff +
                                                                   TimeSpan.FromSeconds(-(newTime));
                            this.fakeCharacterData.moveFinishTime = DateTime.UtcNow +
                                                                    this.mainMenuManager.lobbyNetwork.ServerTimeDiff +
                                                                    TimeSpan.FromSeconds(1.5);
                        }

                        // The old target becomes the source and the base becomes the target, so
                        // the icon travels back along the same path.
                        this.fakeCharacterData.moveSourceLocation = this.fakeCharacterData.moveTargetLocation;
                        this.fakeCharacterData.moveTargetLocation = 0;
                    }
                }

                // Tutorial auto-start after the show animation: moves to location 1 and starts
                // matchmaking there, then clears the flag so it runs once per Show.
                if (!this.anim.isPlaying && this.startMatchMaking)
                {
                    ProcessBattleMove(1);
                    this.mainMenuManager.matchMaking.location = 1;
                    this.mainMenuManager.matchMaking.Play(0);
                    this.startMatchMaking = false;
                }
            }
        }

        /// <summary>
        /// A character counts as available once its upgrade data has at least one unlocked item;
        /// unavailable characters get no icon.
        /// </summary>
        private bool IsCharacterAvailable(CharacterType characterType)
        {
            return this.mainMenuManager.lobbyNetwork.LocalProfile.CharactersUpgradeData
                       .GetCharacterData(characterType).unlockedItems.Count > 0;
        }

        /// <summary>
        /// Gives each available character, in CharacterType order, the next pool slot, and
        /// deactivates the slots left over. Roots are reactivated every frame because
        /// Character.Update may hide an idle, non-current character.
        /// </summary>
        private void UpdateCharacterIcons()
        {
            // Nothing is drawn until the profile arrives, since character data comes from it.
            if (!this.mainMenuManager.lobbyNetwork.ProfileReceived)
            {
                return;
            }

            var data = this.mainMenuManager.lobbyNetwork.LocalProfile.characterData;
            var visibleCount = 0;
            for (int i = 0; i < data.Length; i++)
            {
                var characterType = (CharacterType)i;
                if (!this.IsCharacterAvailable(characterType))
                    continue;

                Character ch;
                if (visibleCount >= this.characters.Count)
                {
                    ch = this.CreateCharacterItem();
                }
                else
                {
                    ch = this.characters[visibleCount];
                }

                ch.root.SetActive(true);
                ch.Update(characterType, data[i], this);
                visibleCount++;
            }

            for (int i = visibleCount; i < this.characters.Count; i++)
            {
                this.characters[i].root.SetActive(false);
            }
        }

        private void UpdateLocations()
        {
            foreach (var location in this.locations)
            {
                location.Update();
            }
        }

        /// <summary>
        /// Maps a map-scene point to UI coordinates by scaling its texture UV by the background
        /// rect size; e.g. UV (0.5, 0.25) on a 1920×1080 rect gives (960, 270).
        /// </summary>
        private Vector3 ConvertWorldMapPosToAnchoredPos(Vector3 mapWorldPos)
        {
            var itemUv = WorldMapTextureRenderer.WorldMapPointToTexUv(mapWorldPos);
            this.backgroundRectTransform.GetWorldCorners(this.backgroundWorldCorners);
            return new Vector3(itemUv.x * this.backgroundRectTransform.rect.width,
                itemUv.y * this.backgroundRectTransform.rect.height, 0);
        }

        /// <summary>
        /// White, half-transparent glow marks the battle locations as not being chosen. Location 1
        /// is always unlocked and location 2 stays locked below player level 5.
        /// </summary>
        public void UnselectCharacter()
        {
            IsCharacterSelected = false;
            this.locations[1].SetLocationGlowColor(new Color32(255, 255, 255, 128));
            this.locations[2].SetLocationGlowColor(new Color32(255, 255, 255, 128));
            this.locations[1].SetLockedState(false);
            this.locations[2].SetLockedState(this.mainMenuManager.lobbyNetwork.LocalProfile.LevelInfo.level < 5);
        }

        /// <summary>
        /// Same lock rules as UnselectCharacter, but with a yellow glow. Call it before
        /// ProcessBattleMove or SetFastTravelMode, which read currentCharacter.
        /// </summary>
        internal void SetCurrentCharacter(CharacterType type)
        {
            this.currentCharacter = type;
            IsCharacterSelected = true;
            this.locations[1].SetLocationGlowColor(new Color32(255, 255, 0, 128));
            this.locations[2].SetLocationGlowColor(new Color32(255, 255, 0, 128));
            this.locations[1].SetLockedState(false);
            this.locations[2].SetLockedState(this.mainMenuManager.lobbyNetwork.LocalProfile.LevelInfo.level < 5);
        }

        internal CharacterType GetCurrentCharacter()
        {
            return this.currentCharacter;
        }

        public override void Show()
        {
            base.Show();
            this.locations[1].SetLockedState(false);
            this.particlesObject.SetActive(false);
            WorldMapTextureRenderer.renderEnabled = true;
            // If a battle move started here has arrived and Hide has not cleared the flags, the
            // move is replayed in reverse over 1.5 s by swapping source and target.
            if (this.isOnFakeWay && this.isOnFakeLocation)
            {
                this.fakeCharacterData.moveStartTime =
                    DateTime.UtcNow + mainMenuManager.lobbyNetwork.ServerTimeDiff;
                this.fakeCharacterData.moveFinishTime =
                    this.fakeCharacterData.moveStartTime + TimeSpan.FromSeconds(1.5);
                var s = this.fakeCharacterData.moveTargetLocation;
                this.fakeCharacterData.moveTargetLocation = this.fakeCharacterData.moveSourceLocation;
                this.fakeCharacterData.moveSourceLocation = s;
                this.isLocalAnimation = true;
            }

            this.isOnFakeWay = false;

            // Players with fewer than three matches get matchmaking started automatically once
            // character 1's real move has finished.
            if (this.mainMenuManager.lobbyNetwork.PlayedMatchCount < 3)
            {
                var profile = mainMenuManager.lobbyNetwork.LocalProfile.characterData;
                startMatchMaking = DateTime.UtcNow + mainMenuManager.lobbyNetwork.ServerTimeDiff >=
                                   profile[1].moveFinishTime;
            }
        }

        /// <summary>
        /// Clears every fake-movement flag, so the next Show starts from real profile data. It also
        /// restores the sparks and stops map rendering.
        /// </summary>
        public override void Hide()
        {
            base.Hide();
            this.worldMapMatchSearching.Hide();
            this.particlesObject.SetActive(true);
            this.isLocalAnimation = false;
            this.isOnFakeLocation = false;
            this.isOnFakeWay = false;
            WorldMapTextureRenderer.renderEnabled = false;
        }

        /// <summary>
        /// Starts a fake move for the current character from its real current location (the real
        /// move's target) to locationId, lasting the configured matchmaking time, which is the
        /// tutorial value under three played matches. Update reverses this move if the search stops
        /// before it arrives.
        /// </summary>
        internal void ProcessBattleMove(int locationId)
        {
            this.worldMapMatchSearching.Show();
            this.fakeCharacterData.moveStartTime = DateTime.UtcNow + mainMenuManager.lobbyNetwork.ServerTimeDiff;
            float matchMakingTime = this.mainMenuManager.lobbyNetwork.PlayedMatchCount < 3
                ? Settings.Instance.tutorMatchMakingTime
                : Settings.Instance.matchMakingTime;
            this.fakeCharacterData.moveFinishTime =
                this.fakeCharacterData.moveStartTime + TimeSpan.FromSeconds(matchMakingTime);
            var characterData = this.mainMenuManager.lobbyNetwork.LocalProfile.characterData;
            this.fakeCharacterData.moveSourceLocation = characterData[(int)this.currentCharacter].moveTargetLocation;
            this.fakeCharacterData.moveTargetLocation = locationId;
            this.isLocalAnimation = true;
            this.isOnFakeWay = true;
            this.mainMenuManager.headView.Hide();
        }

        /// <summary>
        /// Called by Character.Update on each frame where the fake move is not moving. During a
        /// running or found match it does nothing, so the flags and the local animation stay as
        /// they are.
        /// </summary>
        internal void OnFakeAnimationEnd()
        {
            if (this.mainMenuManager.lobbyNetwork.MatchMakingStatus == MatchMakingStatus.InProgress ||
                this.mainMenuManager.lobbyNetwork.MatchMakingStatus == MatchMakingStatus.MatchFound)
                return;
            this.isLocalAnimation = false;
            // The first end marks arrival at the fake location; the next end, a return trip or a
            // fast travel that preset the flag, clears it.
            if (!this.isOnFakeLocation)
            {
                this.isOnFakeLocation = true;
            }
            else
            {
                this.isOnFakeLocation = false;
                // After a fast travel reaches the base, pending resources are collected if there
                // are any; otherwise the view exits.
                if (this.isFastTravel)
                {
                    if (this.mainMenuManager.lobbyNetwork.LocalProfile.characterData[
                            (int)this.currentCharacter].resources.Count > 0)
                        this.mainMenuManager.ReceiveCharacterResources(this.currentCharacter);
                    else
                        this.mainMenuManager.ProcessEscapeButton();
                    this.isFastTravel = false;
                }
            }
        }

        /// <summary>
        /// One map location: it places a name label, an interactive button and a resource marker
        /// over the background at scene anchor points named with its id, and tints a glow mesh in
        /// the scene.
        /// </summary>
        private class Location
        {
            internal readonly int id;

            internal readonly Transform worldPoint;
            private readonly Transform worldNamePoint;

            private readonly Transform worldInteractivePoint;

            private readonly Transform worldLocationResourcePoint;

            private readonly GameObject locationNameObject;
            private readonly ITextMeshProUGUIAdapter locationNameText;
            private readonly GameObject locationInteractiveButtonObject;
            private readonly ITextMeshProUGUIAdapter locationInteractiveButtonText;
            private readonly Material locationGlowMaterial;
            private readonly GameObject locationResourceObject;
            private readonly GameObject chooseLabelObj;
            private readonly WorldMapView worldMapView;
            internal readonly LocationType locationType;

            private bool locked;

            internal Location(int id, LocationType locationType, WorldMapView worldMapView)
            {
                this.worldMapView = worldMapView;
                this.id = id;
                this.locationType = locationType;
                this.worldPoint = GameObject.Find("Location" + id).transform;
                this.worldNamePoint = GameObject.Find("LocationName" + id).transform;
                this.worldInteractivePoint = GameObject.Find("LocationInteractive" + id).transform;
                this.worldLocationResourcePoint = GameObject.Find("LocationResource" + id).transform;

                this.locationNameObject = UnityEngine.Object.Instantiate(
                    Resources.Load<GameObject>("Prefabs/UI/MainMenu/WorldMap/LocationName"), worldMapView.Transform,
                    false);
                this.locationNameText =
                    this.locationNameObject.transform.Find<ITextMeshProUGUIAdapter>("Text");
                this.chooseLabelObj = this.locationNameObject.transform.Find("ChooseText").gameObject;

                this.locationInteractiveButtonObject = UnityEngine.Object.Instantiate(
                    Resources.Load<GameObject>("Prefabs/UI/MainMenu/WorldMap/LocationInteractiveButton"),
                    worldMapView.Transform, false);
                var b = this.locationInteractiveButtonObject.GetComponent<Button>();
                b.onClick.AddListener(this.OnInteractiveButtonClick);
                this.locationInteractiveButtonText =
                    this.locationInteractiveButtonObject.transform.Find<ITextMeshProUGUIAdapter>("Text");

                // Reading .material gives this renderer its own material instance, so the tint set
                // later affects this location's glow only.
                this.locationGlowMaterial = GameObject.Find("LocationHighlightBack" + id)
                                                      .GetComponent<MeshRenderer>().material;

                this.locationResourceObject = UnityEngine.Object.Instantiate(
                    Resources.Load<GameObject>("Prefabs/UI/MainMenu/WorldMap/LocationResource"),
                    worldMapView.Transform, false);

                // Location 2's button gets a larger size; Update shifts the same button right by
                // 100.
                if (id == 2)
                {
                    ((RectTransform)this.locationInteractiveButtonObject.transform).sizeDelta = new Vector2(820, 320);
                }

                // The base shows neither name nor resource label; battle locations get localized
                // text keyed by id, and their buttons are keyed by type name, e.g.
                // "location_interactive_Battle".
                if (this.locationType == LocationType.Base)
                {
                    this.locationResourceObject.SetActive(false);
                    this.locationNameObject.SetActive(false);
                }
                else
                {
                    this.locationNameText.Text = LocalizationManager.GetLocalizedValue("location_" + id);
                    this.locationInteractiveButtonText.Text =
                        LocalizationManager.GetLocalizedValue("location_interactive_" + this.locationType);
                }
            }

            internal void SetLocationGlowColor(Color32 color)
            {
                this.locationGlowMaterial.SetColor("_TintColor", color);
            }

            /// <summary>
            /// The stored flag hides the "choose" label in Update; the lock image is looked up on
            /// every call.
            /// </summary>
            internal void SetLockedState(bool locked)
            {
                this.locationNameObject.transform.Find("LockImage").gameObject.SetActive(locked);
                this.locked = locked;
            }

            /// <summary>
            /// Clicks are ignored during any local animation. Battle locations open the landing
            /// popup for their id and the base exits the view. The analytics index is id − 1, so
            /// the base reports −1 and the battle locations 0 and 1.
            /// </summary>
            private void OnInteractiveButtonClick()
            {
                if (this.worldMapView.isLocalAnimation)
                    return;
                var characterData = worldMapView.mainMenuManager.lobbyNetwork.LocalProfile
                    .characterData[(int)worldMapView.currentCharacter];
                if (this.locationType == LocationType.Battle)
                {
                    worldMapView.mainMenuManager.ShowLandingPlacePopup(this.id);
                }
                else if (this.locationType == LocationType.Base)
                {
                    if (!this.worldMapView.isLocalAnimation)
                        this.worldMapView.mainMenuManager.ProcessEscapeButton();
                }

                worldMapView.mainMenuManager.lobbyNetwork.SendAnalyticsEvent(
                    new AnalyticsData("LocationButtonClick")
                        .AddParam("mapIndex", this.id - 1)
                );
            }

            /// <summary>
            /// Runs every frame because the background rect, and so the projection, can move or
            /// resize.
            /// </summary>
            internal void Update()
            {
                var rt = (RectTransform)this.locationInteractiveButtonObject.transform;
                var offset = new Vector3(0, 0, 0);
                if (this.id == 2)
                {
                    offset.x = 100f;
                }

                rt.anchoredPosition =
                    this.worldMapView.ConvertWorldMapPosToAnchoredPos(this.worldInteractivePoint.position) + offset;
                ((RectTransform)this.locationResourceObject.transform).anchoredPosition =
                    this.worldMapView.ConvertWorldMapPosToAnchoredPos(this.worldLocationResourcePoint.position);
                ((RectTransform)this.locationNameObject.transform).anchoredPosition =
                    this.worldMapView.ConvertWorldMapPosToAnchoredPos(this.worldNamePoint.position);
                // "Choose" shows only when no local animation runs and the location is unlocked.
                this.chooseLabelObj.gameObject.SetActive(!this.worldMapView.isLocalAnimation && !this.locked);
            }

            internal enum LocationType
            {
                Base,
                Battle
            }
        }

        /// <summary>
        /// A pooled icon for whichever character UpdateCharacterIcons assigns to it. A moving
        /// character is lerped along a path line with a countdown; a resting one is shown at its
        /// target only if it is the current character. The last* and prev* fields remember the
        /// previous frame so that text and materials change only when state does.
        /// </summary>
        private class Character
        {
            internal readonly GameObject root;

            internal readonly RectTransform rectTransform;

            private readonly Image[] icons;

            private readonly LineRenderer path;
            private readonly ITextMeshProUGUIAdapter moveTimeText;
            private readonly ITextMeshProUGUIAdapter moveText;
            private readonly GameObject onMoveObject;
            private readonly GameObject onLocationObject;
            private readonly ITextMeshProUGUIAdapter locationText;
            private readonly GameObject matchmakingTextObject;
            private bool prevMoveState;

            private readonly WorldMapView worldMapView;

            private CharacterType charType;

            private CharacterData charData;
            /// <summary>
            /// −1 makes the first Update count as a route change.
            /// </summary>
            private int lastSourceLocationId = -1;
            private int lastTargetLocationId = -1;
            private int prevMoveLocation = -1;


            internal Character(GameObject root, WorldMapView worldMapView)
            {
                this.root = root;
                this.rectTransform = (RectTransform)root.transform;
                this.icons = new Image[3];
                for (int i = 0; i < this.icons.Length; i++)
                {
                    // Child images are named after the first three CharacterType values; Update
                    // shows only the one matching the character.
                    this.icons[i] = this.rectTransform.Find<Image>(((CharacterType)i).ToString());
                }

                // Created without a parent because its points are world positions in the map
                // scene, not UI coordinates.
                this.path = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(
                        "Prefabs/UI/MainMenu/WorldMap/Path"))
                    .GetComponent<LineRenderer>();
                this.path.gameObject.SetActive(false);

                this.moveText = this.rectTransform.Find<ITextMeshProUGUIAdapter>("MoveText");
                this.moveTimeText = this.rectTransform.Find<ITextMeshProUGUIAdapter>("MoveTimeText");
                this.onMoveObject = this.rectTransform.Find("InState").gameObject;
                this.onLocationObject = this.rectTransform.Find("OnLocation").gameObject;
                this.locationText = this.onLocationObject.transform.Find<ITextMeshProUGUIAdapter>("LocationText");
                this.matchmakingTextObject = this.rectTransform.Find("MatchmakingText").gameObject;
                this.matchmakingTextObject.SetActive(false);
                this.rectTransform.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
                {
                    // The popup opens only while the data last passed to Update, which may be the
                    // fake move, is still moving.
                    if (charData != null && charData.moveFinishTime > DateTime.UtcNow + worldMapView.mainMenuManager.lobbyNetwork.ServerTimeDiff)
                    {
                        worldMapView.mainMenuManager.ShowMatchResourcesPopup(charType);
                    }
                });
            }

            internal void Update(CharacterType characterType, CharacterData characterData, WorldMapView worldMapView)
            {
                // The current character's real data is replaced by the fake move while a local
                // animation runs.
                if (worldMapView.currentCharacter == characterType && worldMapView.isLocalAnimation)
                {
                    characterData = worldMapView.fakeCharacterData;
                }

                charType = characterType;
                charData = characterData;
                var isMoving = DateTime.UtcNow + worldMapView.mainMenuManager.lobbyNetwork.ServerTimeDiff <
                               characterData.moveFinishTime;
                for (int i = 0; i < this.icons.Length; i++)
                {
                    this.icons[i].gameObject.SetActive(i == (int)characterType);

                    // The material changes only when the moving state or the target changes. Icons
                    // are colored only for the fake move to a battle location during an active
                    // search; every other moving case is grayscale.
                    if (isMoving != this.prevMoveState || characterData.moveTargetLocation != this.prevMoveLocation)
                    {
                        bool grayscale = isMoving && (characterData.moveTargetLocation == 0 ||
                                                      !ReferenceEquals(worldMapView.fakeCharacterData, characterData) ||
                                                      !(worldMapView.mainMenuManager.lobbyNetwork
                                                            .MatchMakingStatus ==
                                                        MatchMakingStatus.InProgress));
                        this.icons[i].material = grayscale ? grayscaleMaterial : null;
                    }
                }

                if (isMoving)
                {
                    this.moveTimeText.Enabled = true;
                    this.moveText.Enabled = true;
                    this.onLocationObject.SetActive(false);
                    this.onMoveObject.SetActive(true);
                    this.matchmakingTextObject.SetActive(ReferenceEquals(worldMapView.fakeCharacterData,
                                                             characterData) &&
                                                         (worldMapView.mainMenuManager.lobbyNetwork
                                                              .MatchMakingStatus ==
                                                          MatchMakingStatus.InProgress ||
                                                          worldMapView.mainMenuManager.lobbyNetwork
                                                              .MatchMakingStatus ==
                                                          MatchMakingStatus.MatchFound));
                    // Move locations index the locations array directly, so they must be 0 to 2.
                    var sp = worldMapView.locations[(int)characterData.moveSourceLocation].worldPoint.position;
                    var ep = worldMapView.locations[(int)characterData.moveTargetLocation].worldPoint.position;

                    // Point 0 is the target and point 1 the source, each raised 0.3 above the map.
                    this.path.SetPosition(1, sp + new Vector3(0, 0.3f, 0));
                    this.path.SetPosition(0, ep + new Vector3(0, 0.3f, 0));
                    this.path.gameObject.SetActive(true);
                    var m = this.path.material;
                    // Scrolls the path texture by 0.5 per second, wrapped into 0..1.
                    m.mainTextureOffset = new Vector2((m.mainTextureOffset.x + Time.deltaTime * 0.5f) % 1, 0);

                    double startTime = (double)characterData.moveStartTime.Ticks / 10000000;
                    double finishTime = (double)characterData.moveFinishTime.Ticks / 10000000;
                    var currentTime = (double)(DateTime.UtcNow + worldMapView.mainMenuManager.lobbyNetwork
                        .ServerTimeDiff).Ticks / 10000000;
                    var pos = Vector3.zero;
                    // Skips a zero-length move and the exact start instant; pos then stays at the
                    // origin and the countdown is not updated that frame.
                    if (Math.Abs(startTime - finishTime) > 0.001 && Math.Abs(startTime - currentTime) > 0.001)
                    {
                        // Example: start 100 s, finish 110 s, now 104 s gives t = 0.4 of the way
                        // from source to target.
                        pos = Vector3.Lerp(sp, ep, (float)((currentTime - startTime) / (finishTime - startTime)));
                        var timeLeft = characterData.moveFinishTime -
                                       (DateTime.UtcNow + worldMapView.mainMenuManager.lobbyNetwork.ServerTimeDiff) +
                                       TimeSpan.FromSeconds(1d);
                        this.moveTimeText.Text = $"{timeLeft.Minutes:00}:{timeLeft.Seconds:00}";
                    }

                    // Move text is rebuilt only when a move begins or its route changes. Location
                    // ids equal their index, so this tests for a move to the base, keyed
                    // "move_to_location_0".
                    if (!prevMoveState ||
                        this.lastSourceLocationId != characterData.moveSourceLocation ||
                        this.lastTargetLocationId != characterData.moveTargetLocation)
                    {
                        if (worldMapView.locations[(int)characterData.moveTargetLocation].id == 0)
                        {
                            this.moveText.Text = LocalizationManager.GetLocalizedValue("move_to_location_" +
                                                                                       worldMapView
                                                                                           .locations[
                                                                                               (int)characterData
                                                                                                   .moveTargetLocation]
                                                                                           .id);
                        }
                        else
                        {
                            this.moveText.Text = "";
                        }
                    }

                    this.rectTransform.anchoredPosition =
                        worldMapView.ConvertWorldMapPosToAnchoredPos(pos);
                }
                else
                {
                    this.moveTimeText.Enabled = false;
                    this.moveText.Enabled = false;
                    // Resting characters other than the current one are hidden completely;
                    // UpdateCharacterIcons reactivates the root on the next frame before calling
                    // Update again.
                    if (characterType == worldMapView.currentCharacter &&
                        worldMapView.IsCharacterAvailable(characterType))
                    {
                        // The location label is refreshed only when it appears, a move has just
                        // ended, or the route changed.
                        if (!this.onLocationObject.activeSelf ||
                            this.prevMoveState ||
                            this.lastSourceLocationId != characterData.moveSourceLocation ||
                            this.lastTargetLocationId != characterData.moveTargetLocation)
                        {
                            this.onLocationObject.SetActive(true);
                            this.onMoveObject.SetActive(false);
                            if (worldMapView.locations[(int)characterData.moveTargetLocation].id == 0)
                            {
                                this.locationText.Text =
                                    LocalizationManager.GetLocalizedValue("character_location_" +
                                                                          worldMapView.locations[
                                                                              (int)characterData.moveTargetLocation]
                                                                              .id);
                            }
                            else
                            {
                                this.locationText.Text = "";
                            }
                        }

                        this.rectTransform.anchoredPosition =
                            worldMapView.ConvertWorldMapPosToAnchoredPos(
                                worldMapView.locations[(int)characterData.moveTargetLocation].worldPoint.position);
                    }
                    else
                    {
                        this.onLocationObject.SetActive(false);
                        this.onMoveObject.SetActive(false);
                        this.root.gameObject.SetActive(false);
                    }

                    this.path.gameObject.SetActive(false);
                }

                // Stored for the next frame's change checks above.
                this.lastSourceLocationId = characterData.moveSourceLocation;
                this.lastTargetLocationId = characterData.moveTargetLocation;
                this.prevMoveState = isMoving;
                this.prevMoveLocation = characterData.moveTargetLocation;

                // While the fake move is over, the view is told every frame until
                // OnFakeAnimationEnd clears isLocalAnimation; during matchmaking it keeps being
                // called.
                if (worldMapView.currentCharacter == characterType &&
                    worldMapView.isLocalAnimation &&
                    !isMoving)
                {
                    worldMapView.OnFakeAnimationEnd();
                }
            }
        }
    }
}
