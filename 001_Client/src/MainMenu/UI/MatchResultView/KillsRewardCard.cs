/*
 * Fills one CharacterKillView per array slot from the lobby's match result, treating slot i as
 * CharacterType i. Kills after the match come from characterCards, and kills gained this match
 * come from killedCharacterTypes.
 */
using UnityEngine;
using Client.Game;
using Client.Network.Lobby;
using Client.Lobby;

namespace Client.MainMenu.UI.MatchResultView
{
	internal class KillsRewardCard :RewardCard
	{
		[SerializeField] private CharacterKillView[] characterKillView;

		internal void Set(ILobbyNetwork lobby)
		{
			MatchResultInfo matchResultInfo = lobby.MatchResultInfo;
			for (int i = 0; i < characterKillView.Length; i++)
			{
				// Slots with no view, or past the end of the match data, are skipped.
				if (characterKillView[i] == null || matchResultInfo.killedCharacterTypes.Length <= i)
					continue;

				int killedByThisMatch = matchResultInfo.killedCharacterTypes[i];
				int currentKills = matchResultInfo.characterCards[i];

				var nextLevelBonusGoal = lobby.CharacterUpgradeInfo.characterLevelMap[(CharacterType) i].requirements;
				var currentItemCount = lobby.LocalProfile.CharactersUpgradeData.GetCharacterData((CharacterType) i).unlockedItems.Count;
				// The goal is the requirement at the index equal to the number of unlocked items.
				// For example, requirements [10, 25] with one item unlocked give 25, and with two
				// unlocked give 0.
				var requiredKillsNext = nextLevelBonusGoal.Count > currentItemCount ? nextLevelBonusGoal[currentItemCount] : 0;

				// The pre-match count is derived here. For example, 12 kills now with 5 this match
				// gives an old value of 7.
				characterKillView[i].SetKills(currentKills, currentKills - killedByThisMatch, requiredKillsNext);
			}
		}

		public override void Reset()
		{
			base.Reset();
		}
	}
}
