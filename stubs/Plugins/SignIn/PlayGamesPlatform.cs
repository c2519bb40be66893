// Stand-in for the Google Play Games plugin (GooglePlayGames.PlayGamesPlatform): the social platform Activate makes Social's; signs in the local user at once; server auth codes are local strings; not Google's code.
using System;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames {
	public class PlayGamesPlatform : ISocialPlatform {
		public static bool DebugLogEnabled { get; set; }

		private static PlayGamesClientConfiguration configuration;
		private static PlayGamesPlatform instance;

		private readonly PlayGamesLocalUser user = new PlayGamesLocalUser();
		private int authCodeCount;

		private PlayGamesPlatform() {
		}

		public ILocalUser localUser => user;

		public static void InitializeInstance(PlayGamesClientConfiguration configuration) {
			PlayGamesPlatform.configuration = configuration;
		}

		public static PlayGamesPlatform Activate() {
			if (instance == null) {
				instance = new PlayGamesPlatform();
			}
			Social.Active = instance;
			return instance;
		}

		public void Authenticate(Action<bool> callback, bool silent = false) {
			user.authenticated = true;
			Log("signed in " + user.id + " (" + user.userName + ")");
			callback?.Invoke(true);
		}

		public bool IsAuthenticated() {
			return user.authenticated;
		}

		public void SignOut() {
			user.authenticated = false;
			Log("signed out");
		}

		/// <summary>
		/// Gives a new code while a user is signed in (and the configuration asks for codes), else null.
		/// </summary>
		public void GetAnotherServerAuthCode(bool reAuthenticate, Action<string> callback) {
			if (!user.authenticated && reAuthenticate) {
				Authenticate(null, true);
			}
			if (!user.authenticated || configuration == null || !configuration.RequestsServerAuthCode) {
				callback(null);
				return;
			}
			authCodeCount++;
			callback("local-auth-code-" + user.id + "-" + authCodeCount);
		}

		private static void Log(string message) {
			if (DebugLogEnabled) {
				Debug.Log("[PlayGames] " + message);
			}
		}
	}
}
