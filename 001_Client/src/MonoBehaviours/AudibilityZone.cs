using System;
using Client.Lobby.Character;
using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// An area where moving makes noise: an avatar that moves inside it can be heard.
    /// </summary>
    public class AudibilityZone : MonoBehaviour
    {
        /// <summary>
        /// Flags, since an avatar can stand in several zones at once.
        /// </summary>
        [Flags]
        public enum Kind
        {
            None = 0,
            Noisy = 1
        }

        [SerializeField] private Kind kind = Kind.Noisy;

        private void OnTriggerEnter(Collider other)
        {
            Character character = other.GetComponent<Character>();
            if (character != null && character.avatar != null)
            {
                character.avatar.AddAudibilityZoneInfluence(kind);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            Character character = other.GetComponent<Character>();
            if (character != null && character.avatar != null)
            {
                character.avatar.RemoveAudibilityZoneInfluence(kind);
            }
        }
    }
}
