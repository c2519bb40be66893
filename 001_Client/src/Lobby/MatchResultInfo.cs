/*
 * Carries one match's outcome as delivered to the lobby and sums its silver reward.
 */
namespace Client.Lobby
{
	using Game;


	public class MatchResultInfo
	{
		public RewardInfo reward;
		public ExperienceRewardsInfo experienceInfo;
		public int killsCount;
		public int place;
		public float lifeTime;
		public int damage;
		public ChestInfo chest;
		public int receivedExp;
		public bool playerKicked;
		public string matchId;
		public CharacterType charType;
		public int[] killedCharacterTypes;
		public int[] characterCards;
		public int receivedRating;
		public bool haveNoEmptySlots;

		public int GetTotalSilver()
		{
			// A missing reward or an empty currency list gives 0.
			if(this.reward == null)
				return 0;
			var currencies = this.reward.currencies;
			if(currencies == null || currencies.Length == 0)
				return 0;
			var result = 0;
			for(int i = 0; i < currencies.Length; ++i)
			{
				// Only entries named exactly "Silver" count; several such entries are added
				// together, and each quantity is cast to int.
				if(currencies[i].name != "Silver")
					continue;
				result += (int) currencies[i].quantity;
			}
			return result;
		}
	}
}
