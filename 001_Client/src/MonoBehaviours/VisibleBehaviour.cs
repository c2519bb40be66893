using System;
using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// Tells whether its renderer is seen by a camera, and reports each change to the listener.
    /// </summary>
    public class VisibleBehaviour : MonoBehaviour
    {
        internal Action<bool> setVisible;

        internal bool IsVisible { get; private set; }

        private void OnBecameVisible()
        {
            IsVisible = true;
            setVisible?.Invoke(true);
        }

        private void OnBecameInvisible()
        {
            IsVisible = false;
            setVisible?.Invoke(false);
        }
    }
}
