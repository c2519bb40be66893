/*
 * Resource UI element that shows a count against a requirement, reports clicks by name and toggles
 * its enabled state.
 */
using System;

namespace Client.MainMenu.UI.Craft
{
    internal interface IResourceElement
    {
        void SetResource(string name, int count, int requirement);
        event Action<string> OnClick;
        void SetEnabled(bool enabled);
    }
}
