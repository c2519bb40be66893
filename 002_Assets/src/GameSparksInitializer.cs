/*
 * Serves as the client's lobby and game network over GameSparks, and registers itself for both
 * roles through Main.InitNetworkInterfaces at the end of Start. Awake reuses or regenerates a
 * manual session token kept in PlayerPrefs, sends startup analytics, and creates the goods, quest
 * and level containers. Start then creates the local profile, sets the first lobby status from
 * GS.Available, hooks GameSparks message listeners and, in proxy mode, routes TCP and UDP
 * endpoints through ProxyAddress using a proxy list that a coroutine keeps refreshing under
 * lockObject. Server calls are LogEventRequests whose callbacks write results back into the
 * profile, currencies, virtual goods and analytics, so the VirtualGoodsInfo setter must not run
 * before Start has created localProfile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using Assets.Scripts;
using Assets.Scripts.Advertisement;
using Assets.Scripts.Network;
using Client;
using Client.Analytics;
using Client.Lobby;
using Client.Lobby.AssassinsTower;
using Client.Lobby.AssassinsTower.RoomTemplates;
using Client.Lobby.Character;
using Client.Lobby.CharLevel;
using Client.Network;
using Client.Network.Game;
using Client.Network.Lobby;
using Client.Network.Lobby.Skills;
using Facebook.Unity;
using GameSparks.Api;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using GameSparks.RT;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.Networking;
using UnityEngine.UI;

public partial class GameSparksInitializer : MonoBehaviour, ILobbyNetwork, IGameNetwork
{
    #region WeeklyEvent

    /// <summary>
    /// Set back to Default in every increase_played_match_count callback, whether or not the
    /// request failed.
    /// </summary>
    private UpdateWeeklyEventStatus weeklyEventUpdateStatus = UpdateWeeklyEventStatus.Default;

    public event Action OnWeeklyEventInfoUpdate;

    #endregion

    #region Lobby

    /// <summary>
    /// Set in Start from GS.Available. CheckConnection throws for any value other than Connected.
    /// </summary>
    private LobbyNetworkStatus lobbyNetworkStatus;
    private int ping;
    private byte pingRingBufferIndex;
    private int averagePing;
    private float lastReceivePongTime;
    private float lastSendPingTime;
    private readonly int[] pingRingBuffer = new int[10];
    private int lastSendedPingPacketIndex;

    private float updateNetworkStatsTime;
    public int bytesSent;
    private int bytesReceived;
    public readonly SortedDictionary<PacketKind, int> packetSentInLastSecond = new SortedDictionary<PacketKind, int>();
    public readonly SortedDictionary<PacketKind, int> packetReceiveInLastSecond = new SortedDictionary<PacketKind, int>();
    public readonly Dictionary<PacketKind, int> packetSentInLastSecondInternal = new Dictionary<PacketKind, int>();
    private readonly Dictionary<PacketKind, int> packetReceiveInLastSecondInternal = new Dictionary<PacketKind, int>();
    public bool enableDeepNetworkProfiling;

    private VirtualGoodsInfo virtualGoodsInfo;
    private bool firstAvailable = true;

    public int Ping { get { return ping; } }
    public float LastReceivePongTime { get { return lastReceivePongTime; } }
    public int BytesSentInLastSecond { get; private set; }
    public int BytesReceivedInLastSecond { get; private set; }

    public bool IsPreviewBuild { get { return GameSparksSettings.PreviewBuild; } }

    public LobbyNetworkStatus NetworkStatus { get { return lobbyNetworkStatus; } }

    public string ServerVersion { get; private set; }

    public Client.Lobby.CraftSystem.CraftRecipes CraftRecipes { get; private set; }

    public StackStatus StackStatus { get; private set; }

    public MatchResultInfo MatchResultInfo { get; private set; }

    public event Action OnMatchResultReceived = null;

    /// <summary>
    /// Replacing the goods info also refreshes every booster skill in the local profile from it, so
    /// localProfile must already exist when the setter runs.
    /// </summary>
    public VirtualGoodsInfo VirtualGoodsInfo
    {
        get
        {
            return virtualGoodsInfo;
        }
        private set
        {
            // Awake assigns the backing field directly, so an old instance normally exists here.
            // When SetVirtualGoodsInfo passes that same instance back, the read and the write hit
            // one object and Version rises by one, for example from 3 to 4.
            if (virtualGoodsInfo != null)
            {
                value.Version = virtualGoodsInfo.Version + 1;
            }

            virtualGoodsInfo = value;

            // i is the passive slot index. Boosters fill slots in the enumeration order of
            // SkillSystem.boosters: the first goes to slot 0, the second to slot 1, and so on.
            int i = 0;
            foreach (var kv in SkillSystem.boosters)
            {
                var passive = kv.Value;
                var info = virtualGoodsInfo.GetVirtualGoodInfo(passive.Code);

                passive.SetOwnerProfileId(localProfile.id);
                // Cost and owned count are copied from the goods entry whose name matches the
                // booster's Code.
                passive.cost = info.softCurrencyCost;
                passive.count = info.possessionAmount;
                passive.SavePossessionInfo(passive.count, false);

                localProfile.passiveSkillSet.SetSkillInSlot(passive, i);
                i++;
            }
        }
    }

    public Client.Lobby.QuestCampaign.EntityCollection<Client.Lobby.QuestCampaign.ConfigEntity> QuestCampaignConfig { get; private set; }

    public event Action OnRatingSystemInfoUpdated = null;
    public RatingSystemInfo PlayerRatingInfo
    {
        get
        {
            return localProfile.ratingSystemInfo;
        }
    }

    public LevelsInfo LevelsInfo { get; private set; }

    public event Action OnCharactersInfoUpdated = null;

    public bool ProfileReceived { get; private set; }

    public string[] GeneralNewsfeed { get { return generalNewsfeed; } }

    public TimeSpan ServerTimeDiff { get; private set; }

    private bool waitingSkillActionResp;
    private bool waitingLevelRewardResp;

    private Queue<Action> skillActionsQueue = new Queue<Action>();
    private Queue<Action> getLevelRewardQueue = new Queue<Action>();
    private string[] generalNewsfeed;
    private RequestingProfileStatus requestingProfileStatus;
    private Profile localProfile;
    public Queue<OutgoingBufferPacket> packetQueue = new Queue<OutgoingBufferPacket>(128);


    /// <summary>
    /// True as soon as GameSparks holds a non-empty user id. ReconnectWithAuthData sets that id
    /// directly.
    /// </summary>
    public bool IsAuthorized { get { return !string.IsNullOrEmpty(GS.GSPlatform.UserId); } }
    public RequestingProfileStatus RequestingProfileStatus { get { return requestingProfileStatus; } }
    public Profile LocalProfile { get { return localProfile; } }

    private bool updateProfileRequested;
    public int PlayedMatchCount { get; private set; }

    public int SessionNum { get; private set; }

    public int MatchInCurrentSessionCount { get; private set; }

    /// <summary>
    /// Rating access requires owning at least one of the rating access item. The check is false
    /// until goods info exists.
    /// </summary>
    public bool IsRatingAccessed { get { return VirtualGoodsInfo != null && VirtualGoodsInfo.GetVirtualGoodInfo(RatingSystemInfo.accessItemName).possessionAmount > 0; } }

    private ClientAnalytics analytics = new ClientAnalytics();

    public bool IsWeeklyEventAccessed { get { return VirtualGoodsInfo != null && VirtualGoodsInfo.GetVirtualGoodInfo(WeeklyEventInfo.accessItemName).possessionAmount > 0; } }

    private MatchMakingStatus matchMakingStatus;
    public MatchMakingStatus MatchMakingStatus
    {
        get
        {
            return matchMakingStatus;
        }
        private set
        {
            matchMakingStatus = value;
        }
    }

    private float matchmakingStartTime;
    private MatchInfo matchInfo;
    public MatchInfo MatchInfo { get { return matchInfo; } }
    public CharacterUpgradeInfo CharacterUpgradeInfo { get { return characterUpgradeInfo; } }

    private GameSparksRTUnity gameSparksRtUnity;
    private Client.Network.Game.GameNetworkStatus gameNetworkStatus;
    public Client.Network.Game.GameNetworkStatus GameNetworkStatus { get { return gameNetworkStatus; } }
    private CharacterUpgradeInfo characterUpgradeInfo;

    private PlayerInfo[] matchPlayers;
    public PlayerInfo[] MatchPlayers { get { return matchPlayers; } }

    public int LocalPlayer
    {
        get
        {
            // Returns -1 while the real-time session has no peer id assigned.
            return gameSparksRtUnity.PeerId ?? -1;
        }
    }

    private Action<IIncomingPacket> anyPacketHandler = null;
    private Dictionary<PacketKind, Action<IIncomingPacket>> handlers;
    private Action<PlayerInfo> connectHandler;
    private Action<int> disconnectHandler;

    private List<int> newPlayers = new List<int>();
    private string matchShortCode = string.Empty;
    public static string[] ProxyList;
    private int gameSparksVirtualGoodBuyInprogressCount;
    /// <summary>
    /// A counter rather than a flag, so overlapping purchases keep this true until each one has
    /// finished.
    /// </summary>
    public bool GameSparksVirtualGoodBuyInprogress { get { return gameSparksVirtualGoodBuyInprogressCount > 0; } }
    private static bool devToDevSessionInProgress;

    /// <summary>
    /// Runs forever once started. A failed or rejected fetch is retried after 2 seconds, and a
    /// valid list is refreshed after 300 seconds.
    /// </summary>
    private IEnumerator GetProxyList()
    {
        while (true)
        {
            UnityWebRequest www = UnityWebRequest.Get(Main.proxyListCheckerUrl);
            // Timeout in seconds, so a hung request fails into the 2-second retry path.
            www.timeout = 10;
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.LogError("Cannot get proxy list! Reason: " + www.error);
                yield return new WaitForSeconds(2);
            }
            else
            {
                bool success = false;
                // The same lock guards the writes to ProxyList and ProxyIndex in EnableProxyMode.
                lock (lockObject)
                {
                    // A body of 10 characters or fewer counts as a failure without being parsed.
                    if (www.downloadHandler.text != null && www.downloadHandler.text.Length > 10)
                    {
                        string[] list = www.downloadHandler.text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                        if (list.Length > 0)
                        {
                            success = true;
                            foreach (var item in list)
                            {
                                // Each line must be exactly "address:port" with a parsable IP and
                                // a 16-bit port. An address containing more colons splits into
                                // more than two parts and fails the check.
                                string[] split = item.Split(new[] { ':' });
                                IPAddress ip;
                                ushort port;
                                if (split.Length != 2 || !IPAddress.TryParse(split[0], out ip) || !ushort.TryParse(split[1], out port))
                                {
                                    // One bad line rejects the whole download, and ProxyList is
                                    // then set to null rather than keeping the good lines.
                                    success = false;
                                    Debug.LogError("Cannot get proxy list! Reason: invalid address " + item);
                                    break;
                                }
                            }

                            ProxyList = success ? list : null;
                            // The index is checked against the length of the downloaded list even
                            // when that list was rejected. For example, index 5 with 3 entries
                            // restarts at 0.
                            if (ProxyIndex >= list.Length)
                            {
                                ProxyIndex = 0;
                            }

                            if (success)
                            {
                                Debug.Log("Receive proxy list with " + ProxyList.Length + " items!");
                            }
                        }
                        else
                        {
                            Debug.Log("Receive empty proxy list!");
                        }

                    }
                    else
                    {
                        Debug.LogError("Cannot get proxy list! ");
                    }
                }

                // Reached for empty, too-short and invalid bodies as well as valid ones. Only a
                // valid list waits the long interval.
                yield return new WaitForSeconds(success ? 300 : 2);
            }
            www.Dispose();
        }
    }

    /// <summary>
    /// Returns the current credentials so that ReconnectWithAuthData can restore the same session
    /// later.
    /// </summary>
    public void GetAuthData(out string userId, out string accessToken)
    {
        userId = GS.GSPlatform.UserId;
        accessToken = GS.GSPlatform.AuthToken;
    }

    public void ReconnectWithAuthData(string userId, string accessToken)
    {
        // Disconnects first so the new user id and token are in place before GameSparks reconnects
        // with them.
        GS.Disconnect();
        GS.GSPlatform.UserId = userId;
        GS.GSPlatform.AuthToken = accessToken;
        GS.Reconnect();
        // Clears the flag so the profile is treated as not yet received for the restored account.
        ProfileReceived = false;
    }

    public void ResetMatchMakingStatus()
    {
        MatchMakingStatus = default(MatchMakingStatus);
    }

    /// <summary>
    /// A stored token older than this many minutes, measured from its saved UTC time, is replaced
    /// on the next launch.
    /// </summary>
    private const int MaxInactiveSessionDurationMinutes = 15;
    private string manualSessionToken;
    private float lastManualSessionTokenActivityTime;
    private float lastManualSessionTokenSaveTime;
    private bool successUpdatedManualSessionToken;
    private bool manualSessionTokenSendInProgress;
    private bool alreadySentAnyManualSessionToken;

    private long playerCreationTimestamp;
    public DateTime PlayerCreationTime
    {
        // playerCreationTimestamp is milliseconds since the Unix epoch in UTC, and the current
        // local offset is added to it. For example, 86,400,000 ms is one day after the epoch, and
        // with a +3 h offset that gives 03:00 local time on that day.
        get { return new DateTime(1970, 1, 1) + TimeSpan.FromMilliseconds(playerCreationTimestamp) + (DateTime.Now - DateTime.UtcNow); }
    }

    private void Awake()
    {
        // Load saved manual session token or generate the new one
        var storedTime = PlayerPrefs.GetString("ManualSessionTokenTime");
        // A new token is made when no time is stored, the time cannot be parsed, or it is more
        // than 15 minutes old. For example, a token saved 20 minutes ago is replaced. The time is
        // written and read with the current culture's format.
        if (string.IsNullOrEmpty(storedTime) || !DateTime.TryParse(storedTime, out var dateTime) ||
            (DateTime.UtcNow - dateTime).TotalMinutes > MaxInactiveSessionDurationMinutes)
        {
            ResetManualSessionToken();
        }
        else
        {
            manualSessionToken = PlayerPrefs.GetString("ManualSessionToken");
            lastManualSessionTokenActivityTime = lastManualSessionTokenSaveTime = Time.unscaledTime;

            // Refreshing the stored time restarts the 15-minute window, so a relaunch soon after
            // keeps the same token. No PlayerPrefs.Save call is made on this path.
            storedTime = DateTime.UtcNow.ToString();
            PlayerPrefs.SetString("ManualSessionTokenTime", storedTime);

            // A stored time with no token falls back to generating a new one.
            if (string.IsNullOrEmpty(manualSessionToken))
            {
                Debug.LogError("Could not read manual session token!");
                ResetManualSessionToken();
            }
        }

        // Analytics are initialised only for preview or approved clients, but the events below are
        // sent in either case.
        if (GameSparksSettings.PreviewBuild || Client.ClientSourceApprover.IsClientSourceApproved)
        {
            InitAnalytics();
        }
        var applicationStartAnalitics = new AnalyticsData("ApplicationStart")
            .AddParam("InstallModeNum", (int)Application.installMode)
            .AddParam("InstallModeStr", Application.installMode.ToString())
            .AddParam("InstallerName", Application.installerName)
            .AddParam("ApplicationVersion", Application.version)
            .AddParam("ObbDownloadTryCount", PlayerPrefs.GetInt("ObbCounter"));
        
        SendAnalyticsEvent(applicationStartAnalitics);
        // Adds 1 to the user's sessionNum counter on each application start.
        var userParams = new Dictionary<string, object> { { "sessionNum", 1 } };
        IncAnalyticsUserData(userParams);

        var clientInfo = new Dictionary<string, object> { { "ObbDownloadTryCount", PlayerPrefs.GetInt("ObbCounter") } };
        SetAnalyticsUserData(clientInfo);

        // Created here, before Start runs, so SetLevelsInfo and SetVirtualGoodsInfo always have
        // objects to fill.
        virtualGoodsInfo = new VirtualGoodsInfo();
        QuestCampaignConfig = new Client.Lobby.QuestCampaign.EntityCollection<Client.Lobby.QuestCampaign.ConfigEntity>();
        LevelsInfo = new LevelsInfo();
    }

    /// <summary>
    /// Builds the token from 16 random characters followed by the current UTC file time, and
    /// repeats until it differs from the current token.
    /// </summary>
    private void ResetManualSessionToken()
    {
        var storedTime = DateTime.UtcNow.ToString();
        string newToken;
        do
        {
            newToken = Utility.RandomString(16) + DateTime.UtcNow.ToFileTime();
        }
        while (newToken == manualSessionToken);

        manualSessionToken = newToken;

        PlayerPrefs.SetString("ManualSessionTokenTime", storedTime);
        PlayerPrefs.SetString("ManualSessionToken", manualSessionToken);
        // Saved at once, so the new token survives a crash right after creation.
        PlayerPrefs.Save();

        lastManualSessionTokenActivityTime = lastManualSessionTokenSaveTime = Time.unscaledTime;
        // The new token starts out as not yet successfully updated.
        successUpdatedManualSessionToken = false;
    }

    void Start()
    {
        // AppsFlyer starts only when a dev key is configured. A null AppsFlyer id is replaced by a
        // fixed placeholder before it goes to analytics.
        if (!string.IsNullOrEmpty(GameSparksSettings.AnalyticsConfig.AppsFlyerDevKey))
        {
            Debug.Log("Init AppsFlyer!" +
                      " Package name: " + Application.identifier);
            AppsFlyer.setAppsFlyerKey(GameSparksSettings.AnalyticsConfig.AppsFlyerDevKey);
            AppsFlyer.setIsDebug(true);
            AppsFlyer.setAppID(Application.identifier);
            AppsFlyer.init(GameSparksSettings.AnalyticsConfig.AppsFlyerDevKey, "AppsFlyerTrackerCallbacks");
            string appsFlyerId = AppsFlyer.getAppsFlyerId();
            if (appsFlyerId == null)
            {
                appsFlyerId = "unknown_apps_flyer_id";
            }
            var extraUserData = new Dictionary<string, object> { { "AppsFlyerId", appsFlyerId } };
            analytics.SetUserData(extraUserData);
        }

        gameSparksRtUnity = GetComponent<GameSparksRTUnity>();
        handlers = new Dictionary<PacketKind, Action<IIncomingPacket>>();

        // The profile is created here rather than in Awake. Everything that writes to it,
        // including the VirtualGoodsInfo setter, must run after Start.
        localProfile = new Profile();
        // Only the first status comes from here. Later changes come through
        // GameSparksAvailableListener.
        if (GS.Available)
        {
            lobbyNetworkStatus = LobbyNetworkStatus.Connected;
        }
        else
        {
            lobbyNetworkStatus = LobbyNetworkStatus.Disconnected;
        }

        // These two are plain assignments that replace any earlier listener, while the message
        // listeners below are added with +=.
        GS.GameSparksAvailable = GameSparksAvailableListener;
        SessionTerminatedMessage.Listener = SessionTerminatedListener;
        MatchUpdatedMessage.Listener += UpdateMatchListener;
        MatchFoundMessage.Listener += MatchFoundListener;
        MatchNotFoundMessage.Listener += MatchNotFoundListener;
        ScriptMessage.Listener += ScriptMessageListener;

        // China builds always route traffic through the proxy.
        if (Main.isChinaBuild)
        {
            EnableProxyMode();
        }

        GooglePlayApi.Init(new GooglePlayService());
        Main.InitAdvertisementProvider(AdvertisementProvider.Instance);
        // Done last, so the interfaces are published only after the handlers, profile and
        // listeners exist.
        Main.InitNetworkInterfaces(this, this);
    }

    /// <summary>
    /// Runs only once, guarded by proxyModeEnabled. A custom server becomes a one-entry list;
    /// otherwise the list is downloaded by GetProxyList.
    /// </summary>
    public void EnableProxyMode()
    {
        if (proxyModeEnabled)
        {
            return;
        }
        Debug.Log("ENABLE PROXY");
        if (!string.IsNullOrEmpty(Main.customProxyServer))
        {
            lock (lockObject)
            {
                ProxyList = new string[] { Main.customProxyServer };
                ProxyIndex = 0;
            }
        }
        else
        {
            StartCoroutine(GetProxyList());
        }

        // The proxy hooks are set straight away, even while the downloaded list has not arrived
        // yet.
        ProxyTool.TcpProxy = TcpProxy;
        ProxyTool.UdpProxy = UdpProxy;
        proxyModeEnabled = true;
    }

    private IPEndPoint TcpProxy(IPEndPoint endPoint)
    {
        return ProxyAddress.GetTcp(endPoint);
    }

    /// <summary>
    /// The UDP proxy key is the profile id followed by the match id, for example "abc" + "m1" gives
    /// "abcm1". A missing part is replaced by a new GUID, so such a key differs on every call.
    /// </summary>
    private IPEndPoint UdpProxy(IPEndPoint endPoint)
    {
        string proxyKeyBase = localProfile.id;
        if (string.IsNullOrEmpty(proxyKeyBase))
        {
            Debug.LogWarning("User id not found! Generate unique key");
            proxyKeyBase = Guid.NewGuid().ToString("N");
        }

        string matchId = null;
        if (matchInfo != null)
        {
            matchId = matchInfo.matchId;
        }

        if (string.IsNullOrEmpty(matchId))
        {
            Debug.LogWarning("Match id not found! Generate unique key");
            matchId = Guid.NewGuid().ToString("N");
        }
        proxyKeyBase += matchId;

        return ProxyAddress.GetUdp(proxyKeyBase, endPoint);
    }

    /// <summary>
    /// Throws rather than returning, so callers must already be connected.
    /// </summary>
    private void CheckConnection()
    {
        if (lobbyNetworkStatus != LobbyNetworkStatus.Connected)
        {
            throw new System.Exception("Lobby connection is not open!");
        }
    }

    /// <summary>
    /// Checks the connection before authorization, so a disconnected client gets the connection
    /// error.
    /// </summary>
    private void CheckConnectionAndAuthorization()
    {
        CheckConnection();

        if (!IsAuthorized)
        {
            throw new System.Exception("Not authorized!");
        }
    }

    /// <summary>
    /// Entry i of characterCards becomes the owned amount of the good named "Character" + i. For
    /// example, [0, 3] sets Character0 to 0 and Character1 to 3. The listeners are notified only
    /// after every entry is written.
    /// </summary>
    private void SetMatchResult(MatchResultInfo rewardInfo)
    {
        MatchResultInfo = rewardInfo;

        for (int i = 0; i < rewardInfo.characterCards.Length; ++i)
        {
            var newInfo = VirtualGoodsInfo.GetVirtualGoodInfo("Character" + i);
            newInfo.initialized = true;
            newInfo.possessionAmount = rewardInfo.characterCards[i];
            newInfo.name = "Character" + i;
            VirtualGoodsInfo.SetVGood(newInfo);
        }

        if (OnMatchResultReceived != null)
        {
            OnMatchResultReceived();
        }
    }

    private void SendMatchResultAnalytic(MatchResultInfo rewardInfo)
    {
        float receivedSilver = 0;
        float receivedRating = 0;
        float receivedExp = 0;

        if (rewardInfo != null)
        {
            if (rewardInfo.reward != null && rewardInfo.reward.currencies != null)
            {
                // Adds up every currency entry named "Silver", so duplicate entries are summed.
                foreach (RewardInfo.VirtualGood item in rewardInfo.reward.currencies)
                {
                    if (item.name.Equals("Silver"))
                    {
                        receivedSilver += item.quantity;
                    }
                }
            }
            receivedRating = rewardInfo.receivedRating;
            receivedExp = rewardInfo.receivedExp;
        }
        var matchFinishedAnaliticsData = new AnalyticsData("MatchResultReceived")
                                        .AddParam("Silver", receivedSilver)
                                        .AddParam("Rating", receivedRating)
                                        .AddParam("Experience", receivedExp);

        var rewards = new Dictionary<string, int>
        {
            { "Silver", (int) receivedSilver },
            { "Rating", (int) receivedRating },
            { "Experience", (int) receivedExp },
        };
        ProgressionEventParams progressionEventParams = new ProgressionEventParams()
                                                            .SetDifficulty(1)
                                                            .SetEarned(rewards)
                                                            .SetSuccessfulCompletion(true);
        EndAnalyticProgression(ProgressionLocation.Game, progressionEventParams);

        // A level-up is assumed when the experience before this match was below the current
        // level's requirement. For example, with a requirement of 1000, 1050 experience and 100
        // received, 950 < 1000, so the level-up event is sent.
        int totalLevelExpRequirement = LevelsInfo.GetLevelInfo(LocalProfile.LevelInfo.level).expRequirement;
        if (LocalProfile.LevelInfo.experience - rewardInfo.receivedExp < totalLevelExpRequirement)
        {
            SendAnalyticLevelUp();
        }

        analytics.ResourceAccrual((int)receivedSilver, "Silver", false);
        analytics.ResourceAccrual((int)receivedRating, "Rating", false);
        analytics.ResourceAccrual((int)receivedExp, "Experience", false);
        SendAnalyticsEvent(matchFinishedAnaliticsData);

        LeagueInfo currentLeagueInfo = LocalProfile.ratingSystemInfo.GetCurrentLeagueInfo();
        // Subtracting the reward gives the score before the match. If that score lies outside the
        // current league's range, the league changed. For example, with a range of 200–299, a
        // score of 210 and 20 received, 190 is outside, so LeagueReceived is sent.
        float totalScore = LocalProfile.ratingSystemInfo.score - rewardInfo.receivedRating;
        if (totalScore < currentLeagueInfo.minPoints || totalScore > currentLeagueInfo.maxPoints)
        {
            RatingSystemInfo.UserRatingDetails userRatingDetails = LocalProfile.ratingSystemInfo.GetUserRatingDetails();
            var leagueAnalitics =
                new AnalyticsData("LeagueReceived")
                    .AddParam("rankNum", userRatingDetails.currentRankNum)
                    .AddParam("leagueNum", userRatingDetails.currentLeagueNum)
                    .AddParam("increased", rewardInfo.receivedRating > 0);
            SendAnalyticsEvent(leagueAnalitics);
        }
    }

    private void SendAnalyticLevelUp()
    {
        var resources = new Dictionary<string, int>
        {
            { "Silver", (int) LocalProfile.silver },
            { "Rating", (int) LocalProfile.ratingSystemInfo.score },
            { "Experience", LocalProfile.LevelInfo.experience },
        };
        analytics.LevelUp(LocalProfile.LevelInfo.level, resources);
    }

    /// <summary>
    /// Asks the server to count one more played match and stores the returned totals.
    /// </summary>
    public void IncreasePlayedMatchCount()
    {
        new LogEventRequest()
            .SetEventKey("increase_played_match_count")
            .Send((LogEventResponse resp) =>
            {
                weeklyEventUpdateStatus = UpdateWeeklyEventStatus.Default;
                if (resp.HasErrors)
                {
                    // Only this specific error message triggers a resend. Any other error is
                    // logged only.
                    if (resp.Errors.ContainsKey("message") && resp.Errors.GetString("message") == "RUNTIME_API_REQUESTS_PREVIEW_SECOND")
                    {
                        IncreasePlayedMatchCount();
                    }
                    // Logged even when the request is resent, so one failure can produce both a
                    // log line and a retry.
                    Debug.LogError("increase_played_match_count request failed: " + resp.Errors.JSON);
                }
                else
                {
                    // Value throws if either key is missing from the script data.
                    PlayedMatchCount = resp.ScriptData.GetInt("PlayedMatchCount").Value;
                    MatchInCurrentSessionCount = resp.ScriptData.GetInt("MatchCountInSession").Value;
                }
            });
    }

    private void UpdateChestSlots(GSData scriptData)
    {
        // Each slot's SlotNum is set to its index in the parsed array.
        ChestSlotInfo[] slots = ParseChestSlotInfo(scriptData);
        for (int i = 0; i < slots.Length; ++i)
        {
            slots[i].SlotNum = i;
        }

        localProfile.ChestSlotsInfo.Slots = slots;

        if (OnChestSlotsUpdated != null)
        {
            OnChestSlotsUpdated();
        }
    }

    public event Action OnChestSlotsUpdated = null;
    private void ProcessAuthenticationResponse(AuthenticationResponse response)
    {
        // The analytics user is set up before the profile fields, and the clock sync starts before
        // sessionNum is read.
        var extraUserData = new Dictionary<string, object> { { "UserName", response.DisplayName } };
        analytics.SetUserData(extraUserData);
        analytics.SetUserId(response.UserId);
        var playerAuthenticatedEvent =
            new AnalyticsData("PlayerAuthenticated");
        SendAnalyticsEvent(playerAuthenticatedEvent);
        localProfile.id = response.UserId;
        localProfile.displayName = response.DisplayName;
        SetSkillSetInfo(response.ScriptData);
        SetCharacterUpgradeInfo(response.ScriptData);
        ClockSyncRequest();
        // Value throws if the response has no sessionNum.
        SessionNum = response.ScriptData.GetInt("sessionNum").Value;
    }

    /// <summary>
    /// The parser fills the existing instance in place. Assigning it back through the property
    /// raises Version and refreshes the boosters.
    /// </summary>
    private void SetVirtualGoodsInfo(GSData scriptData)
    {
        VirtualGoodsInfoParserGS.SetVirtualGoods(ref virtualGoodsInfo, scriptData);
        VirtualGoodsInfo = virtualGoodsInfo;
    }

    /// <summary>
    /// Throws when the levels JSON is missing or empty. Otherwise the old levels are cleared and
    /// replaced completely.
    /// </summary>
    private void SetLevelsInfo(GSData scriptData)
    {
        string levelsInfoData = scriptData.GetString("levelsInfo");
        if (string.IsNullOrEmpty(levelsInfoData))
        {
            throw new NullReferenceException("Levels info JSON is missing!");
        }
        var levelsInfoDeserialized = JsonUtility.FromJson<_LevelsInfoData>(levelsInfoData);

        LevelsInfo.Clear();
        for (int i = 0; i < levelsInfoDeserialized.levels.Length; ++i)
        {
            var levelDeserialized = levelsInfoDeserialized.levels[i];
            // Entries with a level below 1 are skipped.
            if (levelDeserialized.level < 1) continue;

            var levelInfo = new LevelInfo
            {
                level = levelDeserialized.level,
                expRequirement = levelDeserialized.expRequirement,
                currenciesReward = levelDeserialized.currenciesReward,
                vGoodsReward = levelDeserialized.vGoodsReward,
            };
            LevelsInfo.SetLevelInfo(levelInfo);
        }
    }

    private bool proxyModeEnabled;
    private bool updateServerVersionInProgress;

    /// <summary>
    /// Claims the currency reward for the current character, flagged as an ad reward when adsReward
    /// is true.
    /// </summary>
    public void ReceiveCharacterCurrencyResources(bool adsReward, Action<bool> callback)
    {
        new LogEventRequest()
            .SetEventKey("ReceiveCharacterCurrencyResources")
            .SetEventAttribute("adsReward", (adsReward ? 1 : 0))
            .SetEventAttribute("character", (int) localProfile.curCharacterType)
            .Send((resp) =>
            {
                if (resp.HasErrors)
                {
                    Debug.LogError(resp.Errors.JSON);
                    // Only this error message triggers a resend. Any other error reports false to
                    // the callback.
                    if (resp.Errors.ContainsKey("message") && resp.Errors.GetString("message") == "RUNTIME_API_REQUESTS_PREVIEW_SECOND")
                    {
                        ReceiveCharacterCurrencyResources(adsReward, callback);
                    }
                    else
                    {
                        if (callback != null)
                        {
                            callback(false);
                        }
                    }
                }
                else
                {
                    bool result = resp.ScriptData.GetBoolean("result") ?? false;
                    if (result)
                    {
                        // The silver is applied locally as the match's total silver, doubled for
                        // an ad reward. For example, 150 becomes 300 with an ad and stays 150
                        // without one.
                        int multiplier = adsReward ? 2 : 1;
                        int silver = MatchResultInfo.GetTotalSilver() * multiplier;
                        UpdateCurrencies((int) localProfile.gold, (int) localProfile.silver + silver, true, false);
                    }
                    if (callback != null)
                    {
                        // Called with the server's result, which is false when the result key is
                        // missing.
                        callback(result);
                    }
                }
            });

    }

    /// <summary>
    /// Unlike ReceiveCharacterCurrencyResources, the callback is called without a null check and
    /// receives null on any error.
    /// </summary>
    public void GiveAdvertisementRewardInShop(Action<RewardInfo> callback)
    {
        new LogEventRequest()
            .SetEventKey("give_advertisement_reward_in_shop")
            .Send((resp) =>
            {
                if (resp.HasErrors)
                {
                    Debug.LogError(resp.Errors.JSON);
                    callback(null);
                }
                else
                {
                    int silver = resp.ScriptData.GetInt("silver_count").Value;
                    string skill = resp.ScriptData.GetString("reward_skill");

                    // Wraps the server's silver count and its single reward skill, with quantity
                    // 1, in a RewardInfo for the callback.
                    RewardInfo rewardInfo = new RewardInfo
                                                {
                                                    currencies = new RewardInfo.VirtualGood[]
                                                    {
                                                        new RewardInfo.VirtualGood
                                                        {
                                                            name = "Silver",
                                                            quantity = silver
                                                        }
                                                    },
                                                    VGoods = new RewardInfo.VirtualGood[]
                                                    {
                                                        new RewardInfo.VirtualGood
                                                        {
                                                            name = skill,
                                                            quantity = 1
                                                        }
                                                    }
                                                };
                    callback(rewardInfo);
                    // The profile is reloaded after the callback, so the callback sees profile
                    // data from before this reward.
                    UpdateProfile();
                }
            });
    }

    #endregion
}
