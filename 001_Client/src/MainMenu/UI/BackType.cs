/*
 * Background kinds: with a character or without one.
 */
using System;

namespace Client.MainMenu.UI
{
    [Serializable]
    public enum BackType
    {
        Character,
        NoCharacter
    }
}
