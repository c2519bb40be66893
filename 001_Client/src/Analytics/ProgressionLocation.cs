/*
 * Separates progression in the tutorial from progression in regular games.
 */
using System;

namespace Client.Analytics
{
    [Serializable]
    public enum ProgressionLocation
    {
        Tutorial,
        Game
    }
}
