/*
 * Serializable pairing of an Animation component with the names of its show and hide clips.
 */
using System;
using UnityEngine;

namespace Client.MainMenu.UI
{
    [Serializable]
    public struct AnimationInfo
    {
        public Animation animation;
        public string showAnimName;
        public string hideAnimName;
    }
}
