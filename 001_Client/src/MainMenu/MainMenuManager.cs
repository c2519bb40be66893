/*
 * Runs the whole main menu. The constructor builds every menu view, either by instantiating a
 * prefab under the MainCanvas transform or by creating a plain object. It then wires each view's
 * events to handlers that send ILobbyNetwork requests, and registers per-screen commands in a
 * static ScreensHystory that drives the Back and Escape path. Update must be called every frame:
 * it polls the network state, pushes profile data into the views when versions or references
 * change, and ticks each view. Screens switch through ShowView, HideView and HideAll, which share
 * the enabledViews list, and each Show method records its screen in the history. Stop detaches
 * many of the handlers and makes later Update calls return early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Analytics;
using Client.Game;
using Client.Lobby;
using Client.Lobby.Character;
using Client.Lobby.CharCustomization;
using Client.Lobby.CharLevel;
using Client.Lobby.CraftSystem;
using Client.Lobby.QuestCampaign;
using Client.Lobby.Skills;
using Client.MainMenu.CustomizationItems3d;
using Client.MainMenu.UI;
using Client.MainMenu.UI.Activity;
using Client.MainMenu.UI.CharacterCustomization;
using Client.MainMenu.UI.CharacterCustomization.CharacterUpgrade;
using Client.MainMenu.UI.CharactersStatus;
using Client.MainMenu.UI.Craft;
using Client.MainMenu.UI.EnergyDrinks;
using Client.MainMenu.UI.LandingPlaceView;
using Client.MainMenu.UI.Level;
using Client.MainMenu.UI.MatchResultView;
using Client.MainMenu.UI.NewsWindow;
using Client.MainMenu.UI.PassiveSkills;
using Client.MainMenu.UI.QuestCampaign;
using Client.MainMenu.UI.Rating;
using Client.MainMenu.UI.VIPItems;
using Client.MainMenu.UI.WeeklyEvent;
using Client.Network;
using Client.Network.Lobby;
using Client.Network.Lobby.Skills;
using Client.Network.Responses;
using Client.Network.Responses.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using AnalyticsData = Client.Analytics.AnalyticsData;
using VirtualGoodsResource = Client.MonoBehaviours.Settings.ResourceSourceSettings.Source;
using RewardInfo = Client.Lobby.RewardInfo;
using VirtualGood = Client.Lobby.RewardInfo.VirtualGood;
using WeeklyEventReward = Client.Lobby.TournamentRewardInfo;
using RewardView = Client.MainMenu.UI.RewardView;

namespace Client.MainMenu
{
    using MessageWindow = Client.MainMenu.UI.MessageWindow;
    using ComponentLocker = Client.MainMenu.UI.ComponentLocker;

    class MainMenuManager
    {
        /// <summary>
        /// PlayerPrefs key prefix for the special-offer frequency. It is concatenated with the
        /// profile id, so each profile keeps its own value, and GetSpecialOfferFrequency falls back
        /// to 2 when the key is missing.
        /// </summary>
        private const string specialOfferFrequencyKey = "specialOfferFrequency";
        /// <summary>
        /// PlayerPrefs key prefix, again suffixed with the profile id, for the played-match count
        /// recorded when the special offer was last shown. GetSpecialOfferShownMatchNum reads it
        /// with a default of 1.
        /// </summary>
        private const string specialOfferShownMatchNum = "specialOfferShownMatchNum";
        
        /// <summary>
        /// Static, so the current screen and the registered open and close commands are shared by
        /// every manager instance and by the static SetCurScreen helper.
        /// </summary>
        private static readonly ScreensHystory screensHystory = new ScreensHystory();
        /// <summary>
        /// Cleared by SetInitialScreen. While it is false, each Update that has a profile calls
        /// EnableInitialScreen, which sets it back to true once the server state is valid.
        /// </summary>
        private static bool initialScreenEnabled = false;
        private static MenuScreen initialScreen = MenuScreen.Main;
        /// <summary>
        /// Starts at the Unix epoch and is overwritten every frame with
        /// lobbyNetwork.PlayerCreationTime once a profile exists. Update passes it to buttonsGroup
        /// only at level 3 or higher; below that it passes the epoch.
        /// </summary>
        public static DateTime playerCreationTime = new DateTime(1970, 1, 1);
        /// <summary>
        /// Level seen on the previous frame. When it was 1 and the current level is above 1, Update
        /// sets requiredShowChangeNameView. Because the field is static, the value carries over to
        /// a newly built manager.
        /// </summary>
        private static int prevLevel = 0;
        /// <summary>
        /// Becomes true in Update once any of special_offer_1..3 is initialized and owned. After
        /// that the three lookups are skipped.
        /// </summary>
        public static bool IsSpecialOfferPurchased = false;
        /// <summary>
        /// Recomputed as level &gt;= 3 each time the profile level version changes.
        /// </summary>
        public static bool IsSpecialOfferAvailable = false;
        
        /// <summary>
        /// Lifecycle of the random-name request sent from Update. Inactive moves to InProgress when
        /// the request goes out. A non-null result moves it to Complete; a null result drops it
        /// back to Inactive, so a later frame retries.
        /// </summary>
        private enum RandomNameRequestState
        {
            Inactive,
            InProgress,
            Complete
        }
        
        internal readonly ILobbyNetwork lobbyNetwork;
        internal readonly LobbyNetworkManager lobbyNetworkManager;
        internal readonly MainMenuAudioManager mainMenuAudioManager;

        internal readonly Canvas canvas;
        internal readonly Transform canvasTransform;
        internal readonly GooglePurchaseManager googlePurchaseManager;

        internal readonly RockView rockView;
        
        //UI
        private readonly Authorization authorization;
        private readonly Settings settings;
        internal readonly ChangeNameView changeNameView;
        internal readonly Shop shop;
        internal readonly MatchMaking matchMaking;
        private readonly PlayerName playerName;
        private readonly UI.WorldMap.WorldMapView worldMapView;

        internal readonly WeeklyEventInfoWindow weeklyEventInfoWindow;
        internal readonly MatchSearchingScreen matchSearchingScreen;
        private readonly WeeklyEventRewardWindow weeklyEventRewardWindow;
        private readonly NewsManager newsManager;

        private readonly Client.MainMenu.UI.QuestSmallWindow questSmallWindow;
        internal readonly SeasonSmallWindow seasonSmallWindow;
        internal readonly ActivityWindow activityWindow;
        internal readonly AchievementsWindow achievementsWindow;
        /// <summary>
        /// Matchmaking status from the previous connected frame. Comparing against it makes the
        /// error screen appear once, on the frame the status turns Failed, rather than on every
        /// frame.
        /// </summary>
        private MatchMakingStatus lastMatchMakingStatus;

        internal readonly HeadView headView;
        private readonly ChestsView chestsView;
        private readonly MatchResultView matchResultView;
        internal readonly ChestView chestView;
        private readonly RewardView rewardView;
        internal readonly ChestAnimController chest3d;
        private readonly MenuCamera menuCam;
        private readonly CustomizationItems3d.CustomizationItems3d customizationItems3d;
        private readonly TournamentsView tournamentView;
        private readonly RatingWindow ratingWindow;
        private readonly NewsWindow newsWindow;
        private readonly Background background;
        private readonly ButtonsGroup buttonsGroup;
        internal readonly CustomizationWindow customizationWindow;
        private readonly LevelsMapWindow levelsMapWindow;
        private readonly MessageWindow messageWindow;
        private readonly WaitingProfileScreen waitingProfileScreen;
        private readonly SpecialOfferWindow specialOfferWindow;
        
        private readonly UI.VIPItems.ActivateVIPOfferScreen activateVIPOfferScreen;
        /// <summary>
        /// Invoked by HideView whenever activateVIPOfferScreen is hidden. ShowMainScreen,
        /// ShowRatingScreen and ShowLevelsMap set it to reopen their own screen after the VIP offer
        /// closes.
        /// </summary>
        private Action onActivateVIPOfferClosed;
        private readonly QuestCampaignWindow questCampaignWindow;
        internal readonly CharacterStatuses characterStatusesView;
        private readonly EnergyDrinkPopup energyDrinkPopup;
        private readonly LandingPlacePopup landingPlacePopup;
        internal readonly CharacterUpgradeScreen charactersUpgradeScreen;
        private readonly SkillUpgradePopup skillUpgradePopup;
        private readonly MatchResourcesResultPopup matchResourcesResultPopup;
        private readonly QuestsPreviewView questCampaignPreview;
        private readonly CharacterCardsPopup charCardsPopup;
        
        private readonly PurchaseResourcesView purchaseResourcesPopup;
        private readonly ResourceDetailsView resourceDetailsPopup;
        private readonly CraftWindow craftWindow;
        
        internal readonly AdvertisementErrorWindow advertisementErrorWindow;
        internal readonly QuestChestView questChestView;

        /// <summary>
        /// Set on the first Update frame where lobbyNetwork reports a profile, so the one-time
        /// setup in that branch runs once per manager.
        /// </summary>
        private bool profileReceived;
        /// <summary>
        /// Tutorial overlay instance, or null. ProcessTutorial creates it, and ShowView destroys it
        /// whenever any view is shown. While it exists, ProcessEscapeButton ignores input and the
        /// VIP tooltip stays locked.
        /// </summary>
        private GameObject tutorialFrame;
        /// <summary>
        /// Root-level loading canvas. Update destroys it on frames where the network is Connected.
        /// </summary>
        private GameObject loadingScreen;
        /// <summary>
        /// Set by Stop. From then on Update refreshes only the play button and returns.
        /// </summary>
        private bool stopped;
        /// <summary>
        /// Raised when the level passes 1. It is consumed by ShowMainScreen, which may then offer
        /// the first rename.
        /// </summary>
        private bool requiredShowChangeNameView;
        /// <summary>
        /// Reference to the last characterData array seen. A different reference from the profile
        /// makes Update rebuild the 3D characters.
        /// </summary>
        private Network.Lobby.CharacterData[] lastCharacteData;
        /// <summary>
        /// Earliest future moveFinishTime among characters that are still moving, computed by
        /// SetCharacters3d. When UtcNow passes it, Update refreshes the models; DateTime.MaxValue
        /// means nothing is pending.
        /// </summary>
        private DateTime nextCharactersUpdateTime;
        private RandomNameRequestState randomNamesRequestState;
        /// <summary>
        /// Per instance: ShowMainScreen auto-opens the special offer at most once for the lifetime
        /// of this manager.
        /// </summary>
        private bool specialOfferShown;
        /// <summary>
        /// Views shown through ShowView and not yet hidden through HideView. ShowView checks
        /// Contains before adding, so a view is listed at most once. HideAll walks this list.
        /// </summary>
        private readonly List<IMenuView> enabledViews = new List<IMenuView>();
        /// <summary>
        /// Starts at -1, so the first VirtualGoodsInfo version seen (any non-negative value)
        /// triggers the refresh block in Update.
        /// </summary>
        private int lastVGoodsInfoVer = -1;

        /// <summary>
        /// Needs scene objects named MainCanvas, Reward_box and BackCanvas, plus a MenuCamera.
        /// GameObject.Find returns null when a name is absent, and the following member access then
        /// throws. Every view is created before any event is subscribed, because the handlers
        /// reference each other's views.
        /// </summary>
        internal MainMenuManager(ILobbyNetwork lobbyNetwork)
        {
            this.lobbyNetwork = lobbyNetwork;
            
            rockView = new RockView();
            customizationItems3d = new CustomizationItems3d.CustomizationItems3d(rockView);

            lobbyNetworkManager = new LobbyNetworkManager(lobbyNetwork);
            mainMenuAudioManager = new MainMenuAudioManager();
            
            // The canvas transform becomes the parent of almost every instantiated popup, so their
            // order among its children decides what draws on top.
            canvasTransform = GameObject.Find("MainCanvas").transform;
            canvas = canvasTransform.GetComponent<Canvas>();

            //UI Elements (windows, sceens, eg)
            
            energyDrinkPopup = UnityEngine.Object.Instantiate(Resources.Load<EnergyDrinkPopup>("Prefabs/UI/MainMenu/EnergyDrinkPopup"), canvasTransform);
            landingPlacePopup =
                UnityEngine.Object.Instantiate(Resources.Load<LandingPlacePopup>("Prefabs/UI/MainMenu/LandingPlacePopup"),
                    canvasTransform);
            matchResourcesResultPopup = UnityEngine.Object.Instantiate(Resources.Load<MatchResourcesResultPopup>("Prefabs/UI/MainMenu/MatchResourcesResultPopup"), canvasTransform);
            matchResourcesResultPopup.SetManager(this);
            purchaseResourcesPopup = UnityEngine.Object.Instantiate(
                Resources.Load<PurchaseResourcesView>("Prefabs/UI/MainMenu/PurchaseResourcesView"), canvasTransform);
            // Closing is routed through ProcessEscapeButton, so the popup goes away by the same
            // history-driven back step as the Escape key.
            purchaseResourcesPopup.OnCloseClick += ProcessEscapeButton;
            purchaseResourcesPopup.OnPurchaseClick += PurchaseResourcesPopup_OnPurchaseClick;

            resourceDetailsPopup = UnityEngine.Object.Instantiate(
                Resources.Load<ResourceDetailsView>("Prefabs/UI/MainMenu/ResourceDetailsView"), canvasTransform);
            resourceDetailsPopup.OnCloseClick += ProcessEscapeButton;
            resourceDetailsPopup.OnToSourceClick += ResourceDetailsPopup_OnToSourceClick;

            // Receives this manager; OnClickOffer later uses it to buy special offers.
            googlePurchaseManager = new GooglePurchaseManager(this);

            charCardsPopup = new CharacterCardsPopup(this);

            GameObject loadingScreenResource = Resources.Load<GameObject>("Prefabs/Loading/LoadingCanvas");
            // Instantiated without a parent, so it sits outside MainCanvas until Update destroys
            // it once connected.
            loadingScreen = UnityEngine.Object.Instantiate(loadingScreenResource);

            authorization = new Authorization(this);

            shop = new Shop(this);
            // Hides the freshly created shop. The shop is not yet in enabledViews, so the Remove
            // inside HideView changes nothing.
            HideView(shop);

            matchMaking = new MatchMaking(this);

            questCampaignWindow = UnityEngine.Object.Instantiate(
                Resources.Load<UI.QuestCampaign.QuestCampaignWindow>(
                    "Prefabs/UI/MainMenu/QuestCampaignWindow"),
                canvasTransform);
            
            charactersUpgradeScreen = UnityEngine.Object.Instantiate(
                Resources.Load<UI.CharacterCustomization.CharacterUpgrade.CharacterUpgradeScreen>(
                    "Prefabs/UI/MainMenu/UpgradeTree/CharacterUpgradeTree"),
                canvasTransform);

            headView = new HeadView(this);
            
            craftWindow = UnityEngine.Object.Instantiate(
                Resources.Load<UI.Craft.CraftWindow>(
                    "Prefabs/UI/MainMenu/CraftWindow"),
                canvasTransform);
            craftWindow.SetMenuManager(this);


            // The field first holds the prefab, then the next line replaces it with the instance
            // under the canvas.
            activateVIPOfferScreen = Resources.Load<UI.VIPItems.ActivateVIPOfferScreen>("Prefabs/UI/MainMenu/ActivateVIPOfferScreen");
            activateVIPOfferScreen = UnityEngine.Object.Instantiate(activateVIPOfferScreen, canvasTransform);

            worldMapView = new UI.WorldMap.WorldMapView(this);
            settings = new Settings(this);
            playerName = new PlayerName(this);
           
            specialOfferWindow = new SpecialOfferWindow(this);
            
            chestsView = new ChestsView(canvasTransform);
            matchResultView = new MatchResultView(this, canvasTransform);
            chestView = new ChestView(canvasTransform);
            rewardView = new RewardView(this, canvasTransform);
            tournamentView = new TournamentsView(canvasTransform);
            // The 3D chest comes from the scene by name rather than from a prefab; chest-opening
            // and reward code drive it through Show, Open and Hide.
            chest3d = GameObject.Find("Reward_box").GetComponent<ChestAnimController>();
            weeklyEventInfoWindow = new WeeklyEventInfoWindow(canvasTransform);
            newsWindow = new NewsWindow(canvasTransform);
            levelsMapWindow = new LevelsMapWindow(canvasTransform);
            background = GameObject.Find("BackCanvas").GetComponent<Background>();
            
            var characterData = lobbyNetwork.LocalProfile.curCharacterType;
            var characterSettings = MonoBehaviours.Settings.Instance.GetCharacterSettings(characterData);
            
            // FindObjectOfType returns the first active MenuCamera, which camera moves such as
            // LookAtChest and LookAtCharacter use.
            menuCam = UnityEngine.Object.FindObjectOfType<MenuCamera>();

            weeklyEventRewardWindow = new WeeklyEventRewardWindow(canvasTransform);
            var matchSearchingScreenPrefab = Resources.Load<MatchSearchingScreen>("Prefabs/UI/MainMenu/MatchSearching");
            matchSearchingScreen = UnityEngine.Object.Instantiate(matchSearchingScreenPrefab, canvasTransform);
            // The searching screen needs the manager reference before its events are subscribed
            // further down.
            matchSearchingScreen.Init(this);
            ratingWindow = new RatingWindow(canvasTransform);
            buttonsGroup = new ButtonsGroup(this, canvasTransform);
            questCampaignPreview = new QuestsPreviewView(this);
            characterStatusesView =
                UnityEngine.Object.Instantiate(Resources.Load<CharacterStatuses>("Prefabs/UI/MainMenu/CharStatuses"),
                    canvasTransform);
            characterStatusesView.SetCustomizationItemsView(customizationItems3d);

            customizationWindow =
                UnityEngine.Object.Instantiate(
                    Resources.Load<CustomizationWindow>("Prefabs/UI/MainMenu/CustomizationWindow"), canvasTransform);
            customizationWindow.SetMenuManager(this);

            skillUpgradePopup =
                UnityEngine.Object.Instantiate(
                    Resources.Load<SkillUpgradePopup>("Prefabs/UI/MainMenu/SkillUpgradeWindow"), canvasTransform);
            skillUpgradePopup.SetMenuManager(this);

            var messageWindowPrefab = Resources.Load<MessageWindow>("Prefabs/UI/MainMenu/MessageWindow");
            messageWindow = UnityEngine.Object.Instantiate(messageWindowPrefab, canvasTransform);
            // Gets the canvas GraphicRaycaster alongside lobbyNetwork, besides the canvas
            // transform used by most other views.
            waitingProfileScreen = new WaitingProfileScreen(lobbyNetwork, canvasTransform.GetComponent<GraphicRaycaster>());

            buttonsGroup.AddListener(ButtonTheme.Achievements,ShowAchievementsWindow);
            buttonsGroup.AddListener(ButtonTheme.Shop, ShopButtonClicked);   
            buttonsGroup.AddListener(ButtonTheme.Messages, ShowNewsWindow);
            buttonsGroup.AddListener(ButtonTheme.Characters, ShowCharCustomization);
            buttonsGroup.AddListener(ButtonTheme.Craft,ShowCraftWindow);
            // The World Map button opens the map with no character selected when at least two
            // characters have unlocked items. Otherwise it opens the map with the profile's
            // current character selected.
            buttonsGroup.AddListener(ButtonTheme.WorldMap,() =>
            {
                lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("OpenWorldMapClick"));
                // charsCount is the number of CharacterType values minus one, and the loop runs i
                // from 0 to charsCount inclusive. For an enum with 4 values this gives charsCount
                // 3 and visits 0, 1, 2 and 3, so every value is covered when the enum is numbered
                // 0..N-1.
                int charsCount = Enum.GetValues(typeof(CharacterType)).Length - 1;
                int receivedCharsCount = 0;
                
                for (int i = 0; i <= charsCount; i++)
                {
                    var type = (CharacterType) i;
                    var upgradeData = lobbyNetwork.LocalProfile.CharactersUpgradeData.GetCharacterData(type);
                    // A null upgrade entry or an empty unlockedItems list counts as a character
                    // the player has not received.
                    if (upgradeData != null && upgradeData.unlockedItems.Count > 0)
                    {
                        receivedCharsCount++;
                        // The loop stops as soon as the second received character is found. For
                        // example, with received characters at indices 0 and 2 it returns at i = 2
                        // without checking index 3.
                        if (receivedCharsCount > 1)
                        {
                            worldMapView.UnselectCharacter();
                            landingPlacePopup.UnselectCharacter();
                            ShowWorldMapView();
                            return;
                        }
                    }
                }

                ShowWorldMapView(lobbyNetwork.LocalProfile.curCharacterType);
            });
            buttonsGroup.AddSpecialOfferListener(ShowSpecialOfferWindow);

            // The Messages button marker mirrors whether the news window still has an unseen
            // screen. OnNewsScreenOpened refreshes it.
            buttonsGroup.SetLockedMarker(ButtonTheme.Messages, newsWindow.GetHasUnseenScreen());

            headView.OnSettingsClick += ShowSettings;
            headView.OnRatingBlockClick += ShowRatingScreen;
            headView.OnBackButtonClick += ProcessEscapeButton;
            headView.OnLevelBlockClick += ShowLevelsMap;
            // The VIP block opens the shop directly on the VIPItems category.
            headView.OnVIPBlockClick += () =>  ShowShop("VIPItems");

            characterStatusesView.OnGetRewardClick += ReceiveCharacterResources;
            characterStatusesView.OnFastTravelClick += ShowMatchResourcesPopup;
            characterStatusesView.OnEnergySliderClick += ShowEnergyDrinkPopup;
            characterStatusesView.OnToCustomizationClick += ShowCharCustomization;
            characterStatusesView.OnUnlockCharacterClick += OnUnlockCharacterClick;
            characterStatusesView.OnGetCharCardsClick += ShowCharCardsPopup;

            // Closing the speed-up popup returns to the main screen instead of stepping back in
            // the history, and logs an analytics event.
            matchResourcesResultPopup.OnCloseClick += () =>
            {
                ShowMainScreen();
                lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("CloseSpeedUpWindowClick"));
            };
            matchResourcesResultPopup.OnFastTravelClick += SpeedUpCharacter;
            matchResourcesResultPopup.OnResetEnergyClick += ShowEnergyDrinkPopup;
            charactersUpgradeScreen.OnUpgradeClick += UpgradeCharacter;
            charactersUpgradeScreen.OnGetCharCardsClicked += ShowCharCardsPopup;
            weeklyEventRewardWindow.OnButtonClick += ShowMainScreen;

            shop.OnBuyVGoodClick += BuyVGood;
            shop.OnUseEnergyDrinkClick += UseEnergyDrink;
            shop.OnShowEnergyDrinkAdsClick += ShowEnergyDrinkAdvertisement;
            
            newsManager = new NewsManager(this);
            questSmallWindow = new QuestSmallWindow(this);
            seasonSmallWindow = new SeasonSmallWindow(this);
            activityWindow = new ActivityWindow(this);
            achievementsWindow = new AchievementsWindow(this);
            questChestView = new QuestChestView(this);
            
            changeNameView = new ChangeNameView(this);
            advertisementErrorWindow = new AdvertisementErrorWindow(this);

            chestsView.OnSlotClick += OnChestSlotClick;
            weeklyEventInfoWindow.OnGetRewardButton += OnGetWeeklyEventReward;
            weeklyEventInfoWindow.OnInfoButton += ShowTournamentInfo;
            weeklyEventInfoWindow.OnEventTimerElapsed += OnWeeklyEventTimerElapsed;
            tournamentView.OnBackButtonClick += ShowMainScreen;
            matchResultView.OnContinueClick += OnMatchResultContinue;
            chestView.OnOpenForFreeClick += OnOpenChestFreeClick;
            chestView.OnOpenForGoldClick += OnOpenChestGoldClick;
            ratingWindow.OnBackButton += ShowMainScreen;
            ratingWindow.OnPositionsScreenEnabled += OnPositionsScreenEnabled;
            ratingWindow.OnRatingMapEnabled += OnRatingMapEnabled;
            matchSearchingScreen.OnCancelSearchingClick += CancelMatchSearching;
            levelsMapWindow.OnGetLevelRewardClick += GetLevelUpReward;
            
            Shader.SetGlobalVector("_Zone", new Vector4(0, 0, float.MaxValue, float.MaxValue));

            lobbyNetwork.OnWeeklyEventInfoUpdate += OnWeeklyEventInfoUpdate;
            lobbyNetwork.OnMatchResultReceived += OnMatchResultReceived;
            lobbyNetwork.OnChestSlotsUpdated += OnChestSlotsUpdate;
            lobbyNetwork.OnRatingSystemInfoUpdated += OnRatingSystemInfoUpdated;
            
            newsWindow.OnScreenLinkClick += OnNewsWindowLink;
            newsWindow.OnScreenOpened += OnNewsScreenOpened;

            landingPlacePopup.OnSkillEquipRequest += EquipPassiveSkill;
            landingPlacePopup.OnSkillPurchaseRequest += OnSkillPurchaseRequest;
            // Fast travel from the landing popup hides that popup first, then opens the
            // match-resources popup for the chosen character over the world map.
            landingPlacePopup.OnFastTravelClick += charType =>
            {
                HideView(landingPlacePopup);
                ShowMatchResourcesPopup(charType);
            };
            landingPlacePopup.OnReadyClick += LandingPlacePopup_OnReadyClick;
            landingPlacePopup.OnCharacterSelected += SetCurrentCharacter;
            landingPlacePopup.OnRestoreEnergyClick += ShowEnergyDrinkPopup;
            // HideView does not touch the history, so the close handler steps back in the history
            // explicitly.
            landingPlacePopup.OnCloseClick += () =>
            {
                HideView(landingPlacePopup);
                screensHystory.SetPrevScreen();
            };

            energyDrinkPopup.OnPurchaseClick += BuyVGood;
            energyDrinkPopup.OnUseClick += UseEnergyDrink;
            energyDrinkPopup.OnShowAdsClick += ShowEnergyDrinkAdvertisement;
            energyDrinkPopup.OnCloseClick += () =>
            {
                HideView(energyDrinkPopup);
                screensHystory.SetPrevScreen();
            };

            customizationWindow.OnItemEquipClick += OnSetCustomizationItemClick;
            customizationWindow.OnItemSelected += OnCustomizationItemSelected;
            customizationWindow.OnSkillEquipClick += CustomizationWindow_OnSkillEquipClick;
            customizationWindow.OnSpecializationEquip += CustomizationWindow_OnSpecializationEquip;
            customizationWindow.OnCharacterUpgradeClick += ShowCharacterUpgradeScreen;
            customizationWindow.OnGotoLevelRewardClick += ShowLevelsMap;
            customizationWindow.OnUnlockCharClick += OnUnlockCharacterClick;
            customizationWindow.OnSkillInfoClick += ShowSkillUpgradePopup;
            customizationWindow.OnGetCardsClicked += ShowCharCardsPopup;

            skillUpgradePopup.OnUpgradeSkill += OnUpgradeSkill;
            skillUpgradePopup.OnUpgradeSkillClose += ProcessEscapeButton;

            specialOfferWindow.OnClickOffer += OnClickOffer;

            questCampaignWindow.OnStartChapterClick += QuestCampaignWindow_OnStartChapterClick;
            questCampaignWindow.OnFinishChapterClick += QuestCampaignWindow_OnFinishChapterClick;
            questCampaignWindow.OnFinishQuestClick += QuestCampaignWindow_OnFinishQuestClick;

            // Cancel only hides the screen, but HideView still fires onActivateVIPOfferClosed.
            activateVIPOfferScreen.OnCancelClick += () => HideView(activateVIPOfferScreen);
            // OK activates the item the screen is currently showing, looked up by its name.
            activateVIPOfferScreen.OnOkClick += () => ActivateVIPItem(activateVIPOfferScreen.CurrentItem.Name);

            headView.Show();
            
            // When the profile already exists at construction, the weekly event, 3D characters,
            // rating block and tutorial are filled now. Otherwise Update's first-profile branch
            // fills the characters later.
            if (lobbyNetwork.ProfileReceived)
            {
                weeklyEventInfoWindow.UpdateInfo(lobbyNetwork.LocalProfile);
                SetCharacters3d();
                OnRatingSystemInfoUpdated();
                ProcessTutorial();
            }

            // OnChestSlotsUpdate returns without work while the slots array is still null.
            OnChestSlotsUpdate();

            var data = new AnalyticsData("MainMenuLoaded");
            lobbyNetwork.SendAnalyticsEvent(data);

            // Open commands map a MenuScreen to the method that rebuilds it when navigating back.
            // The Shop entry always reopens on the Silver category.
            screensHystory.AddOpenScreenCommand(MenuScreen.Main, ShowMainScreen);
            screensHystory.AddOpenScreenCommand(MenuScreen.WorldMap, ShowWorldMapView);
            screensHystory.AddOpenScreenCommand(MenuScreen.CharCustomization, ShowCharCustomization);
            screensHystory.AddOpenScreenCommand(MenuScreen.Rating, ShowRatingScreen);
            screensHystory.AddOpenScreenCommand(MenuScreen.LevelsMap, ShowLevelsMap);
            screensHystory.AddOpenScreenCommand(MenuScreen.Settings, ShowSettings);
            screensHystory.AddOpenScreenCommand(MenuScreen.WeeklyTournament, ShowTournamentInfo);
            screensHystory.AddOpenScreenCommand(MenuScreen.Shop, () => ShowShop("Silver"));
            screensHystory.AddOpenScreenCommand(MenuScreen.ActivityWindow, ShowActivityWindow);
            screensHystory.AddOpenScreenCommand(MenuScreen.AchievementsWindow, ShowAchievementsWindow);
            screensHystory.AddOpenScreenCommand(MenuScreen.QuestCampaignWindow, ShowQuestCampaignWindow);
            screensHystory.AddOpenScreenCommand(MenuScreen.CharacterUpgradeScreen, ShowCharacterUpgradeScreen);
            screensHystory.AddOpenScreenCommand(MenuScreen.LandingPlacePopup, ShowLandingPlacePopup);
            screensHystory.AddOpenScreenCommand(MenuScreen.EnergyDrinkPopup, ShowEnergyDrinkPopup);
            screensHystory.AddOpenScreenCommand(MenuScreen.CraftWindow, ShowCraftWindow);
            
            // Popups are registered with commands that only hide them, so the screen beneath stays
            // as it is.
            screensHystory.AddCloseScreenCommand(MenuScreen.ResourceDetailsPopup, () => HideView(resourceDetailsPopup));
            screensHystory.AddCloseScreenCommand(MenuScreen.PurchaseResourcesPopup, () => HideView(purchaseResourcesPopup));
            screensHystory.AddCloseScreenCommand(MenuScreen.SkillUpgradePopup, () => HideView(skillUpgradePopup));
            screensHystory.AddCloseScreenCommand(MenuScreen.CharCardsPopup, () => HideView(charCardsPopup));

            // A non-default match validation status from the previous game start shows the generic
            // error message. Otherwise a kicked-from-match message appears, but only when the
            // stored result's matchId equals the current MatchInfo's matchId.
            if (Main.MatchValidationStatus != Main.ValidatMatchStatus.Default)
            {
                ShowMatchStartErrorScreen();
            }
            else if (lobbyNetwork.MatchResultInfo != null && lobbyNetwork.MatchResultInfo.playerKicked && lobbyNetwork.MatchResultInfo.matchId == lobbyNetwork.MatchInfo.matchId)
            {
                // SetAsLastSibling moves the message window to the end of the canvas children, so
                // it renders above the other popups.
                messageWindow.transform.SetAsLastSibling();
                messageWindow
                    .SetMsgText(LocalizationManager.GetLocalizedValue("kickedFromMatchMessage"))
                    .SetBtnText(LocalizationManager.GetLocalizedValue("kickedFromMatchBtnText"))
                    .Show();
            }
        }

        /// <summary>
        /// Routes the resource popup's source link to the screen that yields that resource. Sources
        /// not listed do nothing.
        /// </summary>
        private void ResourceDetailsPopup_OnToSourceClick(VirtualGoodsResource source)
        {
            switch (source)
            {
                case VirtualGoodsResource.Season1:
                    ShowActivityWindow();
                    activityWindow.SetTab(ActivityWindow.TabType.Season);
                    break;
                case VirtualGoodsResource.Westpoint:
                    // The map is shown first because ShowLandingPlacePopup steps the history back
                    // when the world map is not visible. Location 1 is used for Westpoint and 2
                    // for Rockport.
                    ShowWorldMapView();
                    ShowLandingPlacePopup(1);
                    break;
                case VirtualGoodsResource.Rockport:
                    ShowWorldMapView();
                    ShowLandingPlacePopup(2);
                    break;
                case VirtualGoodsResource.Craft:
                    ShowCraftWindow();
                    // Preselects a recipe only when CraftRecipes has one for the resource
                    // currently displayed in the details popup; otherwise the craft window opens
                    // with no selection.
                    var recipe = lobbyNetwork.CraftRecipes.GetRecipe(resourceDetailsPopup.ResourceCurrent);
                    if (recipe != null)
                    {
                        craftWindow.SelectRecipe(recipe);
                    }
                    break;
            }
        }

        /// <summary>
        /// Buys every missing recipe resource with gold in a single request. If the popup's gold
        /// cost is above the profile's gold (for example cost 50 with 30 owned), it opens the Gold
        /// shop instead.
        /// </summary>
        private void PurchaseResourcesPopup_OnPurchaseClick()
        {
            if (purchaseResourcesPopup.CostResourcesToPurchase > lobbyNetwork.LocalProfile.gold)
            {
                ShowShop("Gold");
                return;
            }

            KeyValuePair<string, int>[] vgoods = purchaseResourcesPopup.ResourcesToPurchase;

            // A fresh lock object keys this request, so Unlock releases only this lock in the
            // LobbyRequest category.
            object lockObj = new object();
            ComponentLocker.LockerObservable.Lock(lockObj, UI.ComponentLocker.LockCategory.LobbyRequest);
            
            // The callback unlocks and steps back in the history whatever the result contains,
            // which closes the purchase popup through its registered close command.
            lobbyNetwork.BuyVirtualGoods(vgoods, "Gold", result =>
            {
                ComponentLocker.LockerObservable.Unlock(lockObj,  UI.ComponentLocker.LockCategory.LobbyRequest);
                ProcessEscapeButton();
            });
        }

        internal void ShowCharacterUpgradeScreen(string itemName)
        {
            ShowCharacterUpgradeScreen();

            // An empty or null item name just opens the screen with no item preselected.
            if (string.IsNullOrEmpty(itemName))
            {
                return;
            }

            charactersUpgradeScreen.SetSelectedItem(itemName);
        }

        /// <summary>
        /// Does nothing until the lobby has CharacterUpgradeInfo. The character comes from the
        /// customization window, not from the profile's current character.
        /// </summary>
        internal void ShowCharacterUpgradeScreen()
        {
            if (lobbyNetwork.CharacterUpgradeInfo == null)
            {
                return;
            }

            var charType = customizationWindow.CharacterType;

            // Every listed view and the 3D items are hidden before the upgrade data is set and the
            // screen is shown.
            HideAll();
            customizationItems3d.Hide();

            charactersUpgradeScreen.SetCharUpgradeData(charType, lobbyNetwork.LocalProfile.CharactersUpgradeData);
            charactersUpgradeScreen.SetCharacterUpgradeInfo(lobbyNetwork.CharacterUpgradeInfo);

            ShowView(charactersUpgradeScreen);
            
            screensHystory.SetCurScreen(MenuScreen.CharacterUpgradeScreen);
        }

        /// <summary>
        /// Fills the popup with the skill, the customization window's character and the current
        /// upgrade and virtual-goods data, then opens it.
        /// </summary>
        private void ShowSkillUpgradePopup(SkillInfo skillInfo)
        {
            skillUpgradePopup.SetSkillInfo(skillInfo, customizationWindow.CharacterType, lobbyNetwork.CharacterUpgradeInfo, lobbyNetwork.LocalProfile.CharactersUpgradeData, lobbyNetwork.VirtualGoodsInfo);
            ShowSkillUpgradePopup();
        }

        /// <summary>
        /// Closes the resource-details and purchase popups before showing the skill popup and
        /// marking it as the current screen.
        /// </summary>
        private void ShowSkillUpgradePopup()
        {
            HideView(resourceDetailsPopup);
            HideView(purchaseResourcesPopup);
            
            ShowView(skillUpgradePopup);
            screensHystory.SetCurScreen(MenuScreen.SkillUpgradePopup);
        }
        
        private void OnUpgradeSkill(CharacterType charType, string skillName)
        {
            lobbyNetwork.UpgradeSkill(charType, skillName);
        }

        private void CustomizationWindow_OnSkillEquipClick(SkillSlotInfo slotInfo, SkillInfo skillInfo)
        {
            // The equip request carries the slot's index and the specialization currently selected
            // in the customization window.
            lobbyNetwork.EquipSkill(customizationWindow.CharacterType, skillInfo.FullName, slotInfo.GetIndex(),customizationWindow.currentSpecialization);
        }

        private void CustomizationWindow_OnSpecializationEquip(CharacterType characterType, string specialization)
        {
            lobbyNetwork.EquipSpecializationRequest(characterType, specialization);
        }

        /// <summary>
        /// Unlocks a character by unlocking the first upgrade item its requirements list. With no
        /// such requirement it logs a warning and sends nothing.
        /// </summary>
        private void OnUnlockCharacterClick(CharacterType type)
        {
            var itemRequirements = lobbyNetwork.CharacterUpgradeInfo.GetFirstItemRequirements(type);
            if (itemRequirements == null)
            {
                Debug.LogWarning("Default item requirements for character type doesn't found! Character: " + type);
                return;
            }

            object lockObj = new object();
            ComponentLocker.LockerObservable.Lock(lockObj, UI.ComponentLocker.LockCategory.CharacterItemUnlock);
            
            // The CharacterItemUnlock lock stays in place until the server answers. The callback
            // then opens customization on that character and plays the unlock animation.
            lobbyNetwork.UnlockUpgradeItem(type, itemRequirements.name, () =>
            {
                 ComponentLocker.LockerObservable.Unlock(lockObj, UI.ComponentLocker.LockCategory.CharacterItemUnlock);
                 ShowCharCustomization(type);
                 customizationItems3d.PlayCharUnlock(type);
            });
        }

        private void UpgradeCharacter(CharacterType type, string vGoodName)
        {
            // No callback is passed, so no lock is taken and the UI is not switched afterwards.
            lobbyNetwork.UnlockUpgradeItem(type, vGoodName, null);
        }
        
        /// <summary>
        /// Steps the history back first, which closes the landing popup. characterData is indexed
        /// by the character type cast to int, so the array follows the enum order.
        /// </summary>
        private void LandingPlacePopup_OnReadyClick(int mapIndex)
        {
            screensHystory.SetPrevScreen();
            var characterData = lobbyNetwork.LocalProfile.characterData[(int)landingPlacePopup.GetCharacterType()];
            // Local UTC plus ServerTimeDiff approximates server time. With local time 12:00:00, a
            // diff of +30 s and a move finishing at 12:01:00, the character is still travelling
            // and no match starts.
            if (DateTime.UtcNow + lobbyNetwork.ServerTimeDiff < characterData.moveFinishTime)
            {
                return;
            }
            // Any in-progress matchmaking is cancelled before starting again. Play receives the
            // zero-based index, so mapIndex 2 becomes Play(1) while location keeps 2.
            CancelMatchSearching();
            matchMaking.Update();
            matchMaking.location = mapIndex;
            matchMaking.Play(mapIndex - 1);
            worldMapView.ProcessBattleMove(mapIndex);
        }

        private void ShowEnergyDrinkPopup(CharacterType charType)
        {
            energyDrinkPopup.SetCharType(charType);

            // When the shop is open, the main screen is restored first so the popup overlays the
            // main menu rather than the shop. The popup itself is shown without HideAll.
            if (shop.IsVisible)
            {
                ShowMainScreen();
            }
            
            ShowView(energyDrinkPopup);
            screensHystory.SetCurScreen(MenuScreen.EnergyDrinkPopup);
        }

        private void ShowEnergyDrinkPopup()
        {
            ShowEnergyDrinkPopup(lobbyNetwork.LocalProfile.curCharacterType);
        }

        private void UseEnergyDrink(VirtualGoodInfo obj)
        {
            object lockObj = new object();
            ComponentLocker.LockerObservable.Lock(lockObj, UI.ComponentLocker.LockCategory.CharacterEnergy);
            
            // Uses the character stored in the popup, which may differ from the profile's current
            // character. The CharacterEnergy lock lasts until the server replies.
            lobbyNetwork.UseEnergyDrink(energyDrinkPopup.GetCharType(), obj.name, (result) =>
            {
                ComponentLocker.LockerObservable.Unlock(lockObj, UI.ComponentLocker.LockCategory.CharacterEnergy);
            });
        }

        private void BuyVGood(VirtualGoodInfo item)
        {
            // Items whose info is not yet initialized are ignored.
            if (!item.initialized)
            {
                return;
            }

            // Gold is used whenever a hard-currency cost exists; otherwise Silver.
            string currencyType = "Silver";
            if (item.hardCurrencyCost > 0)
            {
                currencyType = "Gold";
            }

            // Each positive cost is checked against its balance, silver first. A shortage opens
            // that currency's shop; for example a soft cost of 100 with 80 silver opens Silver.
            if (item.softCurrencyCost > 0 && item.softCurrencyCost > lobbyNetwork.LocalProfile.silver)
            {
                ShowShop("Silver");
                return;
            }
            
            if (item.hardCurrencyCost > 0 && item.hardCurrencyCost > lobbyNetwork.LocalProfile.gold)
            {
                ShowShop("Gold");
                return;
            }
            
            // The lock key here is the manager itself rather than a fresh object, so all such
            // purchases share one key in the LobbyRequest category.
            ComponentLocker.LockerObservable.Lock(this, UI.ComponentLocker.LockCategory.LobbyRequest);

            lobbyNetwork.BuyGameSparksVirtualGood(item.name, currencyType,
                resp =>
                {
                    // Unlocks regardless of the response. Items whose name contains VIP
                    // additionally log a purchase event.
                    ComponentLocker.LockerObservable.Unlock(this, UI.ComponentLocker.LockCategory.LobbyRequest);
                    if (item.name.Contains("VIP"))
                    {
                        var data = new AnalyticsData("VIPItemBought")
                            .AddParam("ItemName", item.name);
                        lobbyNetwork.SendAnalyticsEvent(data);
                    }
                });
        }

        private void SpeedUpCharacter(CharacterType charType)
        {
            // Opening the map with a character also makes that character current. Fast-travel mode
            // is set before the request goes out.
            ShowWorldMapView(charType);
            worldMapView.SetFastTravelMode();
            
            object lockObj = new object();
            ComponentLocker.LockerObservable.Lock(lockObj, UI.ComponentLocker.LockCategory.LobbyRequest);
            lobbyNetwork.SpeedUpCharacterRequest(charType, finishMove =>
            {
                ComponentLocker.LockerObservable.Unlock(lockObj, UI.ComponentLocker.LockCategory.LobbyRequest);
            });

            // The analytics event is sent right after the request, not after its response.
            lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("SpeedUpCharacterClick").AddParam("characterType", charType.ToString()));
        }

        internal void ReceiveCharacterResources(CharacterType charType)
        {
            object lockObj = new object();
            ComponentLocker.LockerObservable.Lock(lockObj, UI.ComponentLocker.LockCategory.CharacterEnergy);
            
            lobbyNetwork.ReceiveCharacterResourcesRequest(charType, resp =>
            {
                ComponentLocker.LockerObservable.Unlock(lockObj, UI.ComponentLocker.LockCategory.CharacterEnergy);
                // An error or a response without a reward only releases the lock.
                if(resp.HasError || !resp.hasReward)
                    return;

                HideAll();
                headView.SetStateBack();
                customizationItems3d.Hide();
                rewardView.Init(resp.reward, false);
                // The continue handler clears itself after returning to the main screen, so a
                // later reuse of rewardView does not fire it again.
                rewardView.onContinueButtonClick = () =>
                {
                    ShowMainScreen();
                    rewardView.onContinueButtonClick = null;
                };
                            
                ShowView(rewardView);
            });

            lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("GetCharacterResourcesClick").AddParam("characterType", charType.ToString()));
        }

        private void QuestCampaignWindow_OnFinishQuestClick(ConfigEntity questConfig)
        {
            // Campaign and chapter ids are read when the click happens, before the asynchronous
            // request.
            string campaignId = questCampaignWindow.SelectedCampaign;
            string chapterId = questCampaignWindow.SelectedChapter;
            object lockObj = new object();
            ComponentLocker.LockerObservable.Lock(lockObj, UI.ComponentLocker.LockCategory.LobbyRequest);
            lobbyNetwork.FinishQuestCampaignEntity(questConfig.Id, campaignId, chapterId, resp =>
            {
                ComponentLocker.LockerObservable.Unlock(lockObj, UI.ComponentLocker.LockCategory.LobbyRequest);
                if (!resp.HasError)
                {
                    HideView(questCampaignWindow);
                    // The two flags passed here (true, false) differ from the chapter path (false,
                    // true) and the start path (false, false).
                    questCampaignWindow.SetConditions(resp.questConditions, true, false);
                    if (questConfig != null && questConfig.RewardInfo != null)
                    {
                        rewardView.Init(questConfig.RewardInfo, false);
                        // After the quest reward is dismissed, the quest campaign window reopens.
                        rewardView.onContinueButtonClick = () => ShowQuestCampaignWindow();
                        ShowView(rewardView);
                    }
                }
            });
        }

        private void QuestCampaignWindow_OnFinishChapterClick()
        {
            string campaignId = questCampaignWindow.SelectedCampaign;
            string chapterId = questCampaignWindow.SelectedChapter;
            object lockObj = new object();
            ComponentLocker.LockerObservable.Lock(lockObj, UI.ComponentLocker.LockCategory.LobbyRequest);
            // Finishing a chapter sends the chapter id as the entity id and a null chapter. The
            // reward is then looked up from QuestCampaignConfig by that chapter id.
            lobbyNetwork.FinishQuestCampaignEntity(chapterId, campaignId, null, resp =>
            {
                ComponentLocker.LockerObservable.Unlock(lockObj, UI.ComponentLocker.LockCategory.LobbyRequest);
                if (!resp.HasError)
                {
                    HideView(questCampaignWindow);
                    questCampaignWindow.SetConditions(resp.questConditions, false, true);
                    var chapterConfig = lobbyNetwork.QuestCampaignConfig.GetEntity(chapterId);
                    if (chapterConfig != null && chapterConfig.RewardInfo != null)
                    {
                        rewardView.Init(chapterConfig.RewardInfo, false);
                        rewardView.onContinueButtonClick = ShowQuestCampaignWindow;
                        ShowView(rewardView);
                    }
                }
            });
        }

        /// <summary>
        /// Starting a chapter only refreshes the window's conditions on success; no reward is
        /// shown.
        /// </summary>
        private void QuestCampaignWindow_OnStartChapterClick()
        {
            string campaignId = questCampaignWindow.SelectedCampaign;
            string chapterId = questCampaignWindow.SelectedChapter;
            object lockObj = new object();
            ComponentLocker.LockerObservable.Lock(lockObj, UI.ComponentLocker.LockCategory.LobbyRequest);
            lobbyNetwork.StartQuestCampaignChapter(chapterId, campaignId, resp =>
            {
                ComponentLocker.LockerObservable.Unlock(lockObj, UI.ComponentLocker.LockCategory.LobbyRequest);
                if (!resp.HasError)
                {
                    questCampaignWindow.SetConditions(resp.questConditions, false, false);
                }
            });
        }

        /// <summary>
        /// Resets initialScreenEnabled, so the next Update that has a profile opens this screen
        /// once.
        /// </summary>
        internal static void SetInitialScreen(MenuScreen screen)
        {
            initialScreenEnabled = false;
            initialScreen = screen;
        }

        private void EnableInitialScreen(MenuScreen screen)
        {
            // While the server state is invalid the flag stays false, so the call repeats on later
            // frames.
            if (!LobbyNetworkManager.ServerStateIsValid)
                return;
            
            switch (screen)
            {
                case MenuScreen.LevelsMap:
                    ShowLevelsMap();
                    break;
                case MenuScreen.WeeklyTournamentReward:
                    var lastEventInfo = lobbyNetwork.LocalProfile.lastWeeklyEventInfo;
                    // The reward screen opens only when the last weekly event has a non-zero id
                    // and its reward flag is set.
                    if (lastEventInfo.id != 0 && lastEventInfo.reward)
                    {
                        OnGetWeeklyEventReward();
                    }
                    break;
                case MenuScreen.SpecialOffer:
                    ShowSpecialOfferWindow();
                    break;
                case MenuScreen.Shop:
                    ShowShop("Silver");
                    break;
                case MenuScreen.ActivityWindow:
                    ShowActivityWindow();
                    break;
                case MenuScreen.WorldMap:
                    ShowWorldMapView();
                    break;
                case MenuScreen.AchievementsWindow:
                    ShowAchievementsWindow();
                    break;
                case MenuScreen.SkillsShop:
                    break;
                case MenuScreen.MatchResult:
                    break;
                case MenuScreen.LevelUp:
                    break;
                case MenuScreen.Reward:
                    break;
                case MenuScreen.ActivateVIPItemOffer:
                    break;
            }

            // The flag is set for every screen, including the cases that do nothing and any value
            // the switch does not list.
            initialScreenEnabled = true;
        }
        
        internal void Update()
        {
            // The play button refresh runs before the stopped check, so it keeps updating even
            // after Stop.
            matchSearchingScreen.SetPlayButtonInteractable(matchMaking.MatchMakingAllowed && lobbyNetwork.NetworkStatus == LobbyNetworkStatus.Connected && lobbyNetwork.IsAuthorized && lobbyNetwork.ProfileReceived);
            if (stopped)
                return;

            
            if (lobbyNetwork.ProfileReceived)
            {
                // Detects the first level-up. With prevLevel 1 and the profile now at level 2, the
                // rename prompt is queued for ShowMainScreen.
                if (prevLevel == 1 && lobbyNetwork.LocalProfile.LevelInfo.level > 1)
                    requiredShowChangeNameView = true;
                
                prevLevel = lobbyNetwork.LocalProfile.LevelInfo.level;
            }
            
            
            // While no purchase is reported in progress, the free access items are bought
            // automatically. The rating item comes at level 3 and higher, the weekly-event item at
            // level 4 and higher, at most one per frame, each followed by a profile refresh.
            if (!lobbyNetwork.GameSparksVirtualGoodBuyInprogress)
            {
                if (lobbyNetwork.LocalProfile.LevelInfo.level >= 3 && !lobbyNetwork.IsRatingAccessed)
                {
                    lobbyNetwork.BuyGameSparksVirtualGood(RatingSystemInfo.accessItemName, "Silver", resp => lobbyNetwork.UpdateProfile());
                }
                else if (lobbyNetwork.LocalProfile.LevelInfo.level >= 4 && !lobbyNetwork.IsWeeklyEventAccessed)
                {
                    lobbyNetwork.BuyGameSparksVirtualGood(WeeklyEventInfo.accessItemName, "Silver", resp => lobbyNetwork.UpdateProfile());
                }
            }
            

            // Editor-only shortcut: the B key loads the balance-test game and ends this frame's
            // work.
            if (UnityEngine.Application.isEditor && Input.GetKeyDown(KeyCode.B))
            {
                Main.LoadGame(Main.GameType.BalanceTest, 0);
                return;
            }

            lobbyNetworkManager.Update();

            // When the server state is invalid, everything below (authorization, matchmaking
            // states, view updates, input) is skipped for this frame.
            if (!LobbyNetworkManager.ServerStateIsValid)
                return;

            authorization.Update();

            if (lobbyNetwork.NetworkStatus == LobbyNetworkStatus.Connected)
            {
                // Compared with last frame's status, so the error message shows once per
                // transition to Failed.
                if (lobbyNetwork.MatchMakingStatus == MatchMakingStatus.Failed &&
                    lastMatchMakingStatus != MatchMakingStatus.Failed)
                {
                    ShowMatchStartErrorScreen();
                }

                lastMatchMakingStatus = lobbyNetwork.MatchMakingStatus;

                UnityEngine.Object.Destroy(loadingScreen);
                if (lobbyNetwork.IsAuthorized)
                {
                    // Maps matchmaking's fake state onto the searching screen. None resets a
                    // screen still marked Searching, returns the header and history to the world
                    // map, and refreshes the profile when no request is active or the last one
                    // failed.
                    if (matchMaking.State == MatchMaking.FakeState.None)
                    {
                        if (matchSearchingScreen.State == MatchSearchingScreen.ScreenState.Searching)
                        {
                            matchSearchingScreen.State = MatchSearchingScreen.ScreenState.Idle;
                            headView.Show();
                            screensHystory.SetCurScreen(MenuScreen.WorldMap);
                        }

                        if (lobbyNetwork.RequestingProfileStatus == RequestingProfileStatus.Inactive ||
                            lobbyNetwork.RequestingProfileStatus == RequestingProfileStatus.Failed)
                        {
                            lobbyNetwork.UpdateProfile();
                        }
                    }
                    else if (matchMaking.State == MatchMaking.FakeState.Search)
                    {
                        // Each branch switches the screen state once; later frames in the same
                        // state skip it because of the inequality check.
                        if (matchSearchingScreen.State != MatchSearchingScreen.ScreenState.Searching)
                        {
                            matchSearchingScreen.State = MatchSearchingScreen.ScreenState.Searching;
                            customizationItems3d.Hide();
                            customizationItems3d.Hide();
                            screensHystory.SetCurScreen(MenuScreen.MatchSearching);
                        }
                    }
                    else if (matchMaking.State == MatchMaking.FakeState.Found)
                    {
                        if (matchSearchingScreen.State != MatchSearchingScreen.ScreenState.MatchFound)
                        {
                            matchSearchingScreen.State = MatchSearchingScreen.ScreenState.MatchFound;
                            customizationItems3d.Hide();
                            customizationItems3d.Hide();
                        }
                    }
                    else
                    {
                        // For any other state, the screen is put in its success state and hidden.
                        // HideView on this screen also cancels matchmaking when the lobby reports
                        // it in progress.
                        matchSearchingScreen.SetSuccessState();
                        HideView(matchSearchingScreen);
                    }
                }
                else
                {
                    HideView(matchSearchingScreen);
                }
            }


            // Sent once per connection and authorization while Inactive. A null result resets the
            // state so the next frame asks again.
            if (randomNamesRequestState == RandomNameRequestState.Inactive &&
                lobbyNetwork.NetworkStatus == LobbyNetworkStatus.Connected && lobbyNetwork.IsAuthorized)
            {
                randomNamesRequestState = RandomNameRequestState.InProgress;

                lobbyNetwork.GetRandomNames(result =>
                {
                    if (result == null)
                    {
                        randomNamesRequestState = RandomNameRequestState.Inactive;
                        return;
                    }

                    randomNamesRequestState = RandomNameRequestState.Complete;
                    RandomUserGenerator.SetRandomNames(result);
                });
            }

            // Each view is ticked every frame after the network checks; their order is the order
            // shown here.
            worldMapView.Update();

            settings.Update();
            changeNameView.Update();
            matchMaking.Update();

            playerName.Update();
            headView.Update();
            shop.Update();
            chestsView.Update();
            newsManager.Update();
            chestView.Update();
            rewardView.Update();
            tournamentView.Update();
            matchResultView.Update();
            ratingWindow.Update();
            waitingProfileScreen.Update();
            weeklyEventRewardWindow.Update();
            customizationItems3d.Update();
            specialOfferWindow.Update();
            activityWindow.Update();
            questSmallWindow.Update();
            seasonSmallWindow.Update();
            achievementsWindow.Update();
            advertisementErrorWindow.Update();

            questCampaignPreview.Update();
            charCardsPopup.Update();

            // Below level 3 the button group receives the Unix epoch instead of the real creation
            // time.
            if (lobbyNetwork.LocalProfile.LevelInfo.level >= 3)
            {
                buttonsGroup.Update(playerCreationTime);
            }
            else
            {
                buttonsGroup.Update(new DateTime(1970,1,1));
            }
                
            weeklyEventInfoWindow.Update();
            
            BackType type;

            if (lobbyNetwork.ProfileReceived)
            {
                // One-time setup for the first frame with a profile. If there is no stored match
                // result, or the player was kicked, it shows the main screen; otherwise it shows
                // the match result.
                if (!profileReceived)
                {
                    lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("MainMenuBecameVisible"));

                    if (lobbyNetwork.MatchResultInfo == null || lobbyNetwork.MatchResultInfo.playerKicked)
                    {
                        ShowMainScreen();
                    }
                    else
                    {
                        OnMatchResultReceived();
                    }

                    SetCharacters3d();
                    characterStatusesView.SetCharactersUpgradeInfo(lobbyNetwork.CharacterUpgradeInfo);
                    profileReceived = true;
                    buttonsGroup.SetupButtons(lobbyNetwork.LocalProfile);
                }

                // The VIP block is rebuilt whenever the stored status info differs from the
                // profile's.
                if (headView.GetInitedVIPStatusInfo() != lobbyNetwork.LocalProfile.vipStatusInfo)
                {
                    headView.InitVIPStatusBlock(lobbyNetwork.LocalProfile.vipStatusInfo);
                }

                playerCreationTime = lobbyNetwork.PlayerCreationTime;

                SkillSet passiveSkillSet = lobbyNetwork.LocalProfile.passiveSkillSet;
                VirtualGoodsInfo vgInfo = lobbyNetwork.VirtualGoodsInfo;

                // When SetPassiveSkillSet returns true, the three skill icons duplicated on the
                // searching screen are rebuilt. They are found by child path, and a missing child
                // would throw on GetComponent.
                if (landingPlacePopup.SetPassiveSkillSet(lobbyNetwork.LocalProfile.passiveSkillSet))
                {
                    SkillSlot[] slots = new SkillSlot[]
                    {
                        matchSearchingScreen.transform.Find("SkillsDuplicate/SkillSlot1").GetComponent<SkillSlot>(),
                        matchSearchingScreen.transform.Find("SkillsDuplicate/SkillSlot2").GetComponent<SkillSlot>(),
                        matchSearchingScreen.transform.Find("SkillsDuplicate/SkillSlot3").GetComponent<SkillSlot>()
                    };

                    int slotNum = 0;

                    // Above level 1, all three slots take the skills at indices 0..2 and slotNum
                    // ends at 3. At level 1 every slot is hidden and slotNum stays 0, which also
                    // hides the label.
                    if (lobbyNetwork.LocalProfile.LevelInfo.level > 1)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            var skill = passiveSkillSet.GetSkill(i);

                            var slot = slots[slotNum++];
                            slot.SetSkill(skill);
                            slot.gameObject.SetActive(true);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < slots.Length; i++)
                        {
                            slots[i].gameObject.SetActive(false);
                        }
                    }
                    matchSearchingScreen.transform.Find("SkillsDuplicate/SkillsText").gameObject.SetActive(slotNum > 0);
                }

                // Level-dependent views are refreshed only when the profile's level version
                // changes, not every frame.
                if (lobbyNetwork.LocalProfile.LevelInfo.version != levelsMapWindow.ProfileLevelVersion)
                {
                    levelsMapWindow.Init(lobbyNetwork.LevelsInfo, lobbyNetwork.LocalProfile.LevelInfo,
                        lobbyNetwork.VirtualGoodsInfo);
                    headView.SetLevelBlock(lobbyNetwork.LevelsInfo, lobbyNetwork.LocalProfile.LevelInfo);
                    customizationWindow.SetProfileLevel(lobbyNetwork.LocalProfile.LevelInfo.level);
                    landingPlacePopup.SetSkillSetTutorialFrame(lobbyNetwork.LocalProfile.LevelInfo.level == 1);
                    IsSpecialOfferAvailable = lobbyNetwork.LocalProfile.LevelInfo.level >= 3;
                    buttonsGroup.SetupButtons(lobbyNetwork.LocalProfile);
                }

                vgInfo = lobbyNetwork.VirtualGoodsInfo;
                // Work tied to virtual goods runs only when their version changes: access flags,
                // detection of an owned special offer, and a refresh of the skill popup if it is
                // open.
                if (vgInfo.Version != lastVGoodsInfoVer)
                {
                    lastVGoodsInfoVer = vgInfo.Version;
                    vgInfo.GetVirtualGoodInfo(WeeklyEventInfo.accessItemName);
                    vgInfo.GetVirtualGoodInfo(RatingSystemInfo.accessItemName);

                    weeklyEventInfoWindow.TournamentAccessed = lobbyNetwork.IsWeeklyEventAccessed;
                    headView.RatingAccessed = lobbyNetwork.IsRatingAccessed;

                    if (!IsSpecialOfferPurchased)
                    {
                        VirtualGoodInfo offer_1 = lobbyNetwork.VirtualGoodsInfo.GetVirtualGoodInfo("special_offer_1");
                        VirtualGoodInfo offer_2 = lobbyNetwork.VirtualGoodsInfo.GetVirtualGoodInfo("special_offer_2");
                        VirtualGoodInfo offer_3 = lobbyNetwork.VirtualGoodsInfo.GetVirtualGoodInfo("special_offer_3");

                        // Owning any one of the three offers marks the special offer as purchased.
                        if ((offer_1.initialized && offer_1.possessionAmount > 0) ||
                            (offer_2.initialized && offer_2.possessionAmount > 0) ||
                            (offer_3.initialized && offer_3.possessionAmount > 0))
                        {
                            IsSpecialOfferPurchased = true;
                        }
                    }
                    
                    if (skillUpgradePopup.IsVisible)
                    {
                        skillUpgradePopup.RefreshSkillInfo(lobbyNetwork.CharacterUpgradeInfo, lobbyNetwork.LocalProfile.CharactersUpgradeData, lobbyNetwork.VirtualGoodsInfo);
                    }
                }

                // Rebuilds the 3D characters when characterData is a new array or the earliest
                // pending move has finished. It resets the timer to MaxValue first;
                // SetCharacters3d then recomputes it, but only runs in multiple-characters mode.
                if ((lobbyNetwork.LocalProfile.characterData != lastCharacteData) ||
                    (DateTime.UtcNow > nextCharactersUpdateTime))
                {
                    lastCharacteData = lobbyNetwork.LocalProfile.characterData;
                    nextCharactersUpdateTime = DateTime.MaxValue;
                    if (customizationItems3d.MultipleCharactersMode)
                    {
                        SetCharacters3d();
                    }
                }

                if (!initialScreenEnabled)
                    EnableInitialScreen(initialScreen);

                // These setters run on every frame that has a profile, so the popups always hold
                // the latest profile data.
                questCampaignWindow.SetSessionNum(lobbyNetwork.SessionNum);
                questCampaignWindow.SetConfig(lobbyNetwork.QuestCampaignConfig);
                questCampaignWindow.SetConditions(lobbyNetwork.LocalProfile.QuestCampaignConditions, false, false);
                energyDrinkPopup.SetAdsRewardAvailableTime(lobbyNetwork.LocalProfile.EnergyDrinkAdsAvailableTime);
                energyDrinkPopup.SetCharacterData(lobbyNetwork.LocalProfile.characterData);
                energyDrinkPopup.SetVirtualGoods(lobbyNetwork.VirtualGoodsInfo);
                landingPlacePopup.SetCharacterData(lobbyNetwork.LocalProfile.characterData);
            }
            
            // Runs every frame, even without a profile, so the tutorial overlay appears as soon as
            // the current screen qualifies.
            ProcessTutorial(); 

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                ProcessEscapeButton();
            }

            // The background switches variant depending on whether the 3D customization items are
            // enabled.
            type = customizationItems3d.IsEnabled ? BackType.Character : BackType.NoCharacter;

            background.SetType(type);

            // Fluent setters refresh the character status panel every frame, including whether the
            // camera is currently looking at its target.
            characterStatusesView.SetCharactersData(lobbyNetwork.LocalProfile.characterData)
                .SetVirtualGoodsInfo(lobbyNetwork.VirtualGoodsInfo)
                .SetCharactersUpgradeData(lobbyNetwork.LocalProfile.CharactersUpgradeData)
                .SetCamLookingAtTarget(menuCam.IsLookingAtTarget);
            customizationWindow.SetCharacterUpgradeData(lobbyNetwork.LocalProfile.CharactersUpgradeData);
            customizationWindow.SetCustomizationInfo(lobbyNetwork.LocalProfile.customizationInfo);
            customizationWindow.SetVirtualGoods(lobbyNetwork.VirtualGoodsInfo);
            charactersUpgradeScreen.SetCharUpgradeData(lobbyNetwork.LocalProfile.CharactersUpgradeData);
            charactersUpgradeScreen.SetVirtualGoods(lobbyNetwork.VirtualGoodsInfo);
        }
        


        /// <summary>
        /// Detaches many of the handlers wired in the constructor, clears the reward continue
        /// handler and releases every component lock. It then sets stopped, after which Update only
        /// refreshes the play button.
        /// </summary>
        internal void Stop()
        {
            lobbyNetworkManager.HideWindow();

            chestsView.OnSlotClick -= OnChestSlotClick;
            chestView.OnOpenForFreeClick -= OnOpenChestFreeClick;
            chestView.OnOpenForGoldClick -= OnOpenChestGoldClick;
            weeklyEventInfoWindow.OnGetRewardButton -= OnGetWeeklyEventReward;
            weeklyEventInfoWindow.OnInfoButton -= ShowTournamentInfo;
            weeklyEventInfoWindow.OnEventTimerElapsed -= OnWeeklyEventTimerElapsed;
            tournamentView.OnBackButtonClick -= ShowMainScreen;
            matchResultView.OnContinueClick -= OnMatchResultContinue;
            lobbyNetwork.OnWeeklyEventInfoUpdate -= OnWeeklyEventInfoUpdate;
            lobbyNetwork.OnMatchResultReceived -= OnMatchResultReceived;
            lobbyNetwork.OnChestSlotsUpdated -= OnChestSlotsUpdate;
            lobbyNetwork.OnRatingSystemInfoUpdated -= OnRatingSystemInfoUpdated;

            rewardView.onContinueButtonClick = null;
            headView.OnSettingsClick -= ShowSettings;
            headView.OnRatingBlockClick -= ShowRatingScreen;
            headView.OnBackButtonClick -= ProcessEscapeButton;
            headView.OnLevelBlockClick -= ShowLevelsMap;
            buttonsGroup.RemoveListener(ButtonTheme.Shop, ShopButtonClicked);
            buttonsGroup.RemoveListener(ButtonTheme.Messages, ShowNewsWindow);
            buttonsGroup.RemoveListener(ButtonTheme.Characters, ShowCharCustomization);
            buttonsGroup.RemoveSpecialOfferListener(ShowSpecialOfferWindow);
            ratingWindow.OnBackButton -= ShowMainScreen;
            ratingWindow.OnPositionsScreenEnabled -= OnPositionsScreenEnabled;
            ratingWindow.OnRatingMapEnabled -= OnRatingMapEnabled;
            newsWindow.OnScreenLinkClick -= OnNewsWindowLink;
            newsWindow.OnScreenOpened -= OnNewsScreenOpened;
            
            customizationWindow.OnItemEquipClick -= OnSetCustomizationItemClick;
            customizationWindow.OnItemSelected -= OnCustomizationItemSelected;
            customizationWindow.OnSkillEquipClick -= CustomizationWindow_OnSkillEquipClick;
            customizationWindow.OnSpecializationEquip -= CustomizationWindow_OnSpecializationEquip;
            customizationWindow.OnCharacterUpgradeClick -= ShowCharacterUpgradeScreen;
            customizationWindow.OnGotoLevelRewardClick -= ShowLevelsMap;
            customizationWindow.OnUnlockCharClick -= OnUnlockCharacterClick;
            customizationWindow.OnSkillInfoClick -= ShowSkillUpgradePopup;

            skillUpgradePopup.OnUpgradeSkill -= OnUpgradeSkill;
            skillUpgradePopup.OnUpgradeSkillClose -= ProcessEscapeButton;
            matchSearchingScreen.OnCancelSearchingClick -= CancelMatchSearching;
            
            levelsMapWindow.OnGetLevelRewardClick -= lobbyNetwork.GetLevelUpReward;

            landingPlacePopup.OnSkillEquipRequest -= EquipPassiveSkill;
            landingPlacePopup.OnSkillPurchaseRequest -= OnSkillPurchaseRequest;
            specialOfferWindow.OnClickOffer -= OnClickOffer;
            
            weeklyEventRewardWindow.OnButtonClick -= ShowMainScreen;

            questCampaignWindow.OnStartChapterClick -= QuestCampaignWindow_OnStartChapterClick;
            questCampaignWindow.OnFinishChapterClick -= QuestCampaignWindow_OnFinishChapterClick;
            questCampaignWindow.OnFinishQuestClick -= QuestCampaignWindow_OnFinishQuestClick;

            // UnlockAll drops any lock still held by a pending request whose callback has not run.
            ComponentLocker.LockerObservable.UnlockAll();
            stopped = true;
        }

        private void OnWeeklyEventInfoUpdate()
        {
            var profile = lobbyNetwork.LocalProfile;
            weeklyEventInfoWindow.UpdateInfo(profile);
        }

        private void OnMatchResultReceived()
        {
            // Cash animation is turned off before the early-return checks; OnMatchResultContinue
            // turns it back on.
            headView.EnableCashAnimation(false);
            var result = lobbyNetwork.MatchResultInfo;
            var profileLevel = lobbyNetwork.LocalProfile.LevelInfo;
            var levelInfo = lobbyNetwork.LevelsInfo;
            var charType = lobbyNetwork.LocalProfile.curCharacterType;

            // No result is shown for level 0 or below, for a missing result, or when the player
            // was kicked.
            if (profileLevel.level < 1 || result == null || result.playerKicked)
                return;

            matchSearchingScreen.SetOpenButtonActive(false);
            HideAll();
            customizationItems3d.Hide();

            bool hasVIP = lobbyNetwork.LocalProfile.vipStatusInfo.IsVIPStatusActive;
            matchResultView.Init(charType, result, profileLevel, levelInfo, hasVIP);
            ShowView(matchResultView);
            lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("MatchResultViewShow"));

            // Marking MatchResult lets ProcessEscapeButton press the result's continue button
            // instead of stepping back.
            screensHystory.SetCurScreen(MenuScreen.MatchResult);
        }

        private void OnChestSlotsUpdate()
        {
            var slotsInfo = lobbyNetwork.LocalProfile.ChestSlotsInfo.Slots;
            if (slotsInfo == null)
                return;

            chestsView.Init(slotsInfo);
        }


        private void OnGetWeeklyEventReward()
        {
            var weeklyEventInfo = lobbyNetwork.LocalProfile.lastWeeklyEventInfo;
            // A weekly event id of 0 throws.
            if (weeklyEventInfo.id == 0)
            {
                throw new Exception("Try get weekly event reward with id 0");
            }
            // First throws InvalidOperationException when no participant is the local player.
            var rank = weeklyEventInfo.participants.First(participant => participant.isLocalPlayer).rank;

            // Picks the reward tier with the smallest placeRequirement that is still at or above
            // the player's rank, starting from an int.MaxValue sentinel. For rank 7 and tiers 3,
            // 10 and 50 it picks 10.
            WeeklyEventReward reward = new WeeklyEventReward() {placeRequirement = int.MaxValue};
            var rewards = weeklyEventInfo.rewardsInfo;
            foreach (var weeklyEventReward in rewards)
            {
                if (weeklyEventReward.placeRequirement >= rank && reward.placeRequirement > weeklyEventReward.placeRequirement)
                {
                    reward = weeklyEventReward;
                }
            }

            // When the reward flag is off or no tier matched (the sentinel survived), the player
            // is signed up for the next event instead. An error in that response throws inside the
            // callback.
            if (!weeklyEventInfo.reward || reward.placeRequirement == int.MaxValue)
            {
                lobbyNetwork.WeeklyEventSignUpRequest(resp =>
                {
                    if (resp.HasError)
                    {
                        throw new Exception(resp.error);
                    }
                });
                return;
            }

            HideAll();
            // The reward window is filled from the locally chosen tier before the reward request
            // is sent, so it does not wait for the server.
            weeklyEventRewardWindow.Init(rank, weeklyEventInfo.totalPlayers, reward);
            matchSearchingScreen.SetOpenButtonActive(false);
            ShowView(weeklyEventRewardWindow);
            screensHystory.SetCurScreen(MenuScreen.WeeklyTournamentReward);
            customizationItems3d.Hide();
            customizationItems3d.Show();

            lobbyNetwork.GetWeeklyEventRewardRequest(response =>
            {
                if (response.HasError)
                {
                    throw new Exception(response.error);
                }
            });

            var data = new AnalyticsData("GetWeeklyEventRewardRequest");
            lobbyNetwork.SendAnalyticsEvent(data);
        }

        private void EquipPassiveSkill(Network.Lobby.Skills.Skill skill, int slot)
        {
            // Equips at the given slot without a callback, so nothing is locked and nothing
            // happens after the reply; the analytics event follows immediately.
            lobbyNetwork.SetSkillSlot(skill, slot, null);
            var data = new AnalyticsData("SkillEquipRequest")
                .AddParam("skillName", skill.Code.ToString())
                .AddParam("slotNum", slot.ToString());

            lobbyNetwork.SendAnalyticsEvent(data);
        }

        internal void OnSkillPurchaseRequest(Network.Lobby.Skills.Skill skill, int slot)
        {
            // Not enough silver for the skill's cost opens the Silver shop and sends no request.
            if (lobbyNetwork.LocalProfile.silver < skill.cost)
            {
                ShowShop("Silver");
                return;
            }

            lobbyNetwork.SkillPurchaseRequest(skill, slot);
            var data = new AnalyticsData("SkillPurchaseRequest")
                .AddParam("name", skill.Name);

            lobbyNetwork.SendAnalyticsEvent(data);
        }

        /// <summary>
        /// Toggles an active skill. An equipped skill is sent with slot -1; otherwise it goes to
        /// the first empty of the three active slots, and slot -1 is sent when all three are taken.
        /// </summary>
        private void OnSkillEquipRequest(Network.Lobby.Skills.Skill skill)
        {
            var data = new AnalyticsData("SkillEquipRequest")
                .AddParam("skillName", skill.Code.ToString());
            lobbyNetwork.SendAnalyticsEvent(data);
            if (skill.isEquipped)
            {
                lobbyNetwork.SetSkillSlot(skill, -1, null);
                return;
            }

            for (int i = 0; i < 3; i++)
            {
                if (lobbyNetwork.LocalProfile.activeSkillSet.GetSkill(i) == null)
                {
                    lobbyNetwork.SetSkillSlot(skill, i, null);
                    return;
                }
            }

            lobbyNetwork.SetSkillSlot(skill, -1, null);
        }

        private void OnSkillUnequipRequest(int slot)
        {
            // Sends a null skill for the slot.
            lobbyNetwork.SetSkillSlot(null, slot, null);
        }

        private void OnChestSlotClick(int slotNum)
        {
            var chestInfo = lobbyNetwork.LocalProfile.ChestSlotsInfo.Slots[slotNum];
            // Clicking an empty chest slot does nothing.
            if (chestInfo.IsEmpty) return;
            chestView.Init(chestInfo, false);
            HideAll();
            chestView.HeaderOnly = false;
            ShowView(chestView);
            matchSearchingScreen.SetOpenButtonActive(false);
            // The 2D chest view, the 3D chest and the camera move to the chest together, while the
            // 3D character items are hidden.
            chest3d.Show();
            menuCam.LookAtChest();
            customizationItems3d.Hide();
            customizationItems3d.Hide();
            var data = new AnalyticsData("ChestSlotClick")
                .AddParam("slotNum", slotNum);
            lobbyNetwork.SendAnalyticsEvent(data);
        }

        private bool HasAvailableTutorLevelReward()
        {
            // True only when the first available level reward is level 2.
            return lobbyNetwork.LocalProfile.LevelInfo.availableLevelRewards != null &&
                   lobbyNetwork.LocalProfile.LevelInfo.availableLevelRewards.Length != 0 &&
                   lobbyNetwork.LocalProfile.LevelInfo.availableLevelRewards[0] == 2;
        }

        private void ProcessTutorial()
        {
            bool tutorHasReward = HasAvailableTutorLevelReward();

            // At most one overlay exists at a time. On the main screen the TutorMaskLevel prefab
            // is used; with the levels map visible, the award prefab is used.
            if (tutorialFrame == null)
            {
                if (tutorHasReward)
                {
                    if (screensHystory.GetCurScreen() == MenuScreen.Main)
                    {
                        GameObject tutorPrefab =
                            Resources.Load<GameObject>("Prefabs/UI/MainMenu/Tutor/TutorMaskLevel");
                        tutorialFrame = UnityEngine.Object.Instantiate(tutorPrefab, this.canvasTransform);
                        // With alphaHitTestMinimumThreshold at 0.5, the overlay image catches
                        // clicks only where its alpha is at least 0.5, so its transparent area
                        // lets clicks reach the UI underneath.
                        tutorialFrame.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;
                    }
                    else if (levelsMapWindow.IsVisible)
                    {
                        var tutorPrefab = Resources.Load<GameObject>("Prefabs/UI/MainMenu/Tutor/TutorMaskLevelAward");
                        tutorialFrame = UnityEngine.Object.Instantiate(tutorPrefab, this.canvasTransform);
                        tutorialFrame.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;
                    }
                }
            }
        }

        /// <summary>
        /// Shows a chest bought outside the slots by wrapping it in a new slot info whose endTime
        /// is the current local time, then uses the same chest presentation as OnChestSlotClick.
        /// </summary>
        public void ShowBoughtChest(ChestInfo chestInfo)
        {
            ChestSlotInfo chestSlotInfo = new ChestSlotInfo();
            chestSlotInfo.chest = chestInfo;
            chestSlotInfo.endTime = DateTime.Now;
            chestView.HeaderOnly = false;
            chestView.Init(chestSlotInfo, false);
            HideAll();
            ShowView(chestView);
            matchSearchingScreen.SetOpenButtonActive(false);
            chest3d.Show();
            menuCam.LookAtChest();
            customizationItems3d.Hide();
            customizationItems3d.Hide();
        }

        private void OnMatchResultContinue()
        {
            headView.EnableCashAnimation(true);
            HideView(matchResultView);
            lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("MatchResultViewHide"));

            var chest = lobbyNetwork.MatchResultInfo.chest;
            // Claims the character's currency resources without a callback, so nothing waits for
            // the reply.
            lobbyNetwork.ReceiveCharacterCurrencyResources(false, null);
            screensHystory.SetCurScreen(MenuScreen.Main);

            var charData = lobbyNetwork.LocalProfile.characterData[(int)lobbyNetwork.MatchResultInfo.charType];
            // A VIP player whose character is still travelling (server-adjusted time before
            // moveFinishTime) is sped up automatically. Everyone else gets the match-resources
            // popup.
            if (lobbyNetwork.LocalProfile.vipStatusInfo.IsVIPStatusActive && charData != null &&
                DateTime.UtcNow + lobbyNetwork.ServerTimeDiff < charData.moveFinishTime)
            {
                SpeedUpCharacter(lobbyNetwork.MatchResultInfo.charType);
                return;
            }

            ShowMatchResourcesPopup(lobbyNetwork.MatchResultInfo.charType);
        }

        public void ShowMatchResourcesPopup(CharacterType charType)
        {
            // The popup is shown on top of the world map, which this call makes current first.
            ShowWorldMapView();
            matchResourcesResultPopup.SetCharType(charType);
            ShowView(matchResourcesResultPopup);
            screensHystory.SetCurScreen(MenuScreen.MatchResourcesResultPopup);
        }

        private void OnOpenChestGoldClick(ChestSlotInfo slotInfo)
        {
            OnOpenChestClick(slotInfo, true);
            var data = new AnalyticsData("OpenChestForGoldRequest");
            lobbyNetwork.SendAnalyticsEvent(data);
        }

        private void OnOpenChestFreeClick(ChestSlotInfo slotInfo)
        {
            // A zero cracking cost opens the chest for free; any other cost closes the chest view
            // instead.
            if (slotInfo.GetCrackingCost() == 0)
            {
                OnOpenChestClick(slotInfo, false);
                var data = new AnalyticsData("OpenChestFreeRequest");
                lobbyNetwork.SendAnalyticsEvent(data);
            }
            else
            {
                HideChestView();
            }
        }

        private void OnOpenChestClick(ChestSlotInfo slotInfo, bool forcibly)
        {
            // A cracking time of -1 skips both the gold check and the open request, and the chest
            // animation plays straight away.
            if (slotInfo.chest.crackingTime != -1)
            {
                // If the cost is above the player's gold, the Gold shop opens. The 3D chest is
                // hidden with a callback that shows the characters again, and the camera returns
                // to them.
                if (slotInfo.GetCrackingCost() > lobbyNetwork.LocalProfile.gold)
                {
                    ShowShop("Gold");
                    chest3d.Hide(customizationItems3d.Show);
                    menuCam.LookAtCharacter(false, new Vector3());
                    return;
                }

                // The response only produces log entries. The reward shown below comes from the
                // slot's local data, not from the response.
                lobbyNetwork.OpenChestRequest(slotInfo.SlotNum, forcibly, resp =>
                {
                    if (resp.status == OpenChestResponse.Status.NotEnoughGold)
                    {
                        Debug.Log("Not enough gold");
                    }
                    else if (resp.status == OpenChestResponse.Status.ConcurrentAccessError)
                    {
                        Debug.LogWarning("Concurrent access detected");
                    }
                    else if (resp.status == OpenChestResponse.Status.UnknownError)
                    {
                        Debug.LogError(resp.error);
                    }
                });
            }

            HideView(chestView);
            rewardView.onContinueButtonClick = HideRewardView;
            // The reward is initialised as predicted (true) and shown when the 3D chest's open
            // animation calls back.
            rewardView.Init(slotInfo.chest.reward, true);

            var settings =
                MonoBehaviours.Settings.Instance.GetCharacterSettings(lobbyNetwork.LocalProfile.curCharacterType);
            chest3d.Open(() => ShowView(rewardView));
        }

        internal void ShowAdsReward(RewardInfo rewardInfo, bool predictedReward)
        {
            // The shop is hidden by a direct call rather than through HideView, so it stays in
            // enabledViews.
            shop.Hide();
            rewardView.onContinueButtonClick = HideRewardView;
            rewardView.Init(rewardInfo, predictedReward);
            ShowView(rewardView);
            headView.SetStateBack();
        }

        internal void ShowQuestChestReward(string chestName, RewardInfo rewardInfo)
        {
            activityWindow.Hide();
            questChestView.ShowReward(chestName, rewardInfo);
        }

        internal void ShowQuestChestRewardUi(RewardInfo rewardInfo, bool predictedReward)
        {
            // Continuing from a quest chest reward returns to the activity window on its Quest
            // tab.
            rewardView.onContinueButtonClick = () =>
            {
                questChestView.Hide();
                activityWindow.SetTab(ActivityWindow.TabType.Quest);
                ShowActivityWindow();
            };
            rewardView.Init(rewardInfo, predictedReward);
            ShowView(rewardView);
            headView.SetStateBack();
        }

        /// <summary>
        /// Same as the quest chest path, but it first hides every listed view and returns to the
        /// Season tab.
        /// </summary>
        internal void ShowSeasonRewardView(RewardInfo rewardInfo, bool predicted)
        {
            HideAll();
            rewardView.onContinueButtonClick = () =>
            {
                questChestView.Hide();
                activityWindow.SetTab(ActivityWindow.TabType.Season);
                ShowActivityWindow();
            };
            rewardView.Init(rewardInfo, predicted);
            ShowView(rewardView);
            headView.SetStateBack();
        }

        internal void ShowAchievementReward(RewardInfo rewardInfo, bool predicted)
        {
            achievementsWindow.Hide();
            // Continuing returns to the achievements window.
            rewardView.onContinueButtonClick = ShowAchievementsWindow;
            rewardView.Init(rewardInfo, predicted);
            ShowView(rewardView);
            headView.SetStateBack();
        }

        /// <summary>
        /// Central show path: it shows the view, records it in enabledViews once and destroys any
        /// tutorial overlay. When the view is rewardView, it marks Reward as the current screen.
        /// </summary>
        private void ShowView(IMenuView view)
        {
            view.Show();
            if (!enabledViews.Contains(view))
            {
                enabledViews.Add(view);
            }

            if (tutorialFrame != null)
            {
                UnityEngine.Object.Destroy(tutorialFrame);
                tutorialFrame = null;
            }

            if (view == rewardView)
            {
                screensHystory.SetCurScreen(MenuScreen.Reward);
            }
        }

        /// <summary>
        /// Central hide path. Hiding the searching screen also cancels in-progress matchmaking, and
        /// hiding the VIP offer runs onActivateVIPOfferClosed.
        /// </summary>
        private void HideView(IMenuView view)
        {
            view.Hide();
            enabledViews.Remove(view);
            if (view == matchSearchingScreen)
            {
                CancelMatchSearching();
            }
            else if (view == activateVIPOfferScreen)
            {
                onActivateVIPOfferClosed?.Invoke();
            }

            
        }

        /// <summary>
        /// Hides every view in enabledViews except those in ignoreList. The quest chest view and
        /// settings are hidden directly each time.
        /// </summary>
        internal void HideAll(params IMenuView[] ignoreList)
        {
            questChestView.Hide();
            settings.Hide();

            for (var i = 0; i < enabledViews.Count; i++)
            {
                IMenuView enabledView = enabledViews[i];
                bool canHide = true;
                foreach (var view in ignoreList)
                {
                    if (view == enabledView)
                    {
                        canHide = false;
                        break;
                    }
                }

                if (canHide)
                {
                    HideView(enabledView);
                    // HideView removes the entry, so i steps back to reread the same index. With
                    // [A, B, C] and B ignored, A is hidden at 0, B is kept at 0, C is hidden at 1,
                    // and the list ends as [B].
                    --i;
                }
            }
        }

        /// <summary>
        /// Static access to the shared history, so other classes can mark the current screen.
        /// </summary>
        internal static void SetCurScreen(MenuScreen screen)
        {
            screensHystory.SetCurScreen(screen);
        }

        internal void ShowShop(string category)
        {
            settings.Show();
            // The shop is kept in the ignore list, so a shop already open is not hidden and shown
            // again.
            HideAll(shop);
            ShowView(shop);
            matchSearchingScreen.SetOpenButtonActive(false);

            // Only these named categories refill the shop. Any other string, such as the Chest
            // passed by ShowShopChests, leaves its contents as they were.
            if (category.Equals("VIPItems"))
            {
                shop.FillVirtualCategory(category);
            }
            else if (category == "SeasonTier")
            {
                shop.FillSeasonTierCategory();
            }
            else if (category == "Silver")
            {
                shop.FillCategory("Silver");
            }
            else if (category == "Gold")
            {
                shop.FillCategory("Gold");
            }
            else if (category == "EnergyDrinkItems")
            {
                shop.FillVirtualCategory("EnergyDrinkItems");
            }
            else if (category == "CharacterCards")
            {
                shop.FillVirtualCategory("CharacterCards");
            }

            headView.SetStateBack();

            customizationItems3d.Hide();

            screensHystory.SetCurScreen(MenuScreen.Shop);
        }

        internal void ShowWorldMapView(CharacterType currentCharacter)
        {
            ShowWorldMapView();
            SetCurrentCharacter(currentCharacter);
        }

        /// <summary>
        /// Sets the current character on the lobby, the map and the landing popup, then rebuilds
        /// the 3D characters to match.
        /// </summary>
        private void SetCurrentCharacter(CharacterType currentCharacter)
        {
            lobbyNetwork.SetCharacterType(currentCharacter);
            worldMapView.SetCurrentCharacter(currentCharacter);
            landingPlacePopup.SetCharacterType(currentCharacter);
            SetCharacters3d();
        }

        internal void ShowWorldMapView()
        {
            HideAll(worldMapView);
            ShowView(worldMapView);
            matchSearchingScreen.SetOpenButtonActive(false);
            headView.SetStateBack();
            customizationItems3d.Hide();

            screensHystory.SetCurScreen(MenuScreen.WorldMap);
        }
        
        internal void ShowActivityWindow()
        {
            // Below level 3 the activity window is refused: the main screen returns with a
            // not-available notice.
            if (lobbyNetwork.LocalProfile.LevelInfo.level < 3)
            {
                ShowMainScreen();
                questSmallWindow.ShowNotAvailablePopup();
                return;
            }

            HideAll(activityWindow);
            ShowView(activityWindow);
            matchSearchingScreen.SetOpenButtonActive(false);
            headView.SetStateBack();
            customizationItems3d.Hide();

            screensHystory.SetCurScreen(MenuScreen.ActivityWindow);
        }

        /// <summary>
        /// Keeps activityWindow in the ignore list while showing achievementsWindow.
        /// </summary>
        internal void ShowAchievementsWindow()
        {
            HideAll(activityWindow);
            ShowView(achievementsWindow);
            matchSearchingScreen.SetOpenButtonActive(false);
            headView.SetStateBack();
            customizationItems3d.Hide();

            screensHystory.SetCurScreen(MenuScreen.AchievementsWindow);
        }

        internal void HideShop()
        {
            ShowMainScreen();
        }

        /// <summary>
        /// Returns to the main screen, moves the camera back to the characters and hides the 3D
        /// chest, showing the characters once the chest is gone.
        /// </summary>
        private void HideChestView()
        {
            ShowMainScreen();
            menuCam.LookAtCharacter(false, new Vector3());
            chest3d.Hide(customizationItems3d.Show);
        }

        /// <summary>
        /// Same steps as HideChestView, in a different order: camera and chest first, then the main
        /// screen.
        /// </summary>
        private void HideRewardView()
        {
            menuCam.LookAtCharacter(false, new Vector3());
            chest3d.Hide(customizationItems3d.Show);
            ShowMainScreen();
        }

        internal void ProcessEscapeButton()
        {
            // Back input is ignored while a tutorial overlay exists (a destroyed
            // UnityEngine.Object also tests false), before the network exists, or before the
            // profile arrives.
            if (tutorialFrame || lobbyNetwork == null || !lobbyNetwork.ProfileReceived)
            {
                return;
            }
            
            // скрыть меню уже готового спецпредложения
            if (specialOfferWindow.IsVisible)
            {
                var data = new AnalyticsData("HideSpecialOfferWindow");
                lobbyNetwork.SendAnalyticsEvent(data);
            }
            
            var curScreen = screensHystory.GetCurScreen();
            // On the match result screen, Back presses the result's continue button instead of
            // stepping back through the history.
            if (curScreen is MenuScreen.MatchResult)
            {
                matchResultView.PressContinueButton(true);
            }
            else
            {
                screensHystory.SetPrevScreen();
            }
        }
        
        private void ShowTournamentInfo()
        {
            // Any exception while building the tournament view logs a warning, returns to the main
            // screen and signs up for the weekly event. On a successful sign-up it tries again.
            try
            {
                HideAll();
                var weeklyEventInfo = lobbyNetwork.LocalProfile.curWeeklyEventInfo;
                var ratingInfo = lobbyNetwork.LocalProfile.ratingSystemInfo;
                tournamentView.Init(weeklyEventInfo, ratingInfo);
                ShowView(tournamentView);
                matchSearchingScreen.SetOpenButtonActive(false);
                headView.SetStateBack();
                customizationItems3d.Hide();
                var data = new AnalyticsData("ShowTournamentInfoClick");
                lobbyNetwork.SendAnalyticsEvent(data);

                screensHystory.SetCurScreen(MenuScreen.WeeklyTournament);
            }
            catch (Exception e)
            {
                Debug.LogWarning("Failed to show Tournaments info, msg: " + e.Message);
                ShowMainScreen();
                
                lobbyNetwork.WeeklyEventSignUpRequest(r =>
                {
                    if (!r.HasError)
                    {
                        ShowTournamentInfo();
                    }
                });
            }
        }

        //main menu hide others
        private void ShowMainScreen()
        {
            // Main is recorded first, so the offers below that return early still leave the
            // history on the main screen.
            screensHystory.SetCurScreen(MenuScreen.Main);
            VIPStatusItem vipItem;

            // The special offer opens automatically only once per manager, after a match result
            // exists, after more than 2 played matches, and within 7 days of account creation
            // (local DateTime.Now).
            if (!specialOfferShown &&
                lobbyNetwork.MatchResultInfo != null && 
                lobbyNetwork.PlayedMatchCount > 2 && 
                DateTime.Now - lobbyNetwork.PlayerCreationTime < TimeSpan.FromDays(7))
            {
                int spOfferFreq = GetSpecialOfferFrequency();

                // With the defaults (last shown at match 1, frequency 2), it first fires at 3
                // played matches because 1 + 2 <= 3. Each purchase raises the frequency and pushes
                // the next showing later.
                if (GetSpecialOfferShownMatchNum() + spOfferFreq <= lobbyNetwork.PlayedMatchCount)
                {
                    ShowSpecialOfferWindow();
                    specialOfferShown = true;
                    return;
                }
            }
            
            // CheckActivateVIPOffer can only succeed while the shop is visible. Closing the offer
            // calls ShowMainScreen again.
            if (CheckActivateVIPOffer(out vipItem))
            {
                onActivateVIPOfferClosed = ShowMainScreen;
                ShowActivateVIPOffer(vipItem);
                screensHystory.SetCurScreen(MenuScreen.ActivateVIPItemOffer);
                return;
            }

            menuCam.LookAtCharacter(false, new Vector3());
            // The main-screen widgets are kept in the ignore list, so they stay shown while
            // everything else is hidden.
            HideAll(weeklyEventInfoWindow, chestsView, newsManager, questSmallWindow, buttonsGroup,
                characterStatusesView);
            ShowView(weeklyEventInfoWindow);
            ShowView(chestsView);
            ShowView(newsManager);
            ShowView(questSmallWindow);
            ShowView(seasonSmallWindow);
            ShowView(buttonsGroup);
            ShowView(questCampaignPreview);
            ShowView(characterStatusesView);
            questChestView.Hide();
            if (chest3d.IsVisible)
            {
                chest3d.Hide(null);
            }

            // The 3D characters come back and the open-match button is enabled. Any in-progress
            // matchmaking is cancelled before the characters are rebuilt for the main screen.
            customizationItems3d.Show();
            matchSearchingScreen.SetOpenButtonActive(true);
            headView.SetStateMain();
            background.SetBlackRectOpacity(0);
            CancelMatchSearching();
            SetCharacters3d();
            customizationItems3d.SetMatchmakingEnabled(false);
            ProcessTutorial();
            
            if (!tutorialFrame)
                headView.TryShowLastSkippedVIPTooltip();

            // The first rename prompt waits until no tutorial overlay exists and no level-2 reward
            // is pending. The flag is then cleared, and the prompt appears only if the player has
            // never changed their name.
            if (requiredShowChangeNameView && tutorialFrame == null && !HasAvailableTutorLevelReward())
            {
                requiredShowChangeNameView = false;

                if(lobbyNetwork.LocalProfile.countOfChangedNames == 0)
                    changeNameView.ShowAsFirst();
            }
        }

        private void OnWeeklyEventTimerElapsed()
        {
            // The weekly event info is refreshed only while a current event exists (non-zero id).
            if (lobbyNetwork.LocalProfile.curWeeklyEventInfo.id != 0)
            {
                lobbyNetwork.UpdateWeeklyEventInfo();
            }
        }

        private void ShowShopChests()
        {
            ShowShop("Chest");
        }

        private void OnRatingSystemInfoUpdated()
        {
            var details = lobbyNetwork.LocalProfile.ratingSystemInfo.GetUserRatingDetails();
            var score = lobbyNetwork.LocalProfile.ratingSystemInfo.score;

            // The score is cast to int for the header, dropping any fractional part.
            headView.SetRatingBlock(details.currentRankNum, details.currentLeagueNum, (int)score);
            ratingWindow.Init(lobbyNetwork.LocalProfile.ratingSystemInfo);
        }

        private void ShowRatingScreen()
        {
            // Does nothing until rating info exists.
            if (lobbyNetwork.LocalProfile.ratingSystemInfo == null)
                return;
        
            // Rating is set as current before the VIP check, so when the offer is shown the
            // history still points at Rating and closing the offer reopens this screen.
            screensHystory.SetCurScreen(MenuScreen.Rating);
            VIPStatusItem item;

            if (CheckActivateVIPOffer(out item))
            {
                onActivateVIPOfferClosed = ShowRatingScreen;
                ShowActivateVIPOffer(item);
                return;
            }

            customizationItems3d.Hide();
            HideAll(ratingWindow);
            matchSearchingScreen.SetOpenButtonActive(false);
            headView.SetStateBack();
            ShowView(ratingWindow);
        }

        public void OpenNewsScreen(NewsScreenTheme theme)
        {
            // Selects the news screen before opening the window.
            newsWindow.SetScreen(theme);
            ShowNewsWindow();
        }

        void ShowNewsWindow()
        {
            matchSearchingScreen.SetOpenButtonActive(false);
            HideAll(newsWindow);
            headView.SetStateBack();
            ShowView(newsWindow);
            customizationItems3d.Hide();
        }
        
        void OnNewsWindowLink(NewsScreenTheme theme)
        {
            // Only the rating link opens another screen. NewSession just shows the 3D characters,
            // and the remaining themes do nothing.
            switch (theme)
            {
                case NewsScreenTheme.RatingSystem:
                    ShowRatingScreen();
                    break;
                case NewsScreenTheme.NewSession:
                    var charType = lobbyNetwork.LocalProfile.curCharacterType;
                    customizationItems3d.Show();
                    break;
                case NewsScreenTheme.News:
                case NewsScreenTheme.NewCharacters:
                case NewsScreenTheme.FastLoading:
                    break;
            }
        }

        private void OnNewsScreenOpened(NewsScreenTheme theme)
        {
            newsManager.Refresh();
            buttonsGroup.SetLockedMarker(ButtonTheme.Messages, newsWindow.GetHasUnseenScreen());
            // newsId is the theme's enum ordinal plus one, so the first theme is reported as 1.
            var data = new AnalyticsData("uiNews")
                .AddParam("newsId", ((int)theme + 1))
                .AddParam("newsName", theme.ToString());
            lobbyNetwork.SendAnalyticsEvent(data);
        }

        private void ShopButtonClicked()
        {
            // Picks the first tab worth showing. Silver opens once the ad reward delay has passed
            // since the last ad reward; otherwise energy drinks open when their ad is available;
            // otherwise Gold. With a one-hour delay and the last ad reward at 10:00 UTC, Silver
            // opens from 11:00.
            if (lobbyNetwork.LocalProfile.advertisementRewardReceiveDatetime + Shop.AdvertisementReceiveDelay <
                DateTime.UtcNow)
            {
                ShowShop("Silver");
            }
            else if (lobbyNetwork.LocalProfile.EnergyDrinkAdsAvailableTime < DateTime.UtcNow)
            {
                ShowShop("EnergyDrinkItems");
            }
            else ShowShop("Gold");
        }

        public bool GetNewsScreenSeen(NewsScreenTheme theme)
        {
            return newsWindow.GetScreenSeen(theme);
        }

        public void OnRatingMapEnabled()
        {
            var data = new AnalyticsData("uiRatingMap");
            lobbyNetwork.SendAnalyticsEvent(data);
        }

        public void OnPositionsScreenEnabled(Rank rank)
        {
            var data = new AnalyticsData("uiRatingPosition").AddParam("page", rank.ToString());
            lobbyNetwork.SendAnalyticsEvent(data);
        }
        
        private void ShowCharCustomization(CharacterType type)
        {
            // Points the customization window at the chosen character before the common path runs.
            customizationWindow.SetCharacterUpgradeInfo(lobbyNetwork.CharacterUpgradeInfo);
            customizationWindow.SetCharacter(type);
            ShowCharCustomization();
        }

        private void ShowCharCustomization()
        {
            // Does nothing until CharacterUpgradeInfo exists.
            if (lobbyNetwork.CharacterUpgradeInfo == null)
            {
                return;
            }

            customizationWindow.SetCharacterUpgradeInfo(lobbyNetwork.CharacterUpgradeInfo);
            var currentCharacterType = lobbyNetwork.LocalProfile.curCharacterType;
            matchSearchingScreen.SetOpenButtonActive(false);
            // Dims the background to half opacity. The camera moves to the customization angle and
            // the 3D view switches to a single character.
            background.SetBlackRectOpacity(0.5f);
            HideAll(customizationWindow);
            headView.SetStateBack();
            ShowView(customizationWindow);
            menuCam.LookAtCharacter(true, MonoBehaviours.Settings.Instance.cameraSettings.charCustomization);
            customizationItems3d.Show();
            customizationItems3d.MultipleCharactersMode = false;
            screensHystory.SetCurScreen(MenuScreen.CharCustomization);
        }

        private void OnSetCustomizationItemClick(ItemData itemData)
        {
            var charType = customizationWindow.CharacterType;

            // A null or destroyed item (the UnityEngine.Object bool test) returns early, as do a
            // missing network or missing goods info.
            if (!itemData || lobbyNetwork == null || lobbyNetwork.VirtualGoodsInfo == null) return;

            var vGoodInfo = lobbyNetwork.VirtualGoodsInfo.GetVirtualGoodInfo(itemData.name);

            // Default items and owned items are equipped directly.
            if (itemData.isDefault || vGoodInfo.possessionAmount > 0)
            {
                lobbyNetwork.SetCharCustomizationItem(charType, itemData, null);
            }
            else
            {
                if (lobbyNetwork.LocalProfile != null)
                {
                    // If silver is short of the item's soft cost, the window is hidden, put into
                    // tree mode and the Silver shop opens. Otherwise the item is bought with
                    // silver and equipped once the purchase succeeds.
                    if (lobbyNetwork.LocalProfile.silver < vGoodInfo.softCurrencyCost)
                    {
                        HideView(customizationWindow);
                        customizationWindow.isInTreeMode = true;
                        ShowShop("Silver");
                    }
                    else
                    {
                        lobbyNetwork.BuyGameSparksVirtualGood(itemData.name, "Silver",
                            resp =>
                            {
                                if (!resp.HasError)
                                {
                                    lobbyNetwork.SetCharCustomizationItem(charType, itemData, null);
                                }
                            });
                    }
                }
            }
        }

        private void OnCustomizationItemSelected(ItemData itemData)
        {
            if (!itemData)
                return;

            VirtualGoodInfo vGoodInfo = lobbyNetwork.VirtualGoodsInfo.GetVirtualGoodInfo(itemData.name);

            var type = customizationItems3d.CharacterType;

            // For skins, the character's current specialization skin is applied first, falling
            // back to the specialization's default skin when none is stored, and marked
            // interactable. The selected item is then previewed on top of it.
            if (itemData.type == ItemType.Skin)
            {
                string spec = lobbyNetwork.LocalProfile.CharactersUpgradeData.GetCharacterData(type).specialization;
                string skin = lobbyNetwork.LocalProfile.CharactersUpgradeData.GetCharacterData(type).specializationDict[spec].skin;
                ItemData selectedSkin = null;

                if (string.IsNullOrEmpty(skin))
                {
                    //set default skin for spec
                    selectedSkin = CustomizationItemsInfo.GetDefaultSkinForSpecialization(spec);
                }
                else
                {
                    selectedSkin = CustomizationItemsInfo.GetItem(type, ItemType.Skin, skin);
                }

                customizationItems3d.SetItem(selectedSkin, true);
            }

            // Selectable when the item is not marked coming soon and is either default or owned.
            bool interactable =
                !itemData.isComingSoon &&
                (itemData.isDefault || vGoodInfo.possessionAmount != 0);

            if (itemData.type == ItemType.Skin)
            {
                SkinItemData skinData = itemData as SkinItemData;
                if (lobbyNetwork.LocalProfile.CharactersUpgradeData != null)
                {
                    // Skins also require an unlocked item, on the item's first character type,
                    // whose name starts with the skin's specializationName. For example, a
                    // specializationName of X needs some unlocked item named X followed by
                    // anything.
                    interactable &= lobbyNetwork.LocalProfile.CharactersUpgradeData
                                        .GetCharacterData(itemData.characterTypes[0]).unlockedItems
                                        .Count(s => s.StartsWith(skinData.specializationName)) > 0;
                }
            }

            customizationItems3d.SetItem(itemData, interactable);
        }

        internal void ShowMatchPreviewScreen(int location)
        {
            // A running fake search is cancelled before the preview replaces it.
            if (matchMaking.State == MatchMaking.FakeState.Search)
            {
                CancelMatchSearching();
            }

            matchMaking.location = location;
            HideAll(matchSearchingScreen);

            CharacterType currentCharacterType = lobbyNetwork.LocalProfile.curCharacterType;
            var upgradeData = lobbyNetwork.LocalProfile.CharactersUpgradeData;
            string currentSpec = lobbyNetwork.LocalProfile.CharactersUpgradeData.GetCharacterData(currentCharacterType).specialization;
            string currentSkin = lobbyNetwork.LocalProfile.CharactersUpgradeData.GetCharacterData(currentCharacterType).specializationDict[currentSpec].skin;
            SkinItemData skinInfo = null;
            customizationItems3d.SetMatchmakingEnabled(true);

            // Resolves the skin shown on the searching screen the same way as the customization
            // preview: the stored specialization skin, or the specialization's default.
            if (string.IsNullOrEmpty(currentSkin))
            {
                skinInfo = CustomizationItemsInfo.GetDefaultSkinForSpecialization(currentSpec);
            }
            else
            {
                skinInfo = CustomizationItemsInfo.GetItem(currentCharacterType, ItemType.Skin, currentSkin) as SkinItemData;
            }
            
            matchSearchingScreen.SetSkinInfo(skinInfo, currentCharacterType, upgradeData);
            ShowView(matchSearchingScreen);
            headView.SetStateBack();
            customizationItems3d.Show();
            // The camera moves to the match-searching angle, with the character visible and
            // matchmaking mode enabled on the 3D items.
            menuCam.LookAtCharacter(true, MonoBehaviours.Settings.Instance.cameraSettings.matchSearching);
            lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("ShowMatchSearchingScreen"));
            ProcessTutorial();

            screensHystory.SetCurScreen(MenuScreen.MatchStartPreview);
        }

        private void CancelMatchSearching()
        {
            // Only an InProgress status is cancelled, so callers can invoke this in any state.
            if (lobbyNetwork.MatchMakingStatus == MatchMakingStatus.InProgress)
            {
                lobbyNetwork.CancelMatchMaking();
            }
        }

        internal void ShowSpecialOfferWindow()
        {
            if (!lobbyNetwork.ProfileReceived) return;

            // Records the played-match count at this showing under the profile-specific key.
            // ShowMainScreen adds the frequency to it to decide the next automatic showing.
            UnityEngine.PlayerPrefs.SetInt(specialOfferShownMatchNum + lobbyNetwork.LocalProfile.id,
                lobbyNetwork.PlayedMatchCount);
            matchSearchingScreen.SetOpenButtonActive(false);
            HideAll(specialOfferWindow);
            customizationItems3d.Hide();
            headView.SetStateBack();
            ShowView(specialOfferWindow);

            screensHystory.SetCurScreen(MenuScreen.SpecialOffer);

            var data = new AnalyticsData("ShowSpecialOfferWindow");
            lobbyNetwork.SendAnalyticsEvent(data);
        }

        private void ShowLevelsMap(int level)
        {
            if (!lobbyNetwork.ProfileReceived)
                return;

            // Unity names instantiated objects with a (Clone) suffix, so this checks that the
            // active overlay came from the TutorMaskLevel prefab loaded in ProcessTutorial.
            bool isTutorial = tutorialFrame != null && tutorialFrame.gameObject.activeSelf &&
                              tutorialFrame.name.Equals("TutorMaskLevel(Clone)");

            screensHystory.SetCurScreen(MenuScreen.LevelsMap);
            VIPStatusItem item;

            if (CheckActivateVIPOffer(out item))
            {
                // Closing the VIP offer reopens the levels map with the same target level.
                onActivateVIPOfferClosed = () => ShowLevelsMap(level);
                ShowActivateVIPOffer(item);
                return;
            }

            matchSearchingScreen.SetOpenButtonActive(false);
            HideAll(levelsMapWindow);
            customizationItems3d.Hide();
            headView.SetStateBack();
            // The parameterless overload passes -1 as the target level.
            levelsMapWindow.TargetLevel = level;
            ShowView(levelsMapWindow);

            lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("ShowLevelsMap").AddParam("isTutorial", isTutorial));
        }

        private void ShowLevelsMap()
        {
            ShowLevelsMap(-1);
        }

        private void GetLevelUpReward(int level)
        {
            // Only levels from 2 up to LevelsInfo.MaxLevel are accepted; anything else sends
            // nothing.
            if (level < 2 || level > lobbyNetwork.LevelsInfo.MaxLevel)
                return;

            bool isTutorial = tutorialFrame != null && tutorialFrame.gameObject.activeSelf;
            lobbyNetwork.SendAnalyticsEvent(new AnalyticsData("GetLevelUpRewardClick").AddParam("isTutorial", isTutorial));

            // The reward view is built locally from the level config right after the request, as a
            // predicted reward, without waiting for the server.
            lobbyNetwork.GetLevelUpReward(level);
            var levelUpInfo = lobbyNetwork.LevelsInfo.GetLevelInfo(level);
            
            RewardInfo rewardInfo = new RewardInfo()
            {
                currencies = levelUpInfo.currenciesReward,
                VGoods = levelUpInfo.vGoodsReward,
                reason = "levelUp" + level
            };
            
            for (int i = 0; i < rewardInfo.VGoods.Length; i++)
            {
                RewardInfo.VirtualGood good = rewardInfo.VGoods[i];
                if (good.name.EndsWith("Parachute") || good.name.EndsWith("Skin"))
                {
                    VirtualGoodInfo vgInfo = lobbyNetwork.VirtualGoodsInfo.GetVirtualGoodInfo(good.name);
                    //if already have this item
                    if (vgInfo.initialized && vgInfo.possessionAmount > 1)
                    {
                        rewardInfo.VGoods[i].quantity = -1;
                    }
                }
            }
            
            rewardView.Init(rewardInfo, true);
            // Continue returns to the levels map by default. Goods granting rating access,
            // weekly-event access or a skin redirect it, and the last matching good in the list
            // wins.
            rewardView.onContinueButtonClick = ShowLevelsMap;
            UpdateVIPRewardMarker(rewardInfo);
            foreach (var vGood in levelUpInfo.vGoodsReward)
            {
                if (vGood.name == RatingSystemInfo.accessItemName)
                {
                    rewardView.onContinueButtonClick = ShowRatingScreen;
                }
                else if (vGood.name == WeeklyEventInfo.accessItemName)
                {
                    rewardView.onContinueButtonClick = ShowTournamentInfo;
                }
                else if (vGood.name.Contains("Skin"))
                {
                    rewardView.onContinueButtonClick = ShowCharCustomization;
                }
            }

            HideAll(rewardView);
            ShowView(rewardView);
            headView.SetStateBack();
        }

        private void ShowSettings()
        {
            settings.Show();
            // Settings open over the current views while the history is set to Main.
            screensHystory.SetCurScreen(MenuScreen.Main);
        }

        void ShowMatchStartErrorScreen()
        {
            // Brings the message window in front of the other canvas children before filling and
            // showing it.
            messageWindow.transform.SetAsLastSibling();
            messageWindow
                .SetMsgText(LocalizationManager.GetLocalizedValue("errorScreenText"))
                .SetBtnText(LocalizationManager.GetLocalizedValue("errorScreenButtonText"))
                .Show();
        }

        private void OnClickOffer(string name, int compensation, RewardInfo reward)
        {
            // The purchase result is a bool, and the reward is passed on as not predicted.
            googlePurchaseManager.BuyProduct(name, compensation, res => OnSpecialOfferBuyResult(name, res, reward, false));
        }

        private void OnSpecialOfferBuyResult(string name, bool result, RewardInfo reward, bool predicted)
        {
            Debug.Log("Special offer BUY: " + result);
            int spOfferfreqConstr = 0;
            // Frequency increments per offer: special_offer_1 adds 1, special_offer_2 adds 2,
            // special_offer_3 adds 4, and any other name adds 0.
            switch (name)
            {
                case "special_offer_1":
                    spOfferfreqConstr = 1;
                    break;
                case "special_offer_2":
                    spOfferfreqConstr = 2;
                    break;
                case "special_offer_3":
                    spOfferfreqConstr = 4;
                    break;
            }


            // A failed purchase only logs. A successful one shows the reward, sets the VIP marker
            // and raises the stored frequency; starting from the default 2, buying special_offer_3
            // stores 6.
            if (result)
            {
                var data = new AnalyticsData("SpecialOfferBuy");
                data.Params.Add("name", name);
                lobbyNetwork.SendAnalyticsEvent(data);

                HideAll(rewardView);
                rewardView.Init(reward, predicted);
                rewardView.onContinueButtonClick = ShowMainScreen;
                ShowView(rewardView);
                headView.SetStateBack();

                UpdateVIPRewardMarker(reward);

                UnityEngine.PlayerPrefs.SetInt(specialOfferFrequencyKey + lobbyNetwork.LocalProfile.id,
                    GetSpecialOfferFrequency() + spOfferfreqConstr);
            }
        }

        private bool CheckActivateVIPOffer(out VIPStatusItem availableItem)
        {
            availableItem = new VIPStatusItem();
            // The offer is considered only while the shop is visible, the player has no active VIP
            // status, the offer screen is closed and at least one second has passed since its
            // ClosedTime.
            if (!shop.IsVisible || lobbyNetwork.LocalProfile.vipStatusInfo.IsVIPStatusActive ||
                activateVIPOfferScreen.IsVisible || Time.time - activateVIPOfferScreen.ClosedTime < 1)
            {
                return false;
            }

            // Scans VIP items from the highest index down to 0 and returns the first one the
            // player owns. With 3 items it checks 2, 1 and then 0.
            for (var i = VIPStatusInfo.VIPItemsCount - 1; i > -1; i--)
            {
                var vipItem = VIPStatusInfo.GetVIPItem(i);
                if (lobbyNetwork.VirtualGoodsInfo.GetVirtualGoodInfo(vipItem.Name).possessionAmount > 0)
                {
                    availableItem = vipItem;
                    return true;
                }
            }

            return false;
        }

        private void ShowActivateVIPOffer(VIPStatusItem item)
        {
            activateVIPOfferScreen.SetItem(item);
            // Both the shop and the offer screen are kept in the ignore list, so the offer appears
            // over the shop.
            HideAll(shop, activateVIPOfferScreen);
            ShowView(activateVIPOfferScreen);
            screensHystory.SetCurScreen(MenuScreen.ActivateVIPItemOffer);
        }

        public void ActivateVIPItem(string name)
        {
            var vipItem = VIPStatusInfo.GetVIPItem(name);
            // The VIP reward marker is cleared before the item check, so it is cleared even when
            // the name is not a VIP item.
            VIPRewardMarker.Enabled = false;
            if (!vipItem.Initialized)
                return;
            
            // Locked with the manager as the key. The callback unlocks, shows the VIP activation
            // in the header, plays the shop animation and closes the offer, which fires
            // onActivateVIPOfferClosed.
            ComponentLocker.LockerObservable.Lock(this, UI.ComponentLocker.LockCategory.VIPItemActivation);
            
            lobbyNetwork.ActivateVIPItem(name, () =>
            {
                ComponentLocker.LockerObservable.Unlock(this, UI.ComponentLocker.LockCategory.VIPItemActivation);
                headView.ShowVIPActivated(vipItem.Time);
                shop.PlayVIPItemUsed();
                if (activateVIPOfferScreen.IsVisible)
                {
                    HideView(activateVIPOfferScreen);
                }
            });
        }

        /// <summary>
        /// Every VIP item found in a reward logs an event and turns the VIP reward marker on.
        /// </summary>
        internal void UpdateVIPRewardMarker(RewardInfo receivedReward)
        {
            foreach (VirtualGood vGood in receivedReward.VGoods)
            {
                if (VIPStatusInfo.GetVIPItem(vGood.name).Initialized)
                {
                    var data = new AnalyticsData("RewardedByVIPItem")
                        .AddParam("ItemName", vGood.name);
                    lobbyNetwork.SendAnalyticsEvent(data);
                    VIPRewardMarker.Enabled = true;
                }
            }
        }
        
        public MenuScreen GetCurrentScreen()
        {
            return screensHystory.GetCurScreen();
        }

        public bool GetIsVIPTooltipLocked()
        {
            // The VIP tooltip stays locked while a tutorial overlay exists or while the screen is
            // anything other than Main or Shop.
            return tutorialFrame != null || (screensHystory.GetCurScreen() != MenuScreen.Main && screensHystory.GetCurScreen() != MenuScreen.Shop);
        }

        private void SetCharacters3d()
        {
            Array types = Enum.GetValues(typeof(CharacterType));

            //set chars visibility
            customizationItems3d.MultipleCharactersMode = screensHystory.GetCurScreen() == MenuScreen.Main;
            nextCharactersUpdateTime = DateTime.MaxValue;
            // characterData[i] is indexed by the enum position i, so the profile array must follow
            // the CharacterType order. Bandit is skipped.
            for (int i = 0; i < types.Length; i++)
            {
                var type = (CharacterType) types.GetValue(i);

                if (type != CharacterType.Bandit)
                {
                    string skin = lobbyNetwork.LocalProfile.customizationInfo.GetItem(type, ItemType.Skin).name;
                    ItemData curSkin = CustomizationItemsInfo.GetItem(type, ItemType.Skin, skin);

                    var charData = lobbyNetwork.LocalProfile.CharactersUpgradeData.GetCharacterData(type);

                    // When upgrade data exists, the specialization skin overrides the
                    // customization skin, falling back to the specialization's default when empty.
                    if (lobbyNetwork.LocalProfile.CharactersUpgradeData != null)
                    {
                        string spec = charData.specializationDict[charData.specialization].skin;

                        if (string.IsNullOrEmpty(spec))
                        {
                            curSkin = CustomizationItemsInfo.GetDefaultSkinForSpecialization(charData.specialization);
                        }
                        else
                        {
                            curSkin = CustomizationItemsInfo.GetItem(type, ItemType.Skin, spec);
                        }
                    }

                    // A model is interactable only when the character is unlocked and its move has
                    // finished by local UTC time.
                    bool canMove = lobbyNetwork.LocalProfile.characterData[i].moveFinishTime <= DateTime.UtcNow;
                    bool charLocked = charData.unlockedItems.Count <= 0;
                    customizationItems3d.SetItem(curSkin, !charLocked && canMove);

                    // Keeps the earliest future finish time. With moves ending at 12:05 and 12:10,
                    // nextCharactersUpdateTime becomes 12:05 and Update rebuilds the models then.
                    if (!canMove &&
                        lobbyNetwork.LocalProfile.characterData[i].moveFinishTime < nextCharactersUpdateTime)
                    {
                        nextCharactersUpdateTime = lobbyNetwork.LocalProfile.characterData[i].moveFinishTime;
                    }
                }
            }

            customizationItems3d.SetTargetCharacter(lobbyNetwork.LocalProfile.curCharacterType);
        }

        public void ShowQuestCampaignWindow(string campaignId)
        {
            // Selects the campaign before the common open path runs.
            questCampaignWindow.SetSelectedCampaign(campaignId);
            ShowQuestCampaignWindow();
        }


        private void ShowQuestCampaignWindow()
        {
            // Does nothing until the profile, the campaign config and the quest conditions all
            // exist.
            if (!lobbyNetwork.ProfileReceived || lobbyNetwork.QuestCampaignConfig == null ||
                lobbyNetwork.LocalProfile.QuestCampaignConditions == null)
            {
                return;
            }

            HideAll();
            matchSearchingScreen.SetOpenButtonActive(false);
            headView.SetStateBack();
            questCampaignWindow.SetConfig(lobbyNetwork.QuestCampaignConfig);
            screensHystory.SetCurScreen(MenuScreen.QuestCampaignWindow);
            customizationItems3d.Hide();

            ShowView(questCampaignWindow);
        }

        private void ShowEnergyDrinkAdvertisement()
        {
            // Returns while the energy-drink ad cooldown has not yet ended.
            if (DateTime.UtcNow < lobbyNetwork.LocalProfile.EnergyDrinkAdsAvailableTime)
            {
                return;
            }

            if (Main.AdvertisementProvider.IsRewardedAvailable)
            {
                Main.AdvertisementProvider.ShowRewarded(result =>
                {
                    // A finished ad locks the UI and requests the reward, unlocking when it
                    // arrives. A failed or unavailable ad shows the error window. Every result is
                    // reported to analytics.
                    if (result is Client.Advertisements.AdvertisementShowResult.Finished)
                    {
                        object lockObj = new object();
                        ComponentLocker.LockerObservable.Lock(lockObj, UI.ComponentLocker.LockCategory.LobbyRequest);
                        
                        lobbyNetwork.GiveEnergyDrinkAdsReward((rewardInfo) =>
                        {
                            ComponentLocker.LockerObservable.Unlock(lockObj,  UI.ComponentLocker.LockCategory.LobbyRequest);
                        });
                    }
                    else if (result is Client.Advertisements.AdvertisementShowResult.Failed ||
                             result is Client.Advertisements.AdvertisementShowResult.Unavailable)
                    {
                        advertisementErrorWindow.Show();
                    }

                    Main.SendToAnalyticsAdvertisementShowResult(true, result, "Energy drink advertisement");
                });
            }
            else
            {
                // When no rewarded ad is available, the error window shows and Unavailable is
                // reported.
                advertisementErrorWindow.Show();
                Main.SendToAnalyticsAdvertisementShowResult(true, Client.Advertisements.AdvertisementShowResult.Unavailable, "Energy drink advertisement");
            }
        }

        internal void ShowLandingPlacePopup(int locationId)
        {
            landingPlacePopup.SetLocalionId(locationId);
            ShowLandingPlacePopup();
        }

        internal void ShowLandingPlacePopup()
        {
            // Steps the history back when the map is not visible, before the popup is shown.
            if (!worldMapView.IsVisible)
            {
                screensHystory.SetPrevScreen();
            }

            var anomaliesInfo =
                lobbyNetwork.LocalProfile.LocationResourcesInfo.GetAnomaliesInfo(
                    landingPlacePopup.GetLocationId());
            var partsInfo =
                lobbyNetwork.LocalProfile.LocationResourcesInfo.GetPartsInfo(landingPlacePopup.GetLocationId());
            // Refresh times are shifted by ServerTimeDiff so the popup's timers compare against
            // local time.
            landingPlacePopup.SetAnomaliesResource(anomaliesInfo.lastQuantity, anomaliesInfo.maxQuantity,
                anomaliesInfo.restorationRate,
                anomaliesInfo.refreshTime + lobbyNetwork.ServerTimeDiff);
            landingPlacePopup.SetPartsResource(partsInfo.lastQuantity, partsInfo.maxQuantity,
                partsInfo.restorationRate,
                partsInfo.refreshTime + lobbyNetwork.ServerTimeDiff);
            ShowView(landingPlacePopup);
            screensHystory.SetCurScreen(MenuScreen.LandingPlacePopup);
            
            // Location 2 is shown locked below level 5. Otherwise the popup mirrors the map's
            // character selection.
            if(landingPlacePopup.GetLocationId() == 2 && lobbyNetwork.LocalProfile.LevelInfo.level < 5)
            {
                landingPlacePopup.SetLockedState();
            }
            else 
            if (!worldMapView.IsCharacterSelected)
            {
                landingPlacePopup.UnselectCharacter();
            }
            else
            {
                landingPlacePopup.SetCharacterType(worldMapView.GetCurrentCharacter());
            }

            var upgradeData = lobbyNetwork.LocalProfile.CharactersUpgradeData;
            Array charTypes = Enum.GetValues(typeof(CharacterType));
            for (int i = 0; i < charTypes.Length; i++)
            {
                var charType = (CharacterType) charTypes.GetValue(i);
                var charData = upgradeData.GetCharacterData(charType);
                // Characters without upgrade data are left unmarked; the others are marked
                // received when they have any unlocked item.
                if (charData != null)
                {
                    bool charReceived = charData.unlockedItems.Count > 0;
                    landingPlacePopup.SetCharacterReceived(charType, charReceived);
                }
            }
        }

        internal void ShowCraftWindow()
        {
            HideAll(craftWindow);
            ShowView(craftWindow);
            headView.SetStateBack();
            customizationItems3d.Hide();
            screensHystory.SetCurScreen(MenuScreen.CraftWindow);
        }
        
        /// <summary>
        /// Shown as an overlay without HideAll.
        /// </summary>
        internal void ShowCharCardsPopup(CharacterType charType)
        {
            charCardsPopup.SetCharacterType(charType);
            ShowView(charCardsPopup);
            screensHystory.SetCurScreen(MenuScreen.CharCardsPopup);
        }

        internal void ShowCraftWindow(Recipe recipe)
        {
            ShowCraftWindow();
            craftWindow.SelectRecipe(recipe);
        }
        
        internal void ShowPurchaseResourcesPopup(Recipe recipe, int skillLevel = 1)
        {
            KeyValuePair<string, int>[] resourcesToPurchase;
            int goldCost;
            // When every recipe resource is already owned, no popup appears. Otherwise the missing
            // amounts and their gold cost are passed on.
            if (CraftResourcesChecker.GetHasResources(recipe.Resources, lobbyNetwork, out resourcesToPurchase, out goldCost))
            {
                return;
            }

            ShowPurchaseResourcesPopup(recipe, resourcesToPurchase, goldCost, skillLevel);
        }

        internal void ShowPurchaseResourcesPopup(Recipe recipe, KeyValuePair<string, int>[] resourcesToPurchase, int goldCost, int skillLevel = 1)
        {
            purchaseResourcesPopup.SetRecipe(recipe, lobbyNetwork.VirtualGoodsInfo, resourcesToPurchase, goldCost, skillLevel);
            // The history is updated before the popup is shown, so Back closes it through its
            // registered close command.
            screensHystory.SetCurScreen(MenuScreen.PurchaseResourcesPopup);
            ShowView(purchaseResourcesPopup);
        }

        internal void ShowResourceDetailsPopup(string resourceName, RecipeCategory category, int requiredCount)
        {
            // Fills the current count from the owned amount of the resource.
            int currentCount = lobbyNetwork.VirtualGoodsInfo.GetVirtualGoodInfo(resourceName).possessionAmount;
            ShowResourceDetailsPopup(resourceName, category, currentCount, requiredCount);
        }

        internal void ShowResourceDetailsPopup(string resourceName, RecipeCategory category, int currentCount, int requiredCount)
        {
            // Silver has no details popup; it opens the Silver shop.
            if (resourceName == "Silver")
            {
                ShowShop(resourceName);
                return;
            }
            
            resourceDetailsPopup.SetResource(resourceName, category, currentCount, requiredCount);
            ShowView(resourceDetailsPopup);
            screensHystory.SetCurScreen(MenuScreen.ResourceDetailsPopup);
        }

        internal void ShowReward(RewardInfo reward, bool predicatedReward)
        {
            HideAll();
            headView.SetStateBack();
            customizationItems3d.Hide();
            rewardView.Init(reward, predicatedReward);
            ShowView(rewardView);
            screensHystory.SetCurScreen(MenuScreen.Reward);
            // Continue steps back through the history.
            rewardView.onContinueButtonClick = ProcessEscapeButton;
        }

        private int GetSpecialOfferFrequency()
        {
            // Defaults to 2 matches between automatic showings until a purchase stores a larger
            // value.
            return UnityEngine.PlayerPrefs.GetInt(specialOfferFrequencyKey + lobbyNetwork.LocalProfile.id, 2);
        }

        private int GetSpecialOfferShownMatchNum()
        {
            // Defaults to 1 until the offer has been shown for this profile.
            return UnityEngine.PlayerPrefs.GetInt(specialOfferShownMatchNum + lobbyNetwork.LocalProfile.id, 1);
        }
        
    }
}
