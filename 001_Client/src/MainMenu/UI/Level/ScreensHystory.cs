using System;
using System.Collections.Generic;

namespace Client.MainMenu.UI.Level
{
    /// <summary>
    /// History of the opened menu screens for the back button. Going back closes a popup with its
    /// close command, or opens the previous screen again with its open command.
    /// </summary>
    public class ScreensHystory
    {
        private readonly List<MenuScreen> screens = new List<MenuScreen>();
        private readonly Dictionary<MenuScreen, Action> openCommands = new Dictionary<MenuScreen, Action>();
        private readonly Dictionary<MenuScreen, Action> closeCommands = new Dictionary<MenuScreen, Action>();

        public void AddOpenScreenCommand(MenuScreen screen, Action command)
        {
            openCommands[screen] = command;
        }

        public void AddCloseScreenCommand(MenuScreen screen, Action command)
        {
            closeCommands[screen] = command;
        }

        public MenuScreen GetCurScreen()
        {
            return screens.Count > 0 ? screens[screens.Count - 1] : MenuScreen.Main;
        }

        public void SetCurScreen(MenuScreen screen)
        {
            // The main screen is the root of the history; a screen opened again drops what was
            // opened after it.
            int index = screen == MenuScreen.Main ? 0 : screens.IndexOf(screen);
            if (index >= 0)
                screens.RemoveRange(index, screens.Count - index);
            screens.Add(screen);
        }

        public void SetPrevScreen()
        {
            if (screens.Count == 0)
                return;
            var cur = screens[screens.Count - 1];
            screens.RemoveAt(screens.Count - 1);

            Action command;
            if (closeCommands.TryGetValue(cur, out command))
            {
                command();
                return;
            }

            // Screens that can't be opened again are skipped.
            while (screens.Count > 0)
            {
                var prev = screens[screens.Count - 1];
                screens.RemoveAt(screens.Count - 1);
                if (openCommands.TryGetValue(prev, out command))
                {
                    command();
                    return;
                }
            }
            if (openCommands.TryGetValue(MenuScreen.Main, out command))
                command();
        }
    }
}
