/*
 * A mutable record of one player's match data: identity, counts, appearance and skills. Both skill
 * sets start empty, and the melee weapon and place-of-death index start at -1.
 */
using Client.Game;
using Client.Network.Lobby.Skills;

namespace Client {
	public class PlayerInfo {
		public string playerId;
		public int peerId;
		public string name;
		public int kills;
		public int deaths;
		public int lives;
		public int level;
		public CharacterType characterType;
		public string specialization;
		public string skin;
		public string parachute;

		public SkillSet activeSkillSet = new SkillSet();
		public SkillSet passiveSkillSet = new SkillSet();
		public int meleeWeaponId = -1;

		public int placeOfDeathItemIndex = -1;
		public int anomaliesAmount;
		public int partsAmount;
	}
}
