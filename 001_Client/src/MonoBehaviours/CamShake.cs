/*
 * Shakes the camera through CameraShake.Shake(0.4f, 0.6f) whenever BusCollision is invoked.
 */
using Client.Game;
using UnityEngine;

namespace Client.MonoBehaviours
{
    public sealed class CamShake : MonoBehaviour
    {
        private void BusCollision()
        {
            CameraShake.Shake(0.4f, 0.6f);
        }
    }
}
