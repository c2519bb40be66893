/*
 * Serializable nested structs for customization data: a wrapper holding a list of characters, each
 * with a string array of items.
 */
using System;
using UnityEngine;

namespace Client.Network.Lobby {
    [Serializable]
    public struct _CharCustomizationElements {
        public string[] items;
    }

    [Serializable]
    public struct _CharCustomizationInfo {
        public _CharCustomizationElements[] characters;
    }

    [Serializable]
    public struct CustomizationInfo {
        public _CharCustomizationInfo data;
    }
}
