/*
 * Combinable bit flags for buttons; for example, Fire with Forward is 9.
 */
using System;

namespace Client.Game
{
    [Flags]
    internal enum Buttons
    {
        None = 0,
        Fire = 1,
        Melee = 2,
        Seat = 4,
        Forward = 8,
        Backward = 16
    }
}
