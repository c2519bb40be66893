/*
 * Tabbed news window in which the N-th child of Buttons and the N-th child of Screens form one tab
 * with enum value N as its theme. SetScreen turns the matching button and screen on and all others
 * off, remembers the theme and raises OnScreenOpened. Show reapplies the last theme, so opening
 * the window also marks that screen seen. Link clicks from each screen are forwarded through
 * OnScreenLinkClick.
 */
using Client.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.NewsWindow
{
    class NewsWindow : MenuView
    {
        private SelectionButton[] screenButtons;
        private NewsScreen[] screens;

        public event Action<NewsScreenTheme> OnScreenLinkClick;
        public event Action<NewsScreenTheme> OnScreenOpened;

        private NewsScreenTheme curScreen = NewsScreenTheme.FastLoading;

        public NewsWindow(Transform parent) : base(parent, "Prefabs/UI/MainMenu/NewsWindow")
        {
            Transform buttonParent = Transform.Find("Buttons");
            Transform screenParent = Transform.Find("Screens");

            if (buttonParent.childCount != screenParent.childCount)
                throw new System.NotImplementedException("Buttons count must be equals screens count");

            int screenCount = buttonParent.childCount;
            screenButtons = new SelectionButton[screenCount];
            screens = new NewsScreen[screenCount];
            for (int i = 0; i < screenCount; ++i)
            {
                // Themes must be numbered 0..N-1 without gaps, because indices are cast directly
                // to the enum and back.
                if (!Enum.IsDefined(typeof(NewsScreenTheme), i))
                    throw new System.NotImplementedException("NewsScreenTheme enum must contain a value for each screen number");

                NewsScreenTheme screenTheme = (NewsScreenTheme)i;

                screenButtons[i] = new SelectionButton(buttonParent.GetChild(i));
                screens[i] = new NewsScreen(screenParent.GetChild(i), screenTheme);
                // screenTheme is declared inside the loop, so each listener captures its own theme
                // and not the last one.
                screenButtons[i].button.onClick.AddListener(()=> SetScreen(screenTheme));
                screens[i].OnLinkClick = (thm) => OnScreenLinkClick?.Invoke(thm);
           }
        }

        public bool GetScreenSeen(NewsScreenTheme theme)
        {
            int intTheme = (int)theme;
            // A theme with no matching screen reports not seen.
            if (intTheme >= screens.Length)
                return false;

            return screens[intTheme].GetIsSeen();
        }
        
        public void SetScreen(NewsScreenTheme theme)
        {
            int itTheme = (int)theme;
            for(int i = 0; i < screenButtons.Length; ++i)
            {
                // The chained assignment sets the screen first, so enabling a screen stores its
                // seen flag before the button state changes.
                screenButtons[i].Enabled = screens[i].Enabled = i == itTheme;
            }
            curScreen = theme;
            OnScreenOpened?.Invoke(theme);
        }

        public override void Show()
        {
            SetScreen(curScreen);
            base.Show();
        }

        public bool GetHasUnseenScreen()
        {
            foreach (NewsScreen screen in screens)
            {
                if (!screen.GetIsSeen())
                    return true;
            }
            return false;
        }
    }
}
