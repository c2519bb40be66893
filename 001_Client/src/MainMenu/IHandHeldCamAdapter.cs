/*
 * Camera adapter that exposes a settable target transform and an enabled flag.
 */
using UnityEngine;

namespace Client.MainMenu
{
    public interface IHandHeldCamAdapter
    {
        Transform Target { get; set; }
        bool Enabled { get; set; }
    }
}
