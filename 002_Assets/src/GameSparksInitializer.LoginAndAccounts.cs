/*
 * Turns GameSparks response data into client profile objects and runs the login and
 * account-linking flows against the GameSparks backend. The parsing helpers read GSData fields
 * into chest slots, rewards, currencies, rating info and per-character data, and write the results
 * into localProfile and virtualGoodsInfo. Each login method sends an authentication request. The
 * device-based flows can follow up with a second AuthenticationRequest that uses credentials
 * returned by the server. Errors are carried in the response object rather than thrown, and each
 * path hands it to the caller's callback. The linking methods save ProfileReceived and the
 * platform user id and auth token first, so they can put them back when the request resolves to a
 * different account.
 */
using Assets.Scripts.Network;
using System;
using System.Collections.Generic;
using Client;
using Client.Analytics;
using Client.Lobby;
using Client.MainMenu;
using Client.MainMenu.UI;
using Client.Network;
using Client.Network.Game;
using Client.Network.Lobby;
using Client.Network.Responses.Lobby;
using Client.Network.Responses;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SocialPlatforms;

public partial class GameSparksInitializer: Client.Network.Lobby.ILobbyNetwork, Client.Network.Game.IGameNetwork
{
	/// <summary>
	/// Builds one ChestSlotInfo per entry of the "chestsInfo" string list and pairs entry i with
	/// endTimes[i], so endTimes needs at least as many entries. When chestsInfo is missing, the raw
	/// JSON is reported as an analytics event and an empty array comes back, because the loop then
	/// runs zero times.
	/// </summary>
	private ChestSlotInfo[] ParseChestSlotInfo(GSData gsData)
	{
		List<string> chestsInfo = gsData.GetStringList("chestsInfo");
		List<long> endTimes = gsData.GetLongList("endTimes");

		ChestSlotInfo[] chestSlotsInfo;
		if (chestsInfo == null)
		{
			AnalyticsData data = new AnalyticsData("ParseChestSlotCrash");
			data.Params.Add("JSON", gsData.JSON);
			SendAnalyticsEvent(data);
			chestSlotsInfo = new ChestSlotInfo[0];
		}
		else
		{
			chestSlotsInfo = new ChestSlotInfo[chestsInfo.Count];
		}

		for (int i = 0; i < chestSlotsInfo.Length; i++)
		{
			// End times arrive as epoch milliseconds and are shifted by ServerTimeDiff. For
			// example, 60000 ms with a ServerTimeDiff of 5 seconds gives 1970-01-01 00:00:55.
			TimeSpan endTime = TimeSpan.FromMilliseconds((double)endTimes[i]);

			DateTime dtEnd = new DateTime(1970, 1, 1) + endTime - ServerTimeDiff;

			// The literal string "null" marks an empty slot and yields a default ChestInfo instead
			// of going through JsonUtility.
			ChestInfo chest = chestsInfo[i] == "null" ? new ChestInfo() : JsonUtility.FromJson<ChestInfo>(chestsInfo[i]);

			chestSlotsInfo[i] = new ChestSlotInfo()
			{
				chest = chest,
				endTime = dtEnd,
			};
		}

		return chestSlotsInfo;
	}

	/// <summary>
	/// Reads rewards from structured lists rather than a JSON string. Currencies come from
	/// "currencies", and goods come from "items" with "vgoods" as the fallback key. A missing list
	/// leaves that array at RewardInfo's default. Each entry must carry a quantity, because the
	/// cast from the nullable value throws if it is absent.
	/// </summary>
	private static RewardInfo ParseRewardInfoFromGsData(GSData gsData)
	{
		RewardInfo rewardInfo = new RewardInfo();

		var currencyInfo = gsData.GetGSDataList("currencies");
		if (currencyInfo != null)
		{
			rewardInfo.currencies = new RewardInfo.VirtualGood[currencyInfo.Count];
			int i = 0;
			foreach (GSData currency in currencyInfo)
			{
				rewardInfo.currencies[i++] = new RewardInfo.VirtualGood()
				{
					name = currency.GetString("name"),
					quantity = (int)currency.GetInt("quantity"),
				};
			}
		}

		var weaponsInfo = gsData.GetGSDataList("items");
		if (weaponsInfo == null)
		{
			weaponsInfo = gsData.GetGSDataList("vgoods");
		}
		if (weaponsInfo != null)
		{
			rewardInfo.VGoods = new RewardInfo.VirtualGood[weaponsInfo.Count];
			int i = 0;
			foreach (GSData weapon in weaponsInfo)
			{
				rewardInfo.VGoods[i++] = new RewardInfo.VirtualGood()
				{
					name = weapon.GetString("name"),
					quantity = (int)weapon.GetInt("quantity"),
				};
			}
		}

		// Missing experience or battleTokens fields become 0.
		rewardInfo.experience = gsData.GetInt("experience") ?? 0;
		rewardInfo.battleTokens = gsData.GetInt("battleTokens") ?? 0;

		return rewardInfo;
	}

	/// <summary>
	/// Reads the reward from a single "rewardInfoJSON" string. It returns null when the field is
	/// absent or empty, so callers have to check for null.
	/// </summary>
	private RewardInfo ParseRewardInfo(GSData gsData)
	{
		String rewardInfoJSON = gsData.GetString("rewardInfoJSON");

		if (string.IsNullOrEmpty(rewardInfoJSON))
		{
			return null;
		}

		return JsonUtility.FromJson<RewardInfo>(rewardInfoJSON);
	}

	/// <summary>
	/// CurrenciesParserGS does the field extraction, and its gold and silver totals go straight to
	/// UpdateCurrencies.
	/// </summary>
	private void ParseAndUpdateCurrencies(GSData gsData, bool sendAnalytics, bool inAppPurchase = false)
	{
		var currencyParser = new CurrenciesParserGS(gsData);

		UpdateCurrencies(currencyParser.GoldAmount, currencyParser.SilverAmount, sendAnalytics, inAppPurchase);
	}

	/// <summary>
	/// Overwrites the profile's gold and silver with the server totals and mirrors them into
	/// virtualGoodsInfo as the "Silver" and "Gold" goods. Only increases are reported to analytics.
	/// For example, gold going from 100 to 150 reports 50.
	/// </summary>
	private void UpdateCurrencies(int gold, int silver, bool sendAnalytics, bool inAppPurchase = false)
	{
		uint gold_last = localProfile.gold;
		uint silver_last = localProfile.silver;

		localProfile.gold = (uint)gold;
		localProfile.silver = (uint)silver;
		virtualGoodsInfo.SetVGood(new VirtualGoodInfo() { name = "Silver", possessionAmount = (int)localProfile.silver, initialized = true });
		virtualGoodsInfo.SetVGood(new VirtualGoodInfo() { name = "Gold", possessionAmount = (int)localProfile.gold, initialized = true });

		if (sendAnalytics)
		{
			// The difference is taken in uint and then cast to int. A drop from 100 to 40
			// therefore wraps and casts to -60, which the > 0 check below skips.
			int changed_gold = (int)(localProfile.gold - gold_last);
			int changed_silver = (int)(localProfile.silver - silver_last);

			if (changed_gold > 0)
			{
				analytics.ResourceAccrual(changed_gold, "Gold", inAppPurchase);
			}
			if (changed_silver > 0)
			{
				analytics.ResourceAccrual(changed_silver, "Silver", inAppPurchase);
			}
		}
	}

	/// <summary>
	/// Parses the "RatingSystemInfo" JSON into the profile. An empty value or the literal "null"
	/// string leaves the existing info in place and raises no event.
	/// </summary>
	private void UpdateRatingSystemInfo(GSData gsData)
	{
		String ratingSystemInfoJson = gsData.GetString("RatingSystemInfo");

		if (String.IsNullOrEmpty(ratingSystemInfoJson) || ratingSystemInfoJson.Equals("null"))
		{
			return;
		}

		localProfile.ratingSystemInfo = JsonUtility.FromJson<RatingSystemInfo>(ratingSystemInfoJson);


		// Marks each participant in every rank whose id equals the profile id as the local player.
		// All others get false.
		for (int i = 0; i < localProfile.ratingSystemInfo.rankParticipants.Length; i++)
		{
			RankParticipants rankParticipants = localProfile.ratingSystemInfo.rankParticipants[i];

			for (int j = 0; j < rankParticipants.participants.Length; j++)
			{
				rankParticipants.participants[j].isLocalPlayer = rankParticipants.participants[j].id == localProfile.id;
			}
		}

		// Raised only after the local-player flags are set, so handlers see them already updated.
		if (this.OnRatingSystemInfoUpdated != null)
		{
			this.OnRatingSystemInfoUpdated();
		}
	}

	/// <summary>
	/// Starts with a device authentication request. If that fails but the error payload carries a
	/// "Login" value, that login and the "Password" value are used for a normal
	/// AuthenticationRequest. The callback is then invoked from that nested response instead.
	/// </summary>
	public void LoginGuest(Action<LoginResponse> callback)
	{
		new DeviceAuthenticationRequest().Send((resp) =>
		{
			LoginResponse response = new LoginResponse();

			if (resp.HasErrors)
			{
				String login = resp.Errors.GetString("Login");
				String password = resp.Errors.GetString("Password");
				if (String.IsNullOrEmpty(login))
				{
					string error = resp.Errors.GetString("error");
					// A timeout is only logged as a warning. response.error stays unset, so the
					// callback receives a response with no error.
					if (error != null && error.Equals("timeout"))
					{
						Debug.LogWarning(resp.Errors.JSON);
					}
					else
					{
						response.error = resp.Errors.JSON;
					}
				}
				else
				{
					new AuthenticationRequest()
						.SetUserName(login)
						.SetPassword(password)
						.Send((authResp) =>
						{
							if (authResp.HasErrors)
							{
								string error = authResp.Errors.GetString("error");
								if (error != null && error.Equals("timeout"))
								{
									Debug.LogWarning(authResp.Errors.JSON);
								}
								else
								{
									response.error = authResp.Errors.JSON;
								}
							}
							else
							{
								ProcessAuthenticationResponse(authResp);
							}

							// Exceptions thrown by the callback are caught and logged here, so
							// they do not escape the GameSparks response handler.
							try
							{
								callback(response);
							}
							catch (System.Exception e)
							{
								Debug.LogError("Login callback error: " + e);
							}
						});
					// Returning here keeps the outer handler from invoking the callback a second
					// time before the nested request answers.
					return;
				}
			}
			else
			{
				ProcessAuthenticationResponse(resp);
			}

			try
			{
				callback(response);
			}
			catch (System.Exception e)
			{
				Debug.LogError("Login callback error: " + e);
			}
		});
	}

	/// <summary>
	/// Clears ProfileReceived and generalNewsfeed before sending the request.
	/// ProcessAuthenticationResponse runs only when the response has no errors.
	/// </summary>
	public void Login(String login, String password, Action<LoginResponse> callback)
	{
		ProfileReceived = false;
		generalNewsfeed = null;

		new AuthenticationRequest()
			.SetUserName(login)
			.SetPassword(password)
			.Send((resp) =>
			{
				LoginResponse response = new LoginResponse();

				if (resp.HasErrors)
				{
					string error = resp.Errors.GetString("error");
					if (error != null && error.Equals("timeout"))
					{
						Debug.LogWarning(resp.Errors.JSON);
					}
					else
					{
						response.error = resp.Errors.JSON;
					}
				}
				else
				{
					ProcessAuthenticationResponse(resp);
				}

				try
				{
					callback(response);
				}
				catch (System.Exception e)
				{
					Debug.LogError("LoginGuest callback error: " + e);
				}
			});
	}

	/// <summary>
	/// Sends the token as the "VkAccessToken" segment of a device authentication request. The
	/// server's outcome comes back through the error fields.
	/// </summary>
	public void LoginVk(String vkAccessToken, Action<LoginResponse> callback)
	{
		ProfileReceived = false;
		generalNewsfeed = null;
		Debug.Log("AUTH VK!");

		new DeviceAuthenticationRequest()
			.SetSegments(new GSRequestData(
				new Dictionary<string, object>() {{"VkAccessToken", vkAccessToken}}))
			.Send((resp) =>
		{
			LoginResponse response = new LoginResponse();

			if (resp.HasErrors)
			{
				// An error whose VkError is exactly "Success" means the server returned
				// credentials in ScriptData ("AccountUserName", "AccountPassword"), and those are
				// used for a normal login. Any other VkError, or none at all, is handled as a
				// failure.
				var result = resp.Errors.GetString("VkError");
				if (result == null || result != "Success")
				{
					string error = resp.Errors.GetString("error");
					if (error != null && error.Equals("timeout"))
					{
						Debug.LogWarning(resp.Errors.JSON);
					}
					else
					{
						response.error = resp.Errors.JSON;
					}
				}
				else
				{
					new AuthenticationRequest()
						.SetUserName(resp.ScriptData.GetString("AccountUserName"))
						.SetPassword(resp.ScriptData.GetString("AccountPassword"))
						.Send((authResp) =>
						{
							if (authResp.HasErrors)
							{
								string error = authResp.Errors.GetString("error");
								if (error != null && error.Equals("timeout"))
								{
									Debug.LogWarning(authResp.Errors.JSON);
								}
								else
								{
									response.error = authResp.Errors.JSON;
								}
							}
							else
							{
								ProcessAuthenticationResponse(authResp);
							}

							try
							{
								callback(response);
							}
							catch (System.Exception e)
							{
								Debug.LogError("LoginVK callback error: " + e);
							}
							return;
						});
					return;
				}
			}
			else
			{
				ProcessAuthenticationResponse(resp);
			}

			try
			{
				callback(response);
			}
			catch (System.Exception e)
			{
				Debug.LogError("LoginVK callback error: " + e);
			}
		});
	}

	/// <summary>
	/// Exchanges authCode through GooglePlayConnectRequest, using the social platform's local user
	/// name as the display name without syncing it. Unlike the other logins, every error here,
	/// timeouts included, is put into response.error.
	/// </summary>
	public void LoginGooglePlay(String authCode, Action<LoginResponse> callback)
	{
		ProfileReceived = false;
		generalNewsfeed = null;

		var request = new GooglePlayConnectRequest();
		request.SetCode(authCode)
			.SetDisplayName(Social.localUser.userName)
			.SetSyncDisplayName(false)
			.SetRedirectUri("http://www.gamesparks.com/oauth2callback")
		.Send((resp) =>
		{
				LoginResponse response = new LoginResponse();

				if (resp.HasErrors)
				{
					response.error = resp.Errors.JSON;
				}
				else
					ProcessAuthenticationResponse(resp);

				try
				{
					callback(response);
				}
				catch (System.Exception e)
				{
					Debug.LogError("LoginGooglePlay callback error: " + e);
				}
			});
	}

	/// <summary>
	/// Sends a "link_vk_account" log event with the token and the mode as an int, and the server
	/// answers with a result code in ScriptData. ProfileReceived is cleared for the request and
	/// restored only for OtherAccountNotReplaced, the result that keeps the current account.
	/// </summary>
	public void LinkVkAccountRequest(String vkAccessToken, LinkAccountMode linkAccountMode, Action<LinkAccountResponse> callback)
	{
		bool currentProfileReceived = ProfileReceived;
		ProfileReceived = false;
		generalNewsfeed = null;

		new LogEventRequest()
			.SetEventKey("link_vk_account")
			.SetEventAttribute("vk_access_token", vkAccessToken)
			.SetEventAttribute("link_account_mode", (int)linkAccountMode)
			.Send((resp) =>
			{
				LinkAccountResponse response = new LinkAccountResponse();

				if (resp.HasErrors)
				{
					string error = resp.Errors.GetString("error");
					if (error != null)
					{
						Debug.LogWarning(resp.Errors.JSON);
					}
					// Every error, timeouts included, is passed to the caller. The log line is
					// added only when an "error" field exists.
					response.error = resp.Errors.JSON;
				}
				else
				{
					response.result = (LinkAccountResponse.Result)resp.ScriptData.GetInt("result");

					if (response.result == LinkAccountResponse.Result.OtherAccountNotReplaced)
					{
						ProfileReceived = currentProfileReceived;

						response.existsAccountName = resp.ScriptData.GetString("name");
						// These paths read no level from ScriptData, so the level is set to -1.
						response.existsAccountLevel = -1;
					}
					else if (response.result == LinkAccountResponse.Result.ReturnedOtherAccount)
					{
						response.login = resp.ScriptData.GetString("login");
						response.password = resp.ScriptData.GetString("password");
					}
					else if (response.result == LinkAccountResponse.Result.LinkedToCurrentAccount)
					{
						response.existsAccountName = resp.ScriptData.GetString("name");
						response.existsAccountLevel = -1;
					}

				}
					
				try
				{
					callback(response);
				}
				catch (System.Exception e)
				{
					Debug.LogError("LinkVkAccountRequest callback error: " + e);
				}
			});
	}

	/// <summary>
	/// Saves the platform UserId and AuthToken before connecting. They are written back on an error
	/// and whenever the connect resolves to a different user that is not kept. Under UseOther the
	/// returned account is kept and nothing is restored.
	/// </summary>
	public void LinkGooglePlayAccountRequest(String authCode, LinkAccountMode linkAccountMode, Action<LinkAccountResponse> callback)
	{
		bool currentProfileReceived = ProfileReceived;
		ProfileReceived = false;
		generalNewsfeed = null;

		var request = new GooglePlayConnectRequest();

		// The display name is synced only when the profile has never changed its name
		// (countOfChangedNames == 0).
		request.SetCode(authCode)
			.SetDisplayName(Social.localUser.userName)
			.SetSyncDisplayName(localProfile.countOfChangedNames == 0)
			.SetRedirectUri("http://www.gamesparks.com/oauth2callback");
		string lastUserId = GameSparks.Core.GS.GSPlatform.UserId;
		string lastAccessToken = GameSparks.Core.GS.GSPlatform.AuthToken;

		request.Send((resp) =>
		{
			LinkAccountResponse response = new LinkAccountResponse();

			if (resp.HasErrors)
			{
				var result = resp.Errors.GetString("accessToken");
				// An ACCOUNT_ALREADY_LINKED error disconnects the "GY" social system and disables
				// Authorization and LobbyNetworkManager. It then shuts GameSparks down, restores
				// the saved credentials, reconnects, and reports "require_repeat", or the
				// disconnect error if that request failed.
				if (result != null && result == "ACCOUNT_ALREADY_LINKED")
				{
					Debug.LogWarning("Another GP Account already linked! Try change. LinkMode: " + linkAccountMode);
					new SocialDisconnectRequest().SetSystemId("GY").Send((socialDisconnectResponse) =>
					{
						Debug.LogWarning("Another GP Account already linked! Try change. LinkMode: " + linkAccountMode);
						lobbyNetworkStatus = LobbyNetworkStatus.Disconnected;
						Authorization.enabled = false;
						LobbyNetworkManager.enabled = false;
						// The credentials are restored inside ShutDown's completion and before
						// Reconnect, so the reconnect runs with the previous session.
						GameSparks.Core.GS.Instance.ShutDown(() =>
						{
							GameSparks.Core.GS.GSPlatform.UserId = lastUserId;
							GameSparks.Core.GS.GSPlatform.AuthToken = lastAccessToken;
							GameSparks.Core.GS.Reconnect();
							if (socialDisconnectResponse.HasErrors)
							{
								Debug.LogWarning(socialDisconnectResponse.Errors.JSON);
								response.error = socialDisconnectResponse.Errors.JSON;
							}
							else
							{
								response.error = "require_repeat";
							}


							try
							{
								callback(response);
							}
							catch (System.Exception e)
							{
								Debug.LogError("LinkGoogleAccountRequest callback error: " + e);
							}
						});
					});
					return;
				}

				// For any other connect error, the saved credentials are written back directly,
				// without a shutdown or reconnect.
				Debug.LogError(resp.Errors.JSON);

				response.error = resp.Errors.JSON;
				GameSparks.Core.GS.GSPlatform.UserId = lastUserId;
				GameSparks.Core.GS.GSPlatform.AuthToken = lastAccessToken;
				try
				{
					callback(response);
				}
				catch (System.Exception e)
				{
					Debug.LogError("LinkGoogleAccountRequest callback error: " + e);
				}
			}
			else
			{
				// Under DontReplaceOther, a returned user id equal to the saved one means the
				// account is already linked to the current player.
				if (linkAccountMode == LinkAccountMode.DontReplaceOther)
				{
					if (resp.UserId == lastUserId)
					{
						response.result = LinkAccountResponse.Result.LinkedToCurrentAccount;
					}
					else
					{
						// AccountDetailsRequest is sent before the saved credentials are restored,
						// and they are restored inside its callback. On success, the other
						// account's display name and level (1 if missing) are reported and
						// ProfileReceived gets its earlier value back.
						new AccountDetailsRequest().Send((adResponse) =>
						{
							GameSparks.Core.GS.GSPlatform.UserId = lastUserId;
							GameSparks.Core.GS.GSPlatform.AuthToken = lastAccessToken;

							if (adResponse.HasErrors)
							{
								response.error = adResponse.Errors.JSON;
							}
							else
							{
								ProfileReceived = currentProfileReceived;
								response.result = LinkAccountResponse.Result.OtherAccountNotReplaced;
								response.existsAccountName = resp.DisplayName;
								response.existsAccountLevel = adResponse.ScriptData.GetInt("level") ?? 1;
							}

							try
							{
								callback(response);
							}
							catch (System.Exception e)
							{
								Debug.LogError("LinkGoogleAccountRequest callback error: " + e);
							}
						});
						return;
					}
				}
				else if (linkAccountMode == LinkAccountMode.UseOther)
				{
					response.result = LinkAccountResponse.Result.ReturnedOtherAccount;
				}
				else if (linkAccountMode == LinkAccountMode.ReplaceOther)
				{
					// Under ReplaceOther, a different returned user goes through the same
					// disconnect, shutdown, restore and reconnect sequence as the
					// ACCOUNT_ALREADY_LINKED error, ending with "require_repeat".
					Debug.Log("replace result ids: last " + lastUserId + " resp " + resp.UserId + " platform " + GameSparks.Core.GS.GSPlatform.UserId);

					if (lastUserId == resp.UserId)
					{
						response.result = LinkAccountResponse.Result.LinkedToCurrentAccount;
					}
					else
					{
						new SocialDisconnectRequest().SetSystemId("GY").Send((socialDisconnectResponse) =>
						{
							Debug.LogWarning("Another GP Account already linked! Try change. LinkMode: " + linkAccountMode);
							lobbyNetworkStatus = LobbyNetworkStatus.Disconnected;
							Authorization.enabled = false;
							LobbyNetworkManager.enabled = false;
							GameSparks.Core.GS.Instance.ShutDown(() =>
							{
								GameSparks.Core.GS.GSPlatform.UserId = lastUserId;
								GameSparks.Core.GS.GSPlatform.AuthToken = lastAccessToken;
								GameSparks.Core.GS.Reconnect();
								if (socialDisconnectResponse.HasErrors)
								{
									Debug.LogWarning(socialDisconnectResponse.Errors.JSON);
									response.error = socialDisconnectResponse.Errors.JSON;
								}
								else
								{
									response.error = "require_repeat";
								}


								try
								{
									callback(response);
								}
								catch (System.Exception e)
								{
									Debug.LogError("LinkGoogleAccountRequest callback error: " + e);
								}
							});
						});
						return;
					}
				}

				// Reached for LinkedToCurrentAccount and ReturnedOtherAccount. Paths that start
				// nested requests return earlier and invoke the callback themselves.
				try
				{
					callback(response);
				}
				catch (System.Exception e)
				{
					Debug.LogError("LinkGoogleAccountRequest callback error: " + e);
				}
			}
				
		});
	}

	/// <summary>
	/// Replaces the profile's characterData with one entry per "charactersData" item and expects
	/// that list to be present. Timestamps are epoch milliseconds added to 1970-01-01, with no
	/// ServerTimeDiff adjustment.
	/// </summary>
	private void SetCharactersData(GSData scriptData)
	{
		var charactersDataList = scriptData.GetGSDataList("charactersData");
		localProfile.characterData = new CharacterData[charactersDataList.Count];
		int i = 0;
		foreach (var data in charactersDataList)
		{
			var currencyMultiplierTemp = data.GetInt("currencyMultiplier");
			var currencyMultiplier = currencyMultiplierTemp.HasValue ? currencyMultiplierTemp.Value : 1;

			localProfile.characterData[i++] = new CharacterData()
			{
				energy = (int)data.GetNumber("energy"),
				lastEnergyRefreshTime = new DateTime(1970, 1, 1) + TimeSpan.FromMilliseconds((double)data.GetLong("lastEnergyRefreshTime")),
				moveSourceLocation = (int)data.GetNumber("moveSourceLocation"),
				moveTargetLocation = (int)data.GetNumber("moveTargetLocation"),
				moveStartTime = new DateTime(1970, 1, 1) + TimeSpan.FromMilliseconds((double)data.GetLong("moveStartTime")),
				moveFinishTime = new DateTime(1970, 1, 1) + TimeSpan.FromMilliseconds((double)data.GetLong("moveFinishTime")),
			};

			var resourcesGsData = data.GetGSData("resources");
			if (resourcesGsData != null)
			{
				var vgoodsGsData = resourcesGsData.GetGSData("vGoods");
				if (vgoodsGsData != null)
				{
					// Each key under "vGoods" is a good's name, and its value is read as a double
					// and truncated to int. Goods with an amount of zero are not stored.
					foreach (var vGoodJson in vgoodsGsData.BaseData)
					{
						VirtualGoodInfo vGood = new VirtualGoodInfo()
						{
							initialized = true,
							name = vGoodJson.Key,
							possessionAmount = (int)(double)vGoodJson.Value,
						};

						if (vGood.possessionAmount == 0) continue;

						// i was already incremented by the assignment above, so i - 1 is the entry
						// just created. For the first character, i is 1 here, so the index is 0.
						LocalProfile.characterData[i - 1].resources.SetVGood(vGood);
					}
				}  
			}
		}
	}

	/// <summary>
	/// Checks the connection, then asks for the current user's entries on five named leaderboards.
	/// Each leaderboard is reduced to a rank and a points value keyed by its name.
	/// </summary>
	public void PlayerStatsRequest(Action<Client.Network.Responses.Lobby.PlayerStatsResponse> callback)
	{
		CheckConnection();

		new GetLeaderboardEntriesRequest()
			.SetLeaderboards(new List<string>()
			{
				"total_kills_leaderboard",
				"total_matches_leaderboard",
				"traveled_distance_leaderboard",
				"weapons_picked_up_leaderboard",
				"total_wins_leaderboard",
			})
			.SetPlayer(GS.GSPlatform.UserId)
			.Send((resp) =>
			{
				Client.Network.Responses.Lobby.PlayerStatsResponse response = new Client.Network.Responses.Lobby.PlayerStatsResponse();

				if (resp.HasErrors)
				{
					string error = resp.Errors.GetString("error");
					if (error != null && error.Equals("timeout"))
					{
						Debug.LogWarning(resp.Errors.JSON);
					}
					else
					{
						response.error = resp.Errors.JSON;
					}
				}
				else
				{
					// With no callback, a successful response is dropped before any parsing.
					if (callback == null)
					{
						return;
					}

					Dictionary<string, Client.Network.Responses.Lobby.PlayerStatsResponse.PlayerStats> stats = new Dictionary<string, Client.Network.Responses.Lobby.PlayerStatsResponse.PlayerStats>();

					// Each leaderboard comes back as a top-level GSData field keyed by its name,
					// and fields that are not GSData are skipped.
					foreach (KeyValuePair<string, object> pair in resp.BaseData.BaseData)
					{
						GSData gsData = pair.Value as GSData;
						if (gsData == null)
						{
							continue;
						}

						string scorer = "scorer";
						foreach (string key in gsData.BaseData.Keys)
						{
							// Any key containing "scorer" holds the score, which is read as
							// points. The rank comes from the "rank" field.
							if (key.Contains(scorer))
							{
								Client.Network.Responses.Lobby.PlayerStatsResponse.PlayerStats stat = new Client.Network.Responses.Lobby.PlayerStatsResponse.PlayerStats()
								{
									name = pair.Key,
									rank = (int)gsData.GetInt("rank"),
									points = (int)gsData.GetLong(key),
								};

								// Entries are keyed by leaderboard name, so one scorer key per
								// leaderboard is expected, and Add throws if a name repeats.
								stats.Add(stat.name, stat);
							}
						}
					}

					response.stats = stats;
				}

				try
				{
					callback(response);
				}
				catch (System.Exception e)
				{
					Debug.LogError("PlayerStatsRequest callback error: " + e);
				}
			});
	}
}
