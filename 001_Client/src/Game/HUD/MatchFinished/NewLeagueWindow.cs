using System;
using System.Collections.Generic;
using Client.UI;
using GameClient.UI.MainMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD.MatchFinished
{
    /// <summary>
    /// The window that congratulates the player on a new league, one league at a time. It closes
    /// on its button or when skipped.
    /// </summary>
    public class NewLeagueWindow : MonoBehaviour
    {
        private readonly Queue<ReceivedLeagueInfo> receivedLeagues = new Queue<ReceivedLeagueInfo>();
        private LeagueIcon leagueIcon;

        internal event Action OnHidden;

        internal bool Enabled => gameObject.activeSelf;

        internal void EnqueueReceivedLeague(ReceivedLeagueInfo receivedLeague)
        {
            receivedLeagues.Enqueue(receivedLeague);
        }

        /// <summary>
        /// Shows the first league waiting.
        /// </summary>
        internal void Show()
        {
            gameObject.SetActive(true);
            ReceivedLeagueInfo receivedLeague = receivedLeagues.Dequeue();
            leagueIcon.LoadIcon(receivedLeague.rankNum, receivedLeague.leagueNum, true);
        }

        internal void Skip()
        {
            gameObject.SetActive(false);
            OnHidden?.Invoke();
        }

        private void Awake()
        {
            leagueIcon = new LeagueIcon(transform.FindChildComponent<DownloadableIcon>("League/Icon"),
                transform.FindChildComponent<DownloadableIcon>("League/Background"));
            transform.FindChildComponent<Button>("ContinueButton").onClick.AddListener(Skip);
        }
    }
}
