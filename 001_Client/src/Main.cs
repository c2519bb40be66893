/*
 * Runs the client as one persistent object that moves through a state machine, from startup
 * through menu and scene loading to the match and back. Awake counts launches, keeps the first
 * instance and sets up shared subsystems. The network interfaces and the advertisement provider
 * are passed in once through the Init methods, and the Init state waits for them. Update advances
 * the current state each frame. A scene load is issued on one frame and the next state starts on a
 * later frame. Logs from any thread are queued, then written to a session file and analytics on
 * the main thread, and ValidateMatch sends a failing match back to the menu.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Client.Advertisements;
using Client.Analytics;
using Client.Game;
using Client.Loading;
using Client.Lobby.CharCustomization;
using Client.MainMenu;
using Client.Network;
using Client.Network.Game;
using Client.Network.Lobby;
using Client.Network.Lobby.Skills;
using Client.PushNotifications;
using Client.UI;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

namespace Client {
	/// <summary>
	/// Only one instance survives, and the static accessors read through it, so they throw a
	/// NullReferenceException until the first Awake has assigned it.
	/// </summary>
	public class Main : MonoBehaviour {
		/// <summary>
		/// Must be set before the first Awake runs, or Awake throws and no singleton is registered.
		/// </summary>
		public static string ApplicationId;

		/// <summary>
		/// Update advances this state, and LoadMainMenu, LoadGame and SetInactiveState jump it to
		/// another state.
		/// </summary>
		private State currentState = State.Init;
		private GameType gameType = GameType.Multiplayer;
		/// <summary>
		/// Index 0 loads the scene "Game"; any other value loads "Game 1".
		/// </summary>
		private int mapIndex;

		private ILobbyNetwork lobbyNetwork;
		private IGameNetwork gameNetwork;
		private IAdvertisementProvider advertisementProvider;

		private MainMenuManager mainMenuManager;
		private GameManager gameManager;
		private GameEventManager gameEventManager = new GameEventManager();
		private LoadingScreenManager loadingScreenManager;

		private static Main instance;

		internal static State CurrentState {
			get { return instance.currentState; }
		}

		private Texture2D shadowTex;
		private Texture2D defaultFogOfWarTexture;
		private bool networkInterfacesInitialized;
		private bool sceneLoadCalled;
		private bool updateProfileRequired;
		/// <summary>
		/// Ctrl+J in Update toggles this between 30 and 3, and it is applied as the target frame
		/// rate on every frame.
		/// </summary>
		private int targetFps = 30;

		/// <summary>
		/// Set in Awake; ProcessLogs compares the current thread against it to decide whether
		/// analytics may be sent.
		/// </summary>
		private static int mainThreadId;
		private static string logPath;

		public static volatile string proxyListCheckerUrl = "http://203.0.113.10:9000/state/";
		public static volatile IPAddress currentRealtimeProxyIp = IPAddress.Parse("203.0.113.10");
		public static volatile string customProxyServer = null;
		public static volatile string currentStateServerProxy = null;
		public static volatile bool isChinaBuild = false;
		public static volatile bool checkClientSource = false;
		
		[Header("Audio")]
		public AudioMixer masterAudioMixer;
		public AudioMixerGroup musicAudioMixerGroup;
		public AudioMixerGroup soundEffectAudioMixerGroup;

		/// <summary>
		/// True from the third launch on and never in the editor: launch 2 gives false, launch 3
		/// gives true.
		/// </summary>
		public static bool IsAdvertisementsEnabled {
			get { return CurrentAppLaunch > 2 && !Application.isEditor; }
		}
		/// <summary>
		/// Read, incremented and saved in Awake before the duplicate check, so a duplicate Main
		/// also bumps it.
		/// </summary>
		public static int CurrentAppLaunch { get; private set; }
		
		/// <summary>
		/// True on launches 3, 6, 9 and so on. It is cleared once the launch ad is shown or its
		/// 2-second wait runs out.
		/// </summary>
		private bool requiredAdvertisementOnAppLaunch;
		private int returnFromMatchAmount;
		/// <summary>
		/// While this is true, LoadingMainMenu does not load scenes; the ad callback clears it.
		/// </summary>
		private bool waitForAdvertisement;
		/// <summary>
		/// Frame time is summed here while the launch ad is unavailable; past 2 seconds the launch
		/// ad is dropped.
		/// </summary>
		private float waitForLaunchAdsStartTime;

		private bool launchedByNotification;

		public static IAdvertisementProvider AdvertisementProvider {
			get { return instance.advertisementProvider; }
		}

		public static GameEventManager GameEventManager {
			get { return instance.gameEventManager; }
		}

		public static AudioMixer MasterAudioMixer {
			get { return instance.masterAudioMixer; }
		}

		public static AudioMixerGroup MusicAudioMixerGroup {
			get { return instance.musicAudioMixerGroup; }
		}

		public static AudioMixerGroup SoundEffectAudioMixerGroup {
			get { return instance.soundEffectAudioMixerGroup; }
		}

		private void Awake() {
			mainThreadId = Thread.CurrentThread.ManagedThreadId;
			logPath = Application.persistentDataPath + "/SessionLog.txt";

			// The first launch reads 0 and stores 1.
			CurrentAppLaunch = PlayerPrefs.GetInt("CurrentAppLaunch", 0);
			++CurrentAppLaunch;
			PlayerPrefs.SetInt("CurrentAppLaunch", CurrentAppLaunch);
			PlayerPrefs.Save();

			requiredAdvertisementOnAppLaunch = (CurrentAppLaunch % 3 == 0);
			
			// Runs before the duplicate check, so every Awake sets this endpoint.
			ProxyAddress.addressServerEndPoint = new IPEndPoint(currentRealtimeProxyIp, 20000);

			// A later Main destroys its own GameObject, so the first one stays the singleton.
			if (instance != null) {
				Destroy(gameObject);
			} else {
				// Each run starts with a fresh session log, and a delete failure is ignored so
				// startup goes on.
				try {
					if (File.Exists(Application.persistentDataPath + "/SessionLog.txt")) {
						File.Delete(Application.persistentDataPath + "/SessionLog.txt");
					}
				}
				catch {
					// ignored
				}

				// The threaded callback captures logs from worker threads; it only queues them,
				// and ProcessLogs writes them out.
				Application.logMessageReceivedThreaded += HandleLog;
				SkillSystem.Init();
				if (ApplicationId == null) {
					throw new Exception("Application ID not found!");
				}

				// Assigned only after the ApplicationId check, so a throw there leaves no
				// singleton.
				instance = this;
				// Read once; the Init state skips the launch ad when the app was opened from a
				// notification.
				launchedByNotification = GetComponent<INotificationsManager>().LaunchedByNotification;

				DontDestroyOnLoad(gameObject);

				GeneralAudioManager.Init();

				VkApi.Init();
				LocalizationManager.Init();
				CustomizationItemsInfo.Init();

				loadingScreenManager = new LoadingScreenManager();

				shadowTex = Resources.Load<Texture2D>("Textures/CloudShadow");
				Shader.SetGlobalTexture("_CloudShadowTex", shadowTex);

				// A 1x1 fully transparent texture that LoadMainMenu sets as the global fog-of-war
				// when leaving a match.
				defaultFogOfWarTexture = new Texture2D(1, 1, TextureFormat.RGBA4444, false);
				defaultFogOfWarTexture.SetPixel(0, 0, new Color32(0, 0, 0, 0));
				defaultFogOfWarTexture.Apply();
			}
		}

		/// <summary>
		/// Only the singleton unhooks the log handler and clears the instance; destroyed duplicates
		/// never subscribed.
		/// </summary>
		private void OnDestroy() {
			if (instance == this) {
				Application.logMessageReceivedThreaded -= HandleLog;
				instance = null;
			}
		}

		private struct LogItem {
			internal LogType logType;
			internal string message;
			internal string stackTrace;
		}

		/// <summary>
		/// Shared by the logging threads and the main thread, and every access locks it; 100 is
		/// only the starting capacity.
		/// </summary>
		private static readonly Queue<LogItem> logQueue = new Queue<LogItem>(100);

		/// <summary>
		/// May run on any thread, so it only enqueues under the lock.
		/// </summary>
		public static void HandleLog(string msg, string stackTrace, LogType logType) {
			lock (logQueue) logQueue.Enqueue(new LogItem {
				logType = logType,
				message = msg,
				stackTrace = stackTrace
			});
		}

		/// <summary>
		/// Drains the whole queue while holding the lock. Each entry is appended to the session
		/// file. Errors and exceptions become "Error" analytics events only on the main thread, and
		/// exceptions also open the error window.
		/// </summary>
		private void ProcessLogs() {
			lock (logQueue) {
				while (logQueue.Count > 0) {
					var log = logQueue.Dequeue();
					try {
						var logRecord = DateTime.Now + " UTC: " + DateTime.UtcNow + ": " + log.logType +
						                " " + log.message + "\r\n";
						File.AppendAllText(logPath, logRecord);

						if (Thread.CurrentThread.ManagedThreadId == mainThreadId) {
							if (log.logType == LogType.Exception || log.logType == LogType.Error) {
								var gameEvent = new AnalyticsData("Error");
								gameEvent.AddParam("stackTrace", log.stackTrace);
								gameEvent.AddParam("msg", log.message);
								instance.SendAnalyticsEvent(gameEvent);
							}
						}
					}
					catch {
						// ignored
					}

					// Sits outside the try, so an exception is still shown even if the file write
					// or analytics failed.
					if (log.logType == LogType.Exception) {
						ErrorWindow.ShowError(log.message, log.stackTrace);
					}
				}
			}
		}

		/// <summary>
		/// Allowed only once; a second call throws. The Init state does not progress until this has
		/// run. For a non-preview build with source checking on and an unapproved client, a message
		/// window opens a store page, and Update stops early while that holds.
		/// </summary>
		public static void InitNetworkInterfaces(ILobbyNetwork lobby, IGameNetwork game) {
			if (instance.networkInterfacesInitialized) {
				throw new Exception("Network interfaces already initialized!");
			}

			instance.lobbyNetwork = lobby;
			instance.gameNetwork = game;
			instance.networkInterfacesInitialized = true;

			if (!instance.lobbyNetwork.IsPreviewBuild && checkClientSource && !ClientSourceApprover.IsClientSourceApproved) {
				var window = new MessageWindow();
				window.OnButtonClick += () => {
					Application.OpenURL("market://details?id=" + Application.identifier);
				};

				window.Show()
					.SetText(LocalizationManager.GetLocalizedValue("ClientValidateionErrorText"))
					.SetButtonText(LocalizationManager.GetLocalizedValue("ClientValidErrorButtonText"))
					.SetTitle(LocalizationManager.GetLocalizedValue(string.Empty))
					.SetStateText(string.Empty)
					.SetVersionCheckError(false);
			}
		}

		/// <summary>
		/// One-time setup; the Init state also waits for a provider to be present.
		/// </summary>
		public static void InitAdvertisementProvider(IAdvertisementProvider advertisementProvider) {
			if (instance.advertisementProvider != null) {
				throw new Exception("AdvertisementProvider already initialized!");
			}
			instance.advertisementProvider = advertisementProvider;
		}

		/// <summary>
		/// Reset to Default when a game scene load starts, and set by ValidateMatch to the failure
		/// that sent the player back.
		/// </summary>
		public static ValidatMatchStatus MatchValidationStatus { get; private set; }

		/// <summary>
		/// Throws unless the state is MainMenu, Game, Init or Lobby. It then stops the managers,
		/// restores the menu shader globals and shows the loading screen. Finally it switches to
		/// LoadingMainMenu so the next Update loads the menu scenes.
		/// </summary>
		internal static void LoadMainMenu(bool gameInterrupted, bool advertisementAvailable) {
			// Sent before the state check, so a rejected call is still recorded.
			var gameEvent = new AnalyticsData("LoadMainMenuRequest");
			instance.SendAnalyticsEvent(gameEvent);

			if (instance.currentState != State.MainMenu && instance.currentState != State.Game && instance.currentState != State.Init && instance.currentState != State.Lobby) {
				throw new Exception("LoadMainMenu allowed from MainMenu or Game or Init or Lobby!");
			}

			// Captured before the state is overwritten; the post-match ad below depends on having
			// come from Game.
			var oldState = instance.currentState;

			var progressionEventParams = new ProgressionEventParams();
			progressionEventParams.SetSuccessfulCompletion(!gameInterrupted);
			// The tutorial progression is always closed, with success meaning not interrupted; a
			// multiplayer one is closed here only when interrupted.
			if (instance.gameType == GameType.Tutorial) {
				instance.lobbyNetwork.EndAnalyticProgression(ProgressionLocation.Tutorial, progressionEventParams);
			} else {
				if (instance.gameType == GameType.Multiplayer && gameInterrupted) {
					instance.lobbyNetwork.EndAnalyticProgression(ProgressionLocation.Game, progressionEventParams);
				}
			}

			if (instance.gameManager != null) {
				instance.gameManager.Stop();
				instance.gameManager = null;
			}

			if (instance.mainMenuManager != null) {
				instance.mainMenuManager.Stop();
				instance.mainMenuManager = null;
			}

			instance.lobbyNetwork.ResetMatchMakingStatus();
			// Cleared so the next match logs its connect time again.
			instance.connected = false;

			// With this false, the next LoadingMainMenu Update issues the scene loads; the profile
			// is marked for refresh in MainMenu.
			instance.sceneLoadCalled = false;
			instance.currentState = State.LoadingMainMenu;
			instance.updateProfileRequired = true;
			Shader.SetGlobalVector("_CloudShadowParams", new Vector4(0.018f, 0, 0.93f));
			Shader.SetGlobalTexture("_FogOfWar", instance.defaultFogOfWarTexture);
			GC.Collect();
			instance.loadingScreenManager.Show(instance.transform, GameType.BalanceTest, null);

			// Post-match ad rules: coming from Game, no active VIP, the caller allows ads, ads are
			// enabled, and this is the third eligible return. For example, the counter goes 0 to 1
			// and 1 to 2 with no ad, then 2 to 3 shows one. An unavailable ad is only reported and
			// does not block loading.
			if (oldState == State.Game) {
				if (!instance.lobbyNetwork.LocalProfile.vipStatusInfo.IsVIPStatusActive) {
					if (advertisementAvailable) {
						if (IsAdvertisementsEnabled) {
							if (++instance.returnFromMatchAmount % 3 == 0) {
								if (AdvertisementProvider.IsUnrewardedAvailable) {
									instance.waitForAdvertisement = true;
									AdvertisementProvider.ShowUnrewarded((result) => {
										instance.waitForAdvertisement = false;
										SendToAnalyticsAdvertisementShowResult(false, result, "LoadMainMenu");
									});
								} else {
									SendToAnalyticsAdvertisementShowResult(false, AdvertisementShowResult.Unavailable, "LoadMainMenu");
								}
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// Multiplayer may start only from MainMenu, while the other types are accepted from any
		/// state. The type and map are stored for the LoadingGame state, which builds the game
		/// manager and loads the scene.
		/// </summary>
		public static void LoadGame(GameType gameType, int mapIndex) {
			if (gameType == GameType.Multiplayer && instance.currentState != State.MainMenu) {
				throw new InvalidOperationException(string.Format("{0}({1}) allowed from {2} only!", nameof(LoadGame), gameType, nameof(State.MainMenu)));
			}

			if (instance.mainMenuManager != null) {
				instance.mainMenuManager.Stop();
				instance.mainMenuManager = null;
			}

			instance.sceneLoadCalled = false;
			instance.currentState = State.LoadingGame;
			instance.gameType = gameType;
			instance.mapIndex = mapIndex;
			GC.Collect();

			// Skill tips appear only for multiplayer players above level 1; otherwise the loading
			// screen gets null.
			bool showSkillTips = gameType == GameType.Multiplayer && instance.lobbyNetwork.LocalProfile.LevelInfo.level > 1;

			instance.loadingScreenManager.Show(instance.transform, gameType, showSkillTips ? instance.lobbyNetwork.LocalProfile.passiveSkillSet : null);
			Shader.SetGlobalVector("_CloudShadowParams", new Vector4(0.018f, 0.35f, 0.93f));

			// Makes the first LoadingGame Update return before any scene load.
			frameSkip = true;
		}

		/// <summary>
		/// Unlike SendAnalyticsEvent, this has no check for a missing lobby network.
		/// </summary>
		internal static void SendAnalyticsEventGlobal(AnalyticsData gameEvent) {
			instance.lobbyNetwork.SendAnalyticsEvent(gameEvent);
		}

		/// <summary>
		/// Drops the event with a warning until the lobby network has been passed in.
		/// </summary>
		private void SendAnalyticsEvent(AnalyticsData gameEvent) {
			if (lobbyNetwork == null) {
				Debug.LogWarning("Failed to send analytics event, lobbyNetwork is not ready");
				return;
			}
			lobbyNetwork.SendAnalyticsEvent(gameEvent);
		}

		private static bool frameSkip = false;

		/// <summary>
		/// Connects only while the game network status still equals the enum's default value, so
		/// repeat calls do nothing after that.
		/// </summary>
		internal static void ConnectToGamesparksRT() {
			if (instance.gameNetwork.GameNetworkStatus == default(GameNetworkStatus)) {
				Debug.Log("Connect to GameSparksRT");
				instance.gameNetwork.Connect(instance.lobbyNetwork.MatchInfo);
			}
		}

		/// <summary>
		/// The null-conditional chain makes this do nothing without an instance or a menu manager.
		/// </summary>
		public static void DebugUpdateSeasonData() {
			instance?.mainMenuManager?.activityWindow.ForceUpdatePlayerSeasonData();
		}

		public static void SendToAnalyticsAdvertisementShowResult(bool isRewarded, AdvertisementShowResult advertisementShowResult, string screenName) {
			var gameEvent = new AnalyticsData("AdvertisementShowResult")
				.AddParam("Type", isRewarded ? "Rewarded" : "Unrewarded")
				.AddParam("Result", advertisementShowResult)
				.AddParam("ScreenName", screenName);
				
			instance.SendAnalyticsEvent(gameEvent);
		}	 

		public static void SendAdvertisementBehaviourAnalytics(string state, string msg = null) {
			var gameEvent = new AnalyticsData("AdvertisementBehaviour")
				.AddParam("State", state);
			if (!string.IsNullOrEmpty(msg)) {
				gameEvent.AddParam("Message", msg); 
			}
			instance.SendAnalyticsEvent(gameEvent);
		}

	   
		
		/// <summary>
		/// Repeat calls return early, so the inactive window is instantiated once; Update then does
		/// nothing while Inactive.
		/// </summary>
		public static void SetInactiveState() {
			if (instance.currentState == State.Inactive) {
				return;
			}
			var inactiveWindowResources = Resources.Load<GameObject>("Prefabs/UI/InactiveWindow");
			Instantiate(inactiveWindowResources);

			instance.currentState = State.Inactive;
		}
		
		/// <summary>
		/// The order matters. The source-approval and Inactive gates stop everything. Logs and
		/// events are flushed before the error-window gate, so they keep flowing while an error is
		/// shown, while the state machine pauses.
		/// </summary>
		private void Update() {
			if (lobbyNetwork != null && !lobbyNetwork.IsPreviewBuild && checkClientSource && !ClientSourceApprover.IsClientSourceApproved) {
				return;
			}
			if (currentState == State.Inactive) {
				return;
			}
			
			ProcessLogs();
			gameEventManager.Update();

			if (currentState != State.Game) {
				ExternalServiceAvailableChecker.Update();
			}
			
			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.J)) {
				if (targetFps == 3) {
					targetFps = 30;
				} else {
					targetFps = 3;
				}
			}
			Application.targetFrameRate = targetFps;

			if (ErrorWindow.Enabled) {
				return;
			}

			CharacterSkinnedMeshCreator.Update();

			switch (currentState) {
				case State.Init:
					Client.MonoBehaviours.AudioSettings.Init();
					// -1 keeps the screen from sleeping during startup and loading; the menu and
					// match states use 20 seconds.
					SetSleepTimeOut(-1);
					// Waits until the network interfaces, GooglePlayApi and the ad provider are
					// all ready.
					if (networkInterfacesInitialized && GooglePlayApi.IsInit && advertisementProvider != null) {
						if (IsAdvertisementsEnabled && !lobbyNetwork.LocalProfile.vipStatusInfo.IsVIPStatusActive && !launchedByNotification && requiredAdvertisementOnAppLaunch) {
							if (AdvertisementProvider.IsUnrewardedAvailable) {
								waitForAdvertisement = true;
								requiredAdvertisementOnAppLaunch = false;
								AdvertisementProvider.ShowUnrewarded((result) => {
									waitForAdvertisement = false;
									SendToAnalyticsAdvertisementShowResult(false, result, "InitGame");
								});
							} else {
								// Each frame counts at most 0.1 s, so a 1-second stall adds only
								// 0.1 toward the 2-second limit.
								waitForLaunchAdsStartTime += Mathf.Clamp(Time.unscaledDeltaTime, 0, 0.1f);
								if (waitForLaunchAdsStartTime > 2f) {
									requiredAdvertisementOnAppLaunch = false;
									waitForAdvertisement = false;
									SendToAnalyticsAdvertisementShowResult(false, AdvertisementShowResult.Unavailable, "Init");
								}
							}
						} else {
							InitPushNotifications();
							LoadMainMenu(false, false);
						}
					}
					break;
				case State.LoadingMainMenu:
					if (!waitForAdvertisement) {
						SetSleepTimeOut(-1);
						// Two phases: the first frame loads MainMenu and adds the world map scene,
						// and a later frame creates the menu manager and hides the loading screen.
						if (!sceneLoadCalled) {
							sceneLoadCalled = true;
							var analyticsEvent = new AnalyticsData("StartMainMenuLoading");
							SendAnalyticsEvent(analyticsEvent);
							SceneManager.LoadScene("MainMenu");
							SceneManager.LoadScene("MainMenuWorldMap", LoadSceneMode.Additive);
						} else {
							currentState = State.MainMenu;
							mainMenuManager = new MainMenuManager(lobbyNetwork);
							loadingScreenManager.Hide();
						}
					}
					break;
				case State.MainMenu:
					// Losing the connection or authorization marks the profile stale. After
					// reconnecting, with no profile request in flight, it is refreshed once.
					if (!updateProfileRequired) {
						if (mainMenuManager.lobbyNetwork.NetworkStatus != LobbyNetworkStatus.Connected || !mainMenuManager.lobbyNetwork.IsAuthorized) {
							updateProfileRequired = true;
						}
					}

					SetSleepTimeOut(20);

					if (updateProfileRequired && instance.lobbyNetwork.NetworkStatus == LobbyNetworkStatus.Connected && instance.lobbyNetwork.IsAuthorized
					    && instance.lobbyNetwork.RequestingProfileStatus != RequestingProfileStatus.InProgress) {
						
						updateProfileRequired = false;
						instance.lobbyNetwork.UpdateProfile();
					}

					mainMenuManager.Update();
					break;
				case State.LoadingGame:
					SetSleepTimeOut(-1);
					if (frameSkip) {
						frameSkip = false;
						return;
					}
					if (!sceneLoadCalled) {
						sceneLoadCalled = true;

						MatchValidationStatus = ValidatMatchStatus.Default;

						var progressionEventParams = new ProgressionEventParams();
						// BalanceTest starts no analytics progression; Tutorial and Multiplayer
						// start one with difficulty 0 and 1.
						switch (gameType) {
							case GameType.BalanceTest:
								gameManager = new SinglePlayerGameManger(GameManager.GameMode.BalanceTest, 0, 0);
								break;
							case GameType.Tutorial:
								gameManager = new SinglePlayerGameManger(GameManager.GameMode.Tutorial, 0, 0);
								progressionEventParams.SetDifficulty(0);
								lobbyNetwork.StartAnalyticProgression(ProgressionLocation.Tutorial, progressionEventParams);
								break;
							case GameType.Multiplayer:
								progressionEventParams.SetDifficulty(1);
								lobbyNetwork.StartAnalyticProgression(ProgressionLocation.Game, progressionEventParams);
								gameManager = new MultiplayerGameManager(lobbyNetwork, gameNetwork, lobbyNetwork.MatchInfo);
								break;
						}
						switch (gameType) {
							case GameType.BalanceTest: {
								SceneManager.LoadScene("BalanceTest");
							} break;
							case GameType.Tutorial: {
								var analyticsEvent = new AnalyticsData("TutorSceneLoadingStart");
								instance.SendAnalyticsEvent(analyticsEvent);

								SceneManager.LoadScene("Tutorial");
							} break;
							case GameType.Multiplayer: {
								var analyticsEvent = new AnalyticsData("GameSceneLoadingStart");
								analyticsEvent.AddParam("mapIndex", mapIndex);
								instance.SendAnalyticsEvent(analyticsEvent);

								if (mapIndex == 0) {
									SceneManager.LoadScene("Game");
								} else {
									SceneManager.LoadScene("Game 1");
								}
							} break;
						}
					} else {
						// Reached on the Update after the scene load was issued.
						currentState = State.InitGame;
					}

					break;
				case State.InitGame: {
					SetSleepTimeOut(-1);
					// Called every frame until InitComplete becomes true.
					gameManager.Load();

					if (gameManager.InitComplete) {
						var analyticsEvent = new AnalyticsData("GameManagerInitialized");
						analyticsEvent.AddParam("mapIndex", mapIndex);
						instance.SendAnalyticsEvent(analyticsEvent);
						
						// The ValidateMatch timeouts measure from this time.
						startWaitTime = Time.time;
						currentState = State.Game;
						// Single-player modes hide the loading screen here; multiplayer waits for
						// IsReady in the Game state.
						if (gameType != GameType.Multiplayer) {
							loadingScreenManager.Hide();
						}

						// If the last result shows the player was kicked from this same match id,
						// the game returns to the menu at once.
						if (lobbyNetwork.MatchResultInfo != null && lobbyNetwork.MatchResultInfo.playerKicked
						                                         && lobbyNetwork.MatchInfo.matchId == lobbyNetwork.MatchResultInfo.matchId) {
							LoadMainMenu(true, false);
						}
					}
					break;
				}
				case State.Lobby:
					SetSleepTimeOut(-1);
					// Logs the connect time once, then restarts the timer so the start-match
					// timeout counts from connection.
					if (((MultiplayerGameManager)gameManager).InitMessageRecieved && !connected) {
						Debug.LogFormat("Connected after {0} seconds", Time.time - startWaitTime);
						connected = true;
						startWaitTime = Time.time;
					}

					ValidateMatch();
					break;
				case State.Game:
					SetSleepTimeOut(20);

					// A failed check has already called LoadMainMenu, which nulls gameManager, so
					// returning avoids updating it.
					if (!ValidateMatch()) {
						return;
					}

					gameManager.Update();

					if (gameType == GameType.Multiplayer && ((MultiplayerGameManager)gameManager).IsReady) {
						loadingScreenManager.Hide();
					}
					break;
			}
		}

		private void LateUpdate() {
			if (currentState == State.Game) {
				gameManager.LateUpdate();
			}
		}

		/// <summary>
		/// Seconds, compared with Time.time minus startWaitTime.
		/// </summary>
		private const float connectTimeout = 40f;
		private const float startMatchTimeout = 40f;
		private const float initMatchTimeout = 10f;

		private float startWaitTime;
		private bool connected;
		private int failCount;

		/// <summary>
		/// Non-multiplayer games always pass. For multiplayer, the checks run in order: match id,
		/// connect timeout, start-match timeout in Lobby, then init timeout in Game. For example,
		/// if Game was entered at 100 s and the match is not ready at 110 s, the 40-second connect
		/// check passes but the 10-second init check fails. Each failure is counted, recorded and
		/// reported, and sends the player to the menu as interrupted.
		/// </summary>
		private bool ValidateMatch() {
			var multiplayerGameManager = gameManager as MultiplayerGameManager;
			if (multiplayerGameManager == null) {
				failCount = 0;
				return true;
			}

			// Skipped when there is no MatchInfo.
			if (lobbyNetwork.MatchInfo != null && !multiplayerGameManager.CheckMatch(lobbyNetwork.MatchInfo.matchId)) {
				IncreaseFailCounter();

				Debug.LogWarning("Mismatch match id! Returning to main menu!");
				MatchValidationStatus = ValidatMatchStatus.MismatchMatchId;
				LoadMainMenu(true, false);
				SendAnalyticsEvent(new AnalyticsData("MismatchMatchId"));
				return false;
			}

			if (!multiplayerGameManager.InitMessageRecieved && (Time.time - startWaitTime) >= connectTimeout) {
				IncreaseFailCounter();
				
				Debug.LogWarning("Connect timeout!");
				MatchValidationStatus = ValidatMatchStatus.ConnectTimeout;
				LoadMainMenu(true, false);
				SendAnalyticsEvent(new AnalyticsData("ConnectTimeout"));
				return false;
			}

			if (currentState == State.Lobby && multiplayerGameManager.InitMessageRecieved && (Time.time - startWaitTime) >= startMatchTimeout) {
				IncreaseFailCounter();
				
				Debug.LogWarning("Start match timeout!");
				MatchValidationStatus = ValidatMatchStatus.StartMatchTimeout;
				LoadMainMenu(true, false);
				SendAnalyticsEvent(new AnalyticsData("StartMatchTimeout"));
				return false;
			}

			if (currentState == State.Game && !multiplayerGameManager.IsReady && (Time.time - startWaitTime) >= initMatchTimeout) {
				IncreaseFailCounter();
				
				Debug.LogWarning("Init match timeout!");
				MatchValidationStatus = ValidatMatchStatus.StartMatchTimeout;
				LoadMainMenu(true, false);
				SendAnalyticsEvent(new AnalyticsData("InitMatchTimeout").AddParam("mapIndex", mapIndex));
				return false;
			}

			// Any passing check resets the failure streak.
			failCount = 0;
			return true;
		}

		/// <summary>
		/// The first three failures in a row are silent; the fourth sends an event and resets the
		/// counter to 0.
		/// </summary>
		private void IncreaseFailCounter() {
			if (++failCount > 3) {
				failCount = 0;
				SendAnalyticsEvent(new AnalyticsData("MultipleFailStartMatch"));
			}
		}

		/// <summary>
		/// On regaining focus in the main menu, the server version is refreshed.
		/// </summary>
		private void OnApplicationFocus(bool focus) {
			if (!focus || currentState != State.MainMenu) {
				return;
			}
			if (mainMenuManager != null) {
				mainMenuManager.lobbyNetworkManager.UpdateServerVersion();
			}
		}

		/// <summary>
		/// Writes only when the value changes.
		/// </summary>
		private void SetSleepTimeOut(int timeOut) {
			if (Screen.sleepTimeout != timeOut) {
				Screen.sleepTimeout = timeOut;
			}	
		}

		/// <summary>
		/// Called once from Init, before the first LoadMainMenu. Both handlers are subscribed
		/// before the component is initialized with the manager.
		/// </summary>
		private void InitPushNotifications() {
			var notificationsManager = GetComponent<INotificationsManager>();
			var notificationHandlersCreator = new NotificationHandlersCreator(lobbyNetwork.LocalProfile);

			notificationsManager.OnNotificationClicked += notification => {
				if (notification == null) {
					return;
				}


				var initialScreenKey = UserDataKeys.InitialScreen.ToString();
				if (notification.UserData != null && notification.UserData.ContainsKey(initialScreenKey)) {
					// Enum.Parse throws if the stored name is not a MenuScreen member.
					var menuScreen = (MenuScreen) Enum.Parse(typeof(MenuScreen), notification.UserData[initialScreenKey]);
					MainMenuManager.SetInitialScreen(menuScreen);
				}

				var analyticsEvent = new AnalyticsData("OpenedByPushNotification")
					.AddParam("Title", notification.Title)
					.AddParam("Body", notification.Text);
				SendAnalyticsEvent(analyticsEvent);
			};

			notificationsManager.OnNotificationsReceived += notifications => {
				if (notifications == null) {
					return;
				}

				foreach (var notification in notifications) {
					var analyticsEvent = new AnalyticsData("NotificationReceived")
						.AddParam("Id", notification.Id)
						.AddParam("Text", notification.Text);
					SendAnalyticsEvent(analyticsEvent);
				}
			};

			var notificationsComponent = GetComponent<PushNotifications.PushNotifications>();
			notificationsComponent.Initialize(notificationsManager, notificationHandlersCreator);
		}

		
		public enum ValidatMatchStatus {
			Default,
			MismatchMatchId,
			ConnectTimeout,
			StartMatchTimeout,
		}

		public enum GameType: byte {
			Multiplayer,
			BalanceTest,
			Tutorial
		}

		internal enum State : byte {
			Init,
			LoadingMainMenu,
			MainMenu,
			LoadingGame,
			InitGame,
			Lobby,
			Game,
			Inactive,
		}
	}
}
