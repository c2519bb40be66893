/*
 * Menu animation poses: sit, inspection, preparation and unlocked.
 */
using System;

namespace Client.MainMenu
{
    [Serializable]
    public enum AnimationPose
    {
        Sit,
        Inspection,
        Preparation,
        Unlocked
    }
}
