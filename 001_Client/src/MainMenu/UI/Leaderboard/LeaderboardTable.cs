/*
 * Fills the two text blocks of a leaderboard, one for the top three places and one for the rest,
 * each as three parallel multiline texts for rank, name and score. Init builds the strings through
 * GetPartisipantsString, which also records the array index of the local player.
 * GetLocalPlayerIndex returns that index after Init, or -1 when no participant is local.
 */
using Client.UI;
using UnityEngine;

namespace Client.MainMenu.UI.Leaderboard
{
    class LeaderboardTable
    {
        private ITextMeshProUGUIAdapter firstPlacesRanks;
        private ITextMeshProUGUIAdapter firstPlacesNames;
        private ITextMeshProUGUIAdapter firstPlacesPoints;
        private ITextMeshProUGUIAdapter otherPlacesRanks;
        private ITextMeshProUGUIAdapter otherPlacesNames;
        private ITextMeshProUGUIAdapter otherPlacesPoints;
        private int localPlayerIndex = -1;

        public LeaderboardTable(Transform transform)
        {
            firstPlacesRanks = transform.FindChildComponent<ITextMeshProUGUIAdapter>("FirstPlacesRanks");
            firstPlacesNames = transform.FindChildComponent<ITextMeshProUGUIAdapter>("FirstPlacesNames");
            firstPlacesPoints = transform.FindChildComponent<ITextMeshProUGUIAdapter>("FirstPlacesPoints");
            otherPlacesRanks = transform.FindChildComponent<ITextMeshProUGUIAdapter>("OtherPlacesRanks");
            otherPlacesNames = transform.FindChildComponent<ITextMeshProUGUIAdapter>("OtherPlacesNames");
            otherPlacesPoints = transform.FindChildComponent<ITextMeshProUGUIAdapter>("OtherPlacesPoints");
        }

        public void Init(LeaderboardParticipant[] participants)
        {
            // Reset so a previous Init's local player index does not carry over when the new list
            // has no local player.
            localPlayerIndex = -1;
            string ranks;
            string names;
            string points;
            GetPartisipantsString(participants, 0, 3, out ranks, out names, out points);
            firstPlacesRanks.Text = ranks;
            firstPlacesNames.Text = names;
            firstPlacesPoints.Text = points;

            // Starts at index 3 so rows 0..2 are not repeated; with three or fewer participants
            // this block gets empty text.
            GetPartisipantsString(participants, 3, participants.Length, out ranks, out names, out points);
            otherPlacesRanks.Text = ranks;
            otherPlacesNames.Text = names;
            otherPlacesPoints.Text = points;
        }

        public int GetLocalPlayerIndex()
        {
            return localPlayerIndex;
        }

        private void GetPartisipantsString(LeaderboardParticipant[] participants, int startIdx, int endIdx, out string ranks, out string names, out string places)
        {
            ranks = names = places = string.Empty;
            // The second bound stops an end index past the array, such as 3 with two participants,
            // from reading out of range.
            for (int i = startIdx; i < endIdx && i < participants.Length; ++i)
            {
                // Rows at indices 0..2 and the local player's row are wrapped in white color
                // rich-text tags, while the others keep the text component's own color. Each entry
                // ends in a newline so rows line up across the three columns.
                if (!participants[i].isLocalPlayer && i > 2)
                {
                    ranks += string.Format("{0}.\n", participants[i].rank.ToString());
                    names += string.Format("{0}\n", participants[i].displayName);
                    places += string.Format("{0}\n", participants[i].score);
                }
                else
                {
                    ranks += string.Format("<color=white>{0}.</color>\n", participants[i].rank.ToString());
                    names += string.Format("<color=white>{0}</color>\n", participants[i].displayName);
                    places += string.Format("<color=white>{0}</color>\n", participants[i].score);
                }

                if (participants[i].isLocalPlayer)
                    localPlayerIndex = i;
            }
        }
    }
}
