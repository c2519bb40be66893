// Stand-in for the game's real-time match server: the session of the match the lobby backend found, in-process. The local
// player plays alone; the session answers the packets the client waits for to start (Init, Sync) and ends the match when the
// player leaves; not the game's server code.
using System.Collections.Generic;
using GameSparks.RT;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace GameSparks.Backend {
	public class RealTimeSession {
		// The peer id the match-found message gives the player.
		internal const int PlayerPeerId = 1;
		const int ServerPeerId = 0;
		const int InitKind = 1, AvatarStateKind = 5, SyncKind = 99;

		static RealTimeSession current;

		readonly JObject match;
		readonly GameSparksRTUnity client;
		readonly float startTime;
		bool passivesReceived;

		RealTimeSession(JObject match, GameSparksRTUnity client) {
			this.match = match;
			this.client = client;
			startTime = Time.unscaledTime;
		}

		// The session now open, or null.
		public static RealTimeSession Current => current;

		// The packet kinds the client has sent, in order (tests read them).
		public List<int> Received { get; } = new List<int>();

		internal int LocalPeerId => PlayerPeerId;

		// Opens the session of the current match if the access token is its own and the match is not over.
		internal static RealTimeSession Join(string accessToken, GameSparksRTUnity client) {
			var match = LobbyBackend.CurrentMatch;
			if (match == null || (bool)match["finished"] || accessToken != (string)match["accessToken"]) return null;
			current = new RealTimeSession(match, client);
			return current;
		}

		internal static void Close() => current = null;

		// The player left: for the server the match is over.
		internal void Leave() {
			if (current != this) return;
			current = null;
			LobbyBackend.FinishMatch();
		}

		internal void Receive(int kind, byte[] buffer, int length) {
			if (current != this) return;
			Received.Add(kind);
			switch (kind) {
				case InitKind:
					SendInit();
					break;
				case ResourcePickUpKind:
					RecordResourcePickUp(ClientPacketReader.ReadBody(buffer, length));
					break;
				case SyncKind:
					var body = ClientPacketReader.ReadBody(buffer, length);
					float clientTime = body != null && body.TryGetValue(1, out object t) && t is float f ? f : 0f;
					SendSync(clientTime);
					break;
				case AvatarStateKind:
					passivesReceived = true;
					break;
			}
		}

		// Init: the zone centres of the match's map (count, then each), then the walls to disable (none).
		void SendInit() {
			var maps = (JArray)LobbyBackend.Config["zoneCenters"];
			int mapIndex = (int)match["mapIndex"];
			var centres = (JArray)maps[Mathf.Clamp(mapIndex, 0, maps.Count - 1)];
			var data = new RTData();
			uint index = 1;
			data.SetInt(index++, centres.Count);
			foreach (var centre in centres) data.SetVector2(index++, new Vector2((float)centre[0], (float)centre[1]));
			data.SetInt(index, 0);
			client.Deliver(new RTPacket(InitKind, ServerPeerId, data));
		}

		// Sync: the client's time echoed, the server's match time in ms, whether the player's passives have arrived (with
		// the first avatar state), and the peers connected (the player alone).
		void SendSync(float clientTime) {
			var data = new RTData()
				.SetFloat(1, clientTime)
				.SetLong(2, (long)((Time.unscaledTime - startTime) * 1000f))
				.SetInt(3, passivesReceived ? 1 : 0)
				.SetInt(4, 1);
			client.Deliver(new RTPacket(SyncKind, ServerPeerId, data));
		}

		// ResourcePickUp (amount << 16 | item id, then the packet's serial, repeated): each serial counted once into the match's
		// "resources" by item id, which the lobby gives the character at the match's end.
		const int ResourcePickUpKind = 31;
		readonly HashSet<long> pickUpSerials = new HashSet<long>();

		void RecordResourcePickUp(Dictionary<uint, object> body) {
			if (body == null || !body.TryGetValue(1, out object value) || !body.TryGetValue(2, out object serial) || !pickUpSerials.Add((long)serial)) return;
			var resources = (JObject)(match["resources"] ?? (match["resources"] = new JObject()));
			string item = ((long)value & 0xFFFF).ToString();
			resources[item] = ((int?)resources[item] ?? 0) + (int)((long)value >> 16);
		}
	}
}
