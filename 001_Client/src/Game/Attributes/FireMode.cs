/*
 * Int-backed choice between automatic and semi-automatic fire, with Auto at 0.
 */
using System;
using System.Security;

namespace Client.Game.Attributes
{
    [Serializable]
    public enum FireMode : int
    {
        Auto,
        Semi
    }
}
