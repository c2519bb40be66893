using Client.UI;
using UnityEngine;

namespace Client.Game.HUD
{
    /// <summary>
    /// The on-screen stick that moves the local avatar: while its area is held, the offset of the
    /// pointer from the stick's origin, over the stick's radius, gives the input (-1 to 1 on each
    /// axis). Pushed to the rim it toggles on and keeps the last input after release, until it
    /// is touched again or reset.
    /// </summary>
    internal class MoveJoystick
    {
        private const float Radius = 100f;

        private readonly Transform origin;
        private readonly Transform knob;
        private readonly ExtendedButton area;
        private bool wasPressed;

        internal bool isToggled;

        internal float Horizontal { get; private set; }
        internal float Vertical { get; private set; }

        internal MoveJoystick(HUDView hud)
        {
            Transform instance = Object.Instantiate(Resources.Load<Transform>("Prefabs/UI/HUD/MoveJoystick"),
                hud.canvas.transform.Find("Joysticks"), false);
            origin = instance.Find("Origin");
            knob = instance.Find("Origin/Knob");
            area = instance.FindChildComponent<ExtendedButton>("Area");
        }

        internal void Update()
        {
            if (area.IsPressed)
            {
                if (!wasPressed)
                {
                    isToggled = false;
                }
                Vector2 offset = ((Vector2)Input.mousePosition - (Vector2)origin.position) / Radius;
                if (offset.magnitude > 1f)
                {
                    offset = offset.normalized;
                }
                Horizontal = offset.x;
                Vertical = offset.y;
                isToggled = offset.magnitude >= 1f;
            }
            else if (!isToggled)
            {
                Horizontal = 0f;
                Vertical = 0f;
            }
            wasPressed = area.IsPressed;
            knob.localPosition = new Vector3(Horizontal, Vertical, 0f) * Radius;
        }

        /// <summary>
        /// Lets the stick go: the input drops to zero, and the toggle is set as given.
        /// </summary>
        internal void Reset(bool toggled)
        {
            isToggled = toggled;
            Horizontal = 0f;
            Vertical = 0f;
            knob.localPosition = Vector3.zero;
        }
    }
}
