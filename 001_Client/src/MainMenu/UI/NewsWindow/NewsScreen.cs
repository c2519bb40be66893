/*
 * Wraps one news page. Its optional button raises OnLinkClick with the page's theme, and showing
 * the page through Enabled records in PlayerPrefs that it was seen. The key is built from the hash
 * of the page's text, so a page whose text changes gets a new key and reads as unseen again.
 */
using Client.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.NewsWindow
{
    class NewsScreen
    {
        private Transform transform;
        private NewsScreenTheme theme;
        private ScrollRect scrollRect;

        private const string playerPrefsKeyPrefix = "NewsScreenSeen_";
        private string playerPrefsKey;

        public System.Action<NewsScreenTheme> OnLinkClick { get; set; }

        public NewsScreen(Transform transform, NewsScreenTheme theme)
        {
            this.transform = transform;
            this.theme = theme;
            scrollRect = transform.FindChildComponent<ScrollRect>("ViewPort");

            Transform button = transform.Find("ViewPort/Content/Button");
            ITextMeshProUGUIAdapter text = transform.FindChildComponent<ITextMeshProUGUIAdapter>("ViewPort/Content/Text");

            playerPrefsKey = playerPrefsKeyPrefix + text.Text.GetHashCode().ToString();
            
            // Pages without a link button never raise OnLinkClick.
            if (button)
                button.GetComponent<Button>().onClick.AddListener(() => OnLinkClick?.Invoke(theme));
        }

        public NewsScreenTheme GetTheme()
        { return theme; }

        public bool Enabled
        {
            get { return transform.gameObject.activeSelf; }
            set
            {
                if (value)
                {
                    // The seen flag is stored on show, and the scroll view returns to its top,
                    // which is 1 in normalized vertical position.
                    PlayerPrefs.SetInt(playerPrefsKey, 1);
                    scrollRect.verticalNormalizedPosition = 1f;
                }

                transform.gameObject.SetActive(value);
            }
        }

        public bool GetIsSeen()
        {
            return Convert.ToBoolean(PlayerPrefs.GetInt(playerPrefsKey, 0));
        }
    }
}
