/*
 * Forwards every trigger entry on this object's collider to the onEnter callback, passing the
 * entering GameObject.
 */
using UnityEngine;

namespace Client.MonoBehaviours
{
    public class AirdropBehaviour : MonoBehaviour
    {
        internal System.Action<GameObject> onEnter;
        
        private void OnTriggerEnter(Collider other)
        {
            onEnter?.Invoke(other.gameObject);
        }
    }
}
