/*
 * Wraps the Google Play Games platform behind IGooglePlayService. The constructor configures and
 * activates one platform instance and tries a silent sign-in. The other members forward login
 * state, user id, sign-in, sign-out and auth-code requests to that instance.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using System;
using UnityEngine;

namespace Client.Network
{
    public class GooglePlayService : IGooglePlayService
    {
        private PlayGamesPlatform socialPlatform;

        public GooglePlayService()
        {
            PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().RequestServerAuthCode(false).Build();
            // The configuration must be installed before Activate, so that the activated platform
            // uses it.
            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.DebugLogEnabled = true;
            socialPlatform = PlayGamesPlatform.Activate();

            // Silent sign-in shows no UI, and a failure only logs a warning; callers can still
            // call Login later.
            socialPlatform.Authenticate((res) =>
            {
                if (!res) Debug.LogWarning("Google play social platform authentication failed!");
            }, silent: true);
        }

        public bool IsLoggedIn
        {
            get { return socialPlatform.IsAuthenticated(); }
        }

        public string UserId
        {
            get { return socialPlatform.localUser.id; }
        }

        public void Login(Action<bool> callback)
        {
            socialPlatform.Authenticate(callback);
        }

        public void Logout()
        {
            socialPlatform.SignOut();
        }

        public void RequestAuthCode(Action<string> callback)
        {
            // The code passes false as the first argument and hands the callback to the platform,
            // which delivers the code string.
            socialPlatform.GetAnotherServerAuthCode(false, callback);
        }
    }
}
