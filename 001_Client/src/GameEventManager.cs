using System;
using System.Collections.Generic;
using UnityEngine;

namespace Client
{
	/// <summary>
	/// Holds per-event progress counters received from the server, keyed by event name.
	/// </summary>
	public sealed class GameEventManager
	{
		public enum WeaponType
		{
			None, Rifle, SniperRifle, SubmachineGun, RocketGun, Shotgun,
			Knife, Minigun, Pistol,
			Grenade, Molotov, Mine
		}
		public enum AddMode
		{ Accumulate, ReplaceIfGreater }

		public struct EventDescription
		{
			public readonly string name;
			public readonly bool resetBeforeNewQuests;
			public readonly AddMode addMode;
			public EventDescription(string name, bool resetBeforeNewQuests, AddMode addMode)
			{
				this.name = name;
				this.resetBeforeNewQuests = resetBeforeNewQuests;
				this.addMode = addMode;
			}
		}
		/// <summary>
		/// Event names are the keys used in the server data. resetBeforeNewQuests marks per-match
		/// maxima, and addMode tells whether a new value is added or kept only when larger.
		/// </summary>
		public static readonly EventDescription[] EventList = new[]
		{
			new EventDescription("login_amount", false, AddMode.Accumulate), //Зайти в игру
			new EventDescription("join_to_match_amount", false, AddMode.Accumulate), //Принять участие в дуэли
			new EventDescription("join_to_night_match_amount", false, AddMode.Accumulate), //Принять участие в ночном бою
			new EventDescription("kill_enemies_amount", false, AddMode.Accumulate), //Убить несколько врагов за матч
			new EventDescription("max_kill_enemies_in_match", true, AddMode.ReplaceIfGreater), //Убить несколько врагов за матч
			new EventDescription("played_match_minutes", false, AddMode.Accumulate), //Принять участие в стольки-то минутах дуэлей
			new EventDescription("max_match_place", true, AddMode.ReplaceIfGreater), //Занять определённое место за 1 боёвку
			new EventDescription("critical_damage_caused_to_enemies", false, AddMode.Accumulate), //Нанести урон на столько-то
			new EventDescription("damage_caused_to_enemies", false, AddMode.Accumulate), //Нанести урон на столько-то
			new EventDescription("armor_points_spent_amount", false, AddMode.Accumulate), //Потратить определённое кол-во очков брони за один матч
			new EventDescription("hide_in_bush_amount", false, AddMode.Accumulate),
			new EventDescription("distance_traveled", false, AddMode.Accumulate),  //Пройти определённое расстояние в живых
			new EventDescription("enemies_killed_by_rpg", false, AddMode.Accumulate), //Несколько раз убить противника из PPZ-A3 в одном матче
			new EventDescription("enemies_killed_by_rifle", false, AddMode.Accumulate), //Несколько раз убить противника Ж-916 в одном матче
			new EventDescription("enemies_killed_by_uzi", false, AddMode.Accumulate), //Несколько раз убить противника УОП в одном матче
			new EventDescription("enemies_killed_by_pistol", false, AddMode.Accumulate), //Несколько раз убить противника Кремень в одном матче
			new EventDescription("enemies_killed_by_sniper", false, AddMode.Accumulate), //Несколько раз убить противника Ике в одном матче (остальные по аналогии)
			new EventDescription("enemies_killed_by_minigun", false, AddMode.Accumulate), //Несколько раз убить противника из Урагана в одном матче
			new EventDescription("enemies_killed_by_knife", false, AddMode.Accumulate), //Несколько раз убить противника из Лезвия в одном матче
			new EventDescription("enemies_killed_by_shotgun", false, AddMode.Accumulate), //Несколько раз убить противника из ДП-28 в одном матче
			new EventDescription("enemies_killed_by_grenade", false, AddMode.Accumulate), //Несколько раз убить противника гранатой в одном матче
			new EventDescription("enemies_killed_by_molotov", false, AddMode.Accumulate), //Несколько раз убить противника коктейлем в одном матче
			new EventDescription("enemies_killed_by_mine", false, AddMode.Accumulate), //Несколько раз убить противника мину в одном матче
			new EventDescription("used_skills_amount", false, AddMode.Accumulate), //Использовать способность определённое кол-во раз
			new EventDescription("max_pickup_items_in_match", true, AddMode.ReplaceIfGreater),	//Подобрать определённое кол-во вещей с земли
			new EventDescription("pickup_items_amount", false, AddMode.Accumulate), //Подобрать определённое кол-во вещей
			new EventDescription("pickup_anomaly_amount", false, AddMode.Accumulate), //Подобрать определённое кол-во аномалий сверхсил
			new EventDescription("max_open_chests_in_match", true, AddMode.ReplaceIfGreater), //Открыть определённое кол-во сундуков с объедками
			new EventDescription("open_chests_amount", false, AddMode.Accumulate), //Открыть определённое кол-во сундуков с объедками
			new EventDescription("equip_armor_amount", false, AddMode.Accumulate), //Надеть определённое кол-во бронежилетов
			new EventDescription("restore_hp_amount", false, AddMode.Accumulate), //Использовать определённое кол-во здоровья в матче
			new EventDescription("equip_rifle_amount", false, AddMode.Accumulate), //Надеть определённое кол-во винтовок (остальные по аналогии)
			new EventDescription("equip_sniper_amount", false, AddMode.Accumulate),
			new EventDescription("equip_minigun_amount", false, AddMode.Accumulate),
			new EventDescription("equip_uzi_amount", false, AddMode.Accumulate),
			new EventDescription("equip_pistol_amount", false, AddMode.Accumulate),
			new EventDescription("equip_rpg_amount", false, AddMode.Accumulate),
			new EventDescription("equip_shotgun_amount", false, AddMode.Accumulate),
			new EventDescription("spend_silver_amount", false, AddMode.Accumulate), //Потратить определённое кол-во монет
			new EventDescription("change_weapon_amount", false, AddMode.Accumulate), //Сменить определённое кол-во оружия
			new EventDescription("achievement_amount", false, AddMode.Accumulate), //Открыть определенное количество достижений
			new EventDescription("reach_level", false, AddMode.ReplaceIfGreater), //Достичь определённого уровня
			new EventDescription("gain_silver_amount", false, AddMode.Accumulate), //Заработать определённое количество монет за матч
			new EventDescription("gain_experience_amount", false, AddMode.ReplaceIfGreater), //Получить определённое количество опыта
			new EventDescription("rating_point_amount",	false, AddMode.Accumulate), //Заработать определённое кол-во очков рейтинга
			new EventDescription("tournament_top_50", false, AddMode.Accumulate), //Получить топ-50 игроков на турнире выживаемости
			new EventDescription("match_place_1", false, AddMode.Accumulate),  //Получить топ-1 игроков на матче
			new EventDescription("match_place_5", false, AddMode.Accumulate),  //Получить топ-5 игроков на матче
			new EventDescription("match_place_10", false, AddMode.Accumulate), //Получить топ-10 игроков на матче
			new EventDescription("match_place_25", false, AddMode.Accumulate),  //Получить топ-25 игроков на матче
			new EventDescription("match_only_knife", false, AddMode.Accumulate), //Получить определённое количество убийств ножом в одном матче
			new EventDescription("match_special_force_amount", false, AddMode.Accumulate), //Получить суммарное количество убийств игроков с корейским флагом в нике в одном матче
			new EventDescription("match_big_guy_amount", false, AddMode.Accumulate), //Получить суммарное количество убийств больших брутальных парней в одном матче
			new EventDescription("match_scout_amount", false, AddMode.Accumulate), //Получить суммарное количество убийств игроков с ником scout в одном матче
			new EventDescription("match_gold_star_amount", false, AddMode.Accumulate), //Получить суммарное количество убийств игроков со значком золотой звезды рядом с ником в одном матче
			new EventDescription("win_without_kills_amount", false, AddMode.Accumulate), //Выиграть определённое количество матчей на матче с определённым типом матча без единого убийства
			new EventDescription("open_airdrop_amount", false, AddMode.Accumulate), //Открыть упавший с неба контейнер
			new EventDescription("open_chest_in_militarybase", false, AddMode.Accumulate), //Открыть сундук в зоне Военная база
			new EventDescription("equip_rpg_in_oldcity", false, AddMode.Accumulate), //Подобрать PPZ-A3 в зоне Старый город
			new EventDescription("equip_epic_weapon", false, AddMode.Accumulate), //Подобрать новое оружие редкости эпическое
			new EventDescription("enemies_killed_in_militarybase", false, AddMode.Accumulate), //Убить несколько игроков в зоне Военная база
			new EventDescription("gain_silver_in_match", false, AddMode.Accumulate), //Заработать монет в одном матче
			new EventDescription("get_rank_silver_1", false, AddMode.ReplaceIfGreater), //Получить звание Серебра 1
			new EventDescription("complete_daily_quest_amount", false, AddMode.Accumulate), //Выполнить задание в рамках ежедневного квеста
		};
		/// <summary>
		/// These names must stay equal to their entries in EventList.
		/// </summary>
		public static class EventNames
		{
			public static string killBigGuy = "match_big_guy_amount";
			public static string killSpecialForce = "match_special_force_amount";
			public static string killScout = "match_scout_amount";
			public static string specialDay1RetSent = "specialDay1RetSent";
		}

		/// <summary>
		/// Incremented on every Init, so callers can tell that the progress data has been replaced.
		/// </summary>
		public int Version { get; private set; }
		/// <summary>
		/// Counts every event present in the server data, even those whose count is zero.
		/// </summary>
		public uint ReachedEventCount => (uint)reachedGameEvents.Count;
		private readonly Dictionary<string, GameEvent> reachedGameEvents = new Dictionary<string, GameEvent>(200);
		public struct GameEvent
		{
			public readonly uint count;
			public readonly DateTime lastReceiveDate;

			internal GameEvent(uint count, DateTime lastReceiveDate)
			{
				this.count = count;
				this.lastReceiveDate = lastReceiveDate;
			}
		}

		/// <summary>Идентификатор текущего матча, получаемый через Lobby.OnJoinToMatchCompleted()</summary> 
		private string matchId = String.Empty;

		internal void Update() { }

		#region WebRequests
		/// <summary>
		/// Replaces all progress from a JSON object of the form {eventName: {count,
		/// lastReceiveDate}}; other keys are ignored. A duplicate event name throws from Add.
		/// </summary>
		public void Init(string json) // ServerResult.Success
		{
			reachedGameEvents.Clear();

			Dictionary<string, object> events = 
				(Dictionary<string, object>)JSONParserHelpers.Json.Deserialize(json);
			foreach (var _event in events)
			{
				Dictionary<string, object> eventParams = (Dictionary<string, object>)_event.Value;
				uint count = 0;
				// An event without lastReceiveDate keeps DateTime.MinValue.
				DateTime lastReceiveDataTime = DateTime.MinValue;
				foreach (var param in eventParams)
				{
					switch (param.Key)
					{
						case "count":
							// The parser yields integers as long. The unchecked cast to uint wraps
							// negatives, so -1 becomes 4294967295.
							count = (uint)(long)param.Value;
							break;

						case "lastReceiveDate":
							// Milliseconds since the Unix epoch, for example 86400000 gives
							// 1970-01-02. The result has Unspecified kind, not UTC.
							lastReceiveDataTime = (new DateTime(1970, 1, 1) + TimeSpan.FromMilliseconds((long)param.Value));
							break;

						default: break;
					}
				}
				reachedGameEvents.Add(_event.Key, new GameEvent(count, lastReceiveDataTime));
			}
			Version++;
		}
		#endregion

		public bool TryGetDataByName(string name, out GameEvent gameEvent)
		{ return reachedGameEvents.TryGetValue(name, out gameEvent); }

		/// <summary>Устанавивает идентификатор текущего матча, получаемый через Lobby.OnJoinToMatchCompleted()</summary>
		public void SetCurrentMatchId(string id) // Lobby.OnJoinToMatchCompleted() // ServerResult.Success
		{
			// A null id keeps the previous match id.
			if (id == null) return;
			Debug.Log("Set current match id: " + id);
			matchId = id;
		}
		public void Login() { } // Lobby.OnLogin() // ServerResult.Success
		public void JoinToMatch() { } // Lobby.OnJoinGameSuccessful() // ServerResult.Success

		public void MatchFinished(Lobby.MatchResultInfo matchResultInfo) // Lobby.OnMatchFinished()
		{
			Debug.Log($"Match finished, DateTime: {DateTime.Now}\nLifeTime: {matchResultInfo.lifeTime} sec\nPlace: {matchResultInfo.place}");
			// Cleared so that no match id survives past the end of the match.
			matchId = String.Empty;
		}
	}
}
