/*
 * Maps a rating score onto ranks, each holding ordered leagues with point ranges, and reports the
 * current, next and previous positions. GetUserRatingDetails scans ranks and leagues in order,
 * takes the first league whose range holds the score, and then asks GetNextLeague and
 * GetPrevLeague for its neighbours. The position -1, -1 stands for a score below every league.
 * GetCurrentLeagueInfo and GetLeagueInfo turn that position into a synthetic league that ends just
 * below the lowest minimum.
 */
namespace Client.Lobby
{
	using System;
	using UnityEngine;


	[Serializable]
	public class RatingSystemInfo
	{
		public static string accessItemName = "ratingSystemAccess";
		public        RankInfo[]         ranksInfo;
		public        float              score;
		public        RankParticipants[] rankParticipants;
		public        int                playersMaxRankNum;
		public        int                playersMaxLeagueNum;


		public UserRatingDetails GetUserRatingDetails()
		{
			return this.GetUserRatingDetails((int)this.score);
		}

		public UserRatingDetails GetUserRatingDetails(int score)
		{
			var details = new UserRatingDetails();

			for(int  index = 0; index < this.ranksInfo.Length; index++)
			{
				var rank = this.ranksInfo[index];
				for(int i = 0; i < rank.leagues.Length; i++)
				{
					var league = rank.leagues[i];
					if(score < league.minPoints)
						continue;
					// A maxPoints of -1 leaves the league open-ended at the top.
					if(score > league.maxPoints && league.maxPoints != -1)
						continue;

					details.currentRankNum = index;
					details.currentLeagueNum = i;

					this.GetNextLeague(index, i, out details.nextRankNum, out details.nextLeagueNum);
					this.GetPrevLeague(index, i, out details.prevRankNum, out details.prevLeagueNum);

					return details;
				}
			}

			// Did not find any league.
			details.currentRankNum = -1;
			details.currentLeagueNum = -1;

			// From below all leagues, the next step is rank 0 league 0, and there is no previous
			// one.
			this.GetNextLeague(-1, -1, out details.nextRankNum, out details.nextLeagueNum);
			this.GetPrevLeague(-1, -1, out details.prevRankNum, out details.prevLeagueNum);

			return details;
		}

		public LeagueInfo GetCurrentLeagueInfo()
		{
			var curDetails = this.GetUserRatingDetails();
			return this.GetCurrentLeagueInfo(curDetails);
		}

		public LeagueInfo GetCurrentLeagueInfo(UserRatingDetails details)
		{
			// Example: if the lowest league starts at 100, an unranked player gets a league
			// spanning 0 to 99 that cannot be lost.
			if(details.currentRankNum == -1 || details.currentLeagueNum == -1)
			{
				var minScore = this.GetMinScore();
				return new LeagueInfo()
				       {
					       minPoints = 0,
					       maxPoints = minScore - 1,
					       canLose = false
				       };
			}

			return this.ranksInfo[details.currentRankNum].leagues[details.currentLeagueNum];
		}

		public LeagueInfo GetLeagueInfo(int rankNum, int leagueNum)
		{
			if(rankNum < 0 || leagueNum < 0)
				return new LeagueInfo(){maxPoints = this.GetMinScore() - 1};
			if(rankNum > this.ranksInfo.Length - 1)
			{
				Debug.LogWarning("Input rank greater than max rank. Input: "+rankNum +", max: "+(this.ranksInfo.Length - 1));
				return new LeagueInfo();
			}
			var rank = this.ranksInfo[rankNum];
			if(leagueNum > rank.leagues.Length - 1)
			{
				Debug.LogWarning("Input league is greater than max league.");
				return new LeagueInfo();
			}
			return rank.leagues[leagueNum];
		}

		private void GetNextLeague(int curRankNum, int curLeagueNum, out int nextRankNum, out int nextLeagueNum)
		{
			nextRankNum   = curRankNum;
			nextLeagueNum = curLeagueNum;

			if(curRankNum == -1)
			{
				nextRankNum = 0;
				nextLeagueNum = 0;
				return;
			}

			if(this.ranksInfo[curRankNum].leagues.Length > curLeagueNum + 1)
			{
				nextLeagueNum = curLeagueNum + 1;
				return;
			}

			if(this.ranksInfo.Length > curRankNum + 1)
			{
				nextRankNum = curRankNum + 1;
				nextLeagueNum = 0;
				return;
			}

			// At the very last league, the next position stays on that same league, which is what
			// IsMaxScore detects.
			nextRankNum   = this.ranksInfo.Length - 1;
			nextLeagueNum = this.ranksInfo[nextRankNum].leagues.Length - 1;
		}

		private void GetPrevLeague(int curRankNum, int curLeagueNum, out int prevRankNum, out int prevLeagueNum)
		{
			prevRankNum   = prevLeagueNum = -1;

			if(curRankNum < 0)
				return;

			// Rank 0 league 0 has no predecessor, so both outputs stay -1.
			if(curRankNum == 0 && curLeagueNum <= 0)
				return;

			prevRankNum = curRankNum;

			if(curLeagueNum > 0)
			{
				prevLeagueNum = curLeagueNum - 1;
				return;
			}

			// Stepping down from a rank's first league lands on the last league of the rank below;
			// for example, rank 2 league 0 goes to rank 1's final league.
			prevRankNum = curRankNum - 1;

			var rank = this.ranksInfo[prevRankNum];
			prevLeagueNum = rank.leagues.Length - 1;
		}

		public RatingSystemInfo Clone()
		{
			// The clone shares ranksInfo by reference, while rankParticipants gets a new top-level
			// array from Array.Clone.
			var clone = new RatingSystemInfo()
			            {
				            ranksInfo = this.ranksInfo,
				            score = this.score,
				            playersMaxRankNum = this.playersMaxRankNum,
				            playersMaxLeagueNum = this.playersMaxLeagueNum
			            };

			if(this.rankParticipants != null)
				clone.rankParticipants = (RankParticipants[])this.rankParticipants.Clone();
			return clone;
		}

		public int GetMinScore()
		{
			// With no ranks or no leagues, the minimum is 0, so the synthetic unranked league ends
			// at -1.
			if(this.ranksInfo.Length == 0 || this.ranksInfo[0].leagues.Length == 0)
				return 0;
			return this.ranksInfo[0].leagues[0].minPoints;
		}

		public struct UserRatingDetails
		{
			public int currentRankNum;
			public int nextRankNum;
			public int currentLeagueNum;
			public int nextLeagueNum;
			public int prevRankNum;
			public int prevLeagueNum;

			public bool IsMaxScore
			{
				get { return this.currentRankNum == this.nextRankNum && this.currentLeagueNum == this.nextLeagueNum; }
			}
		}
	}
}
