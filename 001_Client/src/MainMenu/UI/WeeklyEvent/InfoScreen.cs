using Client.UI;
using UnityEngine;

namespace Client.MainMenu.UI.WeeklyEvent
{
    /// <summary>
    /// Info tab: the event's leaderboards with the weight each one adds to the score, one row per
    /// child; rows beyond the leaderboards are hidden.
    /// </summary>
    class InfoScreen
    {
        private readonly Transform rowsParent;

        public InfoScreen(Transform transform)
        {
            rowsParent = transform.Find("Leaderboards");
        }

        public void Init(string[] leaderboardNames, float[] leaderboardWeights)
        {
            for (int i = 0; i < rowsParent.childCount; i++)
            {
                var row = rowsParent.GetChild(i);
                bool active = leaderboardNames != null && i < leaderboardNames.Length;
                row.gameObject.SetActive(active);
                if (!active)
                    continue;

                row.FindChildComponent<ITextMeshProUGUIAdapter>("NameText").Text =
                    LocalizationManager.GetLocalizedValue("leaderboard_" + leaderboardNames[i]);
                // A leaderboard with no weight given counts once.
                float weight = leaderboardWeights != null && i < leaderboardWeights.Length ? leaderboardWeights[i] : 1f;
                row.FindChildComponent<ITextMeshProUGUIAdapter>("WeightText").Text = "x" + weight.ToString();
            }
        }
    }
}
