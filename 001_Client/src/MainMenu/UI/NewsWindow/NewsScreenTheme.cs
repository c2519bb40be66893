/*
 * News screen themes with explicit values from 0 to 4, so reordering the members keeps their
 * numbers.
 */
using System;

namespace Client.MainMenu.UI.NewsWindow
{
    [Serializable]
    public enum NewsScreenTheme
    {
        RatingSystem = 0,
        News = 1,
        NewCharacters = 2,
        NewSession = 3,
        FastLoading = 4
    }
}
