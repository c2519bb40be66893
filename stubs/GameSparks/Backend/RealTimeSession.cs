// Stand-in for the game's real-time match server: the session of the match the lobby backend found, in-process. The local
// player plays alone against the bots its client runs. The session answers what the client waits for (Init, Sync), and at
// its tick sends the player's state (ClientState) computed from what the client reported: hits, medkits, armor, kills, the
// bots' deaths, mines, the zone; it knocks the player down, tells the deaths (DeathLog) and the kills' game events, counts the
// client's game events and the kinds of the player's kills for the lobby, and ends the match when the player dies, is the last
// alive or leaves; not the game's server code.
using System.Collections.Generic;
using System.Linq;
using GameSparks.RT;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace GameSparks.Backend {
	public class RealTimeSession {
		// The peer id the match-found message gives the player.
		internal const int PlayerPeerId = 1;
		const int ServerPeerId = 0;
		const int InitKind = 1, ClientStateKind = 3, AvatarStateKind = 5, AvatarHitKind = 6, DeathLogKind = 7, GiveArmorKind = 8,
			ResourcePickUpKind = 31, MedkitKind = 40, MineKind = 43, ApplyBuffKind = 45, TurretHitKind = 46, BotHitKind = 61,
			BotDeathLogKind = 64, FinishingHitKind = 66, GameEventKind = 88, SyncKind = 99;
		const float TickSeconds = 0.1f;
		// The game's BuffType.KneeStateRegen and DamageSource.Zone.
		const int KneeStateRegen = 13, ZoneDamageSource = -1;
		// A knocked-down player (with the knock-down's health of the game's Settings, MatchRules) stands up after this long
		// unless finished first.
		const float KneeSeconds = 15f;

		static RealTimeSession current;

		readonly JObject match;
		readonly GameSparksRTUnity client;
		readonly float startTime;
		readonly int maxHealth;
		readonly HashSet<int> serials = new HashSet<int>();
		readonly List<int> deathLog = new List<int>();
		// The mines the client placed, by id, with their health (a mine's starts at 1, as the client's does).
		readonly Dictionary<int, int> mines = new Dictionary<int, int>();
		readonly ZoneRules zoneRules = Resources.Load<ZoneRules>("Settings");
		readonly MatchRules rules = Resources.Load<MatchRules>("Settings");
		bool passivesReceived;
		bool over;
		int packetCount;
		float nextTick;
		Vector2[] zoneCentres;
		float zoneStart, nextZoneDamage;
		Vector2 position;
		int health, armor, kills, botsDead, botDeathLogAck;
		int killerWeapon;
		float kneeEnd;

		RealTimeSession(JObject match, GameSparksRTUnity client) {
			this.match = match;
			this.client = client;
			startTime = Time.unscaledTime;
			string specialization = (string)match["participantData"]["specialization"];
			var character = LobbyBackend.Config["customizationList"].First(c => (string)c["name"] == specialization.Substring(0, specialization.Length - 1));
			maxHealth = health = (int)character["props"]["specStats"][specialization[specialization.Length - 1] - '1']["stats"][0];
		}

		// The session now open, or null.
		public static RealTimeSession Current => current;

		// The packet kinds the client has sent, in order (tests read them).
		public List<int> Received { get; } = new List<int>();

		internal int LocalPeerId => PlayerPeerId;

		int BotCount => rules.totalPlayerCount - 1;

		int BotsAlive => BotCount - botsDead;

		bool Knocked => kneeEnd > 0;

		// Opens the session of the current match if the access token is its own and the match is not over.
		internal static RealTimeSession Join(string accessToken, GameSparksRTUnity client) {
			var match = LobbyBackend.CurrentMatch;
			if (match == null || (bool)match["finished"] || accessToken != (string)match["accessToken"]) return null;
			current = new RealTimeSession(match, client);
			return current;
		}

		internal static void Close() => current = null;

		// The player left: for the server the match is over, the player placed among those still alive.
		internal void Leave() {
			if (current != this) return;
			End(BotsAlive + 1);
		}

		// A match this session ended still answers its client until it leaves.
		internal void Receive(int kind, byte[] buffer, int length) {
			if (current != this && !over) return;
			Received.Add(kind);
			var body = ClientPacketReader.ReadBody(buffer, length) ?? new Dictionary<uint, object>();
			switch (kind) {
				case InitKind:
					SendInit();
					break;
				case SyncKind:
					SendSync(body.TryGetValue(1, out object t) && t is float f ? f : 0f);
					break;
				case AvatarStateKind:
					passivesReceived = true;
					if (body.TryGetValue(5, out object p) && p is float[] v && v.Length == 3) position = new Vector2(v[0], v[2]);
					break;
			}
			if (!over) Apply(kind, body);
			if (Time.unscaledTime >= nextTick) {
				nextTick = Time.unscaledTime + TickSeconds;
				Tick();
			}
		}

		// What the client reported; a secure packet (repeated until it goes) counts once by its serial number.
		void Apply(int kind, Dictionary<uint, object> body) {
			int Int(uint field) => body.TryGetValue(field, out object value) && value is long l ? (int)l : 0;
			switch (kind) {
				case AvatarHitKind:
				case BotHitKind:
					if (Int(4) == PlayerPeerId) Hurt(Int(1) >> 1 & 0x7FFF, Int(1) >> 16, Int(3), Int(2));
					break;
				case MedkitKind:
					if (serials.Add(Int(1)) && !Knocked && health > 0) health = Mathf.Min(maxHealth, health + Int(2));
					break;
				case GiveArmorKind:
					if (serials.Add(Int(2))) armor = Mathf.Min(255, armor + Int(1));
					break;
				case ApplyBuffKind:
					serials.Add(Int(1));
					break;
				case ResourcePickUpKind:
					if (serials.Add(Int(2))) RecordResourcePickUp(Int(1));
					break;
				case GameEventKind:
					// The client's match events so far (their count, then each one's id and count), by the lobby's names of those it counts.
					var events = (JObject)(match["gameEvents"] ?? (match["gameEvents"] = new JObject()));
					for (uint field = 2; field < 2 + 2 * Int(1); field += 2) {
						string name = (string)LobbyBackend.Config["gameEventNames"][Int(field).ToString()];
						if (name != null) events[name] = Int(field + 1);
					}
					break;
				case MineKind:
					if (serials.Add(Int(4))) mines[Int(1)] = 1;
					break;
				case TurretHitKind:
					if (mines.TryGetValue(Int(1), out int mineHealth) && (mines[Int(1)] = mineHealth - Int(3)) <= 0) mines.Remove(Int(1));
					break;
				case FinishingHitKind:
					if ((Int(1) & 0xFFFF) == PlayerPeerId && Knocked) Die(Int(1) >> 16);
					break;
				case BotDeathLogKind:
					// The bots' deaths from the last one acknowledged: id, then (killer, victim, character type, weapon) for each.
					int id = Int(1), first = id - (body.Count - 1) / 4;
					for (int i = botDeathLogAck; i < id; i++) {
						uint field = (uint)(2 + (i - first) * 4);
						BotDied(Int(field), Int(field + 1), Int(field + 2));
					}
					botDeathLogAck = Mathf.Max(botDeathLogAck, id);
					break;
			}
		}

		// Damage past the armor's share (piercing is the percent that goes through it) reaches health; at none left the
		// player is knocked down, or dies if already down.
		void Hurt(int damage, int piercing, int killer, int weapon) {
			if (health <= 0) return;
			int onHealth = Knocked ? damage : damage * piercing / 100;
			if (!Knocked) {
				armor -= damage - onHealth;
				if (armor < 0) onHealth -= armor;
				armor = Mathf.Max(0, armor);
			}
			health -= onHealth;
			killerWeapon = weapon;
			if (health > 0) return;
			if (Knocked) {
				Die(killer);
				return;
			}
			health = Mathf.Abs(rules.kneeStateSettings.deathHealth);
			kneeEnd = Time.unscaledTime + KneeSeconds;
		}

		void Die(int killer) {
			health = 0;
			kneeEnd = 0;
			AddDeath(PlayerPeerId, killer, BotsAlive);
			End(BotsAlive + 1);
		}

		void BotDied(int killer, int victim, int characterType) {
			botsDead++;
			if (killer == PlayerPeerId) {
				kills++;
				var killed = (JObject)(match["killedCharacterTypes"] ?? (match["killedCharacterTypes"] = new JObject()));
				killed[characterType.ToString()] = ((int?)killed[characterType.ToString()] ?? 0) + 1;
				// The lobby's game event of a kill, which its quests count.
				SendGameEvent("kill", 1);
			}
			AddDeath(victim, killer, BotsAlive + 1);
			if (BotsAlive == 0) End(1);
		}

		// A death in the log: the victim, the killer (a negative damage source, or a bot or the player), and those alive after it.
		void AddDeath(int victim, int killer, int alive) {
			deathLog.Add((victim + 10) << 20 | (killer + 10) << 8 | alive);
			var data = new RTData().SetInt(1, deathLog.Count).SetInt(2, deathLog.Count);
			for (int i = 0; i < deathLog.Count; i++) data.SetInt((uint)(3 + i), deathLog[i]);
			client.Deliver(new RTPacket(DeathLogKind, ServerPeerId, data));
		}

		// The match's place and kills for the lobby's result, then the lobby ends the match.
		void End(int place) {
			over = true;
			current = null;
			match["place"] = place;
			match["kills"] = kills;
			LobbyBackend.FinishMatch();
		}

		void SendGameEvent(string name, int count) {
			client.Deliver(new RTPacket(GameEventKind, ServerPeerId, new RTData().SetString(1, name).SetInt(2, count)));
		}

		// The server's tick: the zone's damage each second, the end of a knock-down, then the player's state.
		void Tick() {
			float now = Time.unscaledTime;
			if (!over && zoneCentres != null && now >= nextZoneDamage) {
				nextZoneDamage = now + 1f;
				int damage = zoneRules.DamageAt((int)match["mapIndex"], zoneCentres, now - zoneStart, position);
				if (damage > 0) Hurt(damage, 100, ZoneDamageSource, ZoneDamageSource);
			}
			if (!over && Knocked && now >= kneeEnd) {
				kneeEnd = 0;
				health = rules.kneeStateSettings.kneeStateMaxHealth;
			}
			SendClientState();
		}

		// ClientState: the packet count, the players alive, then the player: peer, bot deaths acknowledged, kills and the bots
		// its client runs; health and armor; how it died (the killer's weapon) or what marks it (nothing); its buffs (the
		// knock-down alone); then the mines and their health.
		void SendClientState() {
			var data = new RTData();
			uint index = 1;
			data.SetInt(index++, ++packetCount);
			data.SetInt(index++, BotsAlive + (health > 0 ? 1 : 0));
			data.SetInt(index++, 1);
			data.SetInt(index++, PlayerPeerId << 28 | (botDeathLogAck & 63) << 12 | (kills & 63) << 6 | BotCount);
			data.SetInt(index++, health << 20 | armor);
			if (health <= 0) {
				data.SetVector3(index++, new Vector3(0, killerWeapon, 0));
			} else {
				data.SetInt(index++, -1);
				data.SetInt(index++, 0);
			}
			data.SetInt(index++, 1);
			int kneeLeft = Knocked ? Mathf.CeilToInt(kneeEnd - Time.unscaledTime) : 0;
			data.SetInt(index++, KneeStateRegen << 16 | kneeLeft);
			if (kneeLeft > 0) {
				data.SetFloat(index++, 1f);
				data.SetFloat(index++, 0f);
			}
			data.SetInt(index++, mines.Count);
			foreach (var mine in mines) {
				data.SetInt(index++, mine.Key);
				data.SetInt(index++, mine.Value);
			}
			client.Deliver(new RTPacket(ClientStateKind, ServerPeerId, data));
		}

		// Init: the zone centres of the match's map (count, then each), then the walls to disable (none). The zone starts now.
		void SendInit() {
			var maps = (JArray)LobbyBackend.Config["zoneCenters"];
			int mapIndex = (int)match["mapIndex"];
			var centres = (JArray)maps[Mathf.Clamp(mapIndex, 0, maps.Count - 1)];
			if (zoneCentres == null) {
				zoneCentres = centres.Select(c => new Vector2((float)c[0], (float)c[1])).ToArray();
				zoneStart = Time.unscaledTime;
			}
			var data = new RTData();
			uint index = 1;
			data.SetInt(index++, centres.Count);
			foreach (var centre in zoneCentres) data.SetVector2(index++, centre);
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
		void RecordResourcePickUp(int value) {
			var resources = (JObject)(match["resources"] ?? (match["resources"] = new JObject()));
			string item = (value & 0xFFFF).ToString();
			resources[item] = ((int?)resources[item] ?? 0) + (value >> 16);
		}
	}
}
