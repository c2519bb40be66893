/*
 * Serializable pairing of a background type with its UI image.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
    [Serializable]
    public struct BackSetting
    {
        public BackType type;
        public Image image;
    }
}
