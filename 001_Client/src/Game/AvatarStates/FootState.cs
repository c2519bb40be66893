/*
 * Byte-backed stance of the avatar's feet: normal or crouched.
 */
using System;

namespace Client.Game.AvatarStates
{
    [Serializable]
    internal enum FootState : byte
    {
        Normal,
        Crouch
    }
}
