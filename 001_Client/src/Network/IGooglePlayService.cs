/*
 * Google Play sign-in contract: login state, user id, login, logout and an auth code request.
 */
using System;

namespace Client.Network {

	public interface IGooglePlayService {
		bool IsLoggedIn { get; }
		string UserId { get; }

		void Login(Action<bool> callback);
		void Logout();
		void RequestAuthCode(Action<string> callback);
	}
}
