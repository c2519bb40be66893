/*
 * Holds an auto-shoot flag, a local offset for an auto-shot progress bar and an AvatarController
 * callback. In the editor it draws a translucent green sphere at that offset.
 */
using System;
using Client.Game;
using UnityEngine;

namespace Client.MonoBehaviours
{
    public sealed class BulletReceiver : MonoBehaviour
    {
        public bool autoShoot = false;
        public Vector3 autoShotProgressBarLocalPosition;
        internal Action<AvatarController> OnAvatarBulletReceived;
        
        private void OnDrawGizmos()
        {
            Gizmos.color =  new Color32(0, 255, 30,170 );
            // The offset is added along world axes, so it ignores rotation and scale.
            Gizmos.DrawSphere(transform.position+autoShotProgressBarLocalPosition, 0.3f);
        }
    }
}
