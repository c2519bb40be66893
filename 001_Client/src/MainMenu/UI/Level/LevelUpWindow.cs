using System;
using System.Collections.Generic;
using Client.Game;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Level
{
    /// <summary>
    /// Window that congratulates on each level received, one after another; when the last one is
    /// approved, or the window is skipped, it tells that the levels are approved.
    /// </summary>
    class LevelUpWindow : MenuView
    {
        private const string iconsPath = "UI/Characters/";

        private readonly Queue<KeyValuePair<CharacterType, int>> levels = new Queue<KeyValuePair<CharacterType, int>>();
        private readonly ITextMeshProUGUIAdapter levelLabel;
        private readonly Image characterImage;
        private bool levelShown;

        public event Action OnLevelsApproved;

        public LevelUpWindow(Transform parent) : base(parent, "Prefabs/UI/MainMenu/LevelUpWindow")
        {
            levelLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("Window/LevelText");
            characterImage = Transform.FindChildComponent<Image>("Window/CharacterImage");
            Transform.FindChildComponent<Button>("Window/OkButton").onClick.AddListener(Approve);
        }

        public void AddLevelIntoQueue(CharacterType charType, int level)
        {
            levels.Enqueue(new KeyValuePair<CharacterType, int>(charType, level));
        }

        public override void Hide()
        {
            base.Hide();
            levelShown = false;
        }

        /// <summary>
        /// Approves every level still waiting.
        /// </summary>
        public void Skip()
        {
            levels.Clear();
            levelShown = false;
            OnLevelsApproved?.Invoke();
        }

        /// <summary>
        /// Shows the next level waiting while the window is open.
        /// </summary>
        public void Update()
        {
            if (!IsVisible || levelShown || levels.Count == 0)
                return;

            var level = levels.Peek();
            levelLabel.Text = level.Value.ToString();
            characterImage.sprite = Resources.Load<Sprite>(iconsPath + level.Key);
            levelShown = true;
        }

        private void Approve()
        {
            if (levels.Count > 0)
                levels.Dequeue();
            levelShown = false;
            if (levels.Count == 0)
                OnLevelsApproved?.Invoke();
        }
    }
}
