using Client.Lobby.Character;
using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// A bush or patch of grass whose trigger hides the avatars inside it. Bushes of one group
    /// share their id, so an avatar in any of them counts as in the group.
    /// </summary>
    public class StealthAvatarZone : MonoBehaviour
    {
        [SerializeField] private int id;

        /// <summary>
        /// A zone that does not hide only marks that the avatar is in cover.
        /// </summary>
        public bool enableInvisible = true;

        internal int Id => id;

        /// <summary>
        /// Tells this one zone from every other, bushes of the same group included.
        /// </summary>
        internal int UniqueZoneId => GetInstanceID();

        internal string GetMeshName()
        {
            return GetComponent<MeshFilter>().sharedMesh.name;
        }

        private void OnTriggerEnter(Collider other)
        {
            Character character = other.GetComponent<Character>();
            if (character != null && character.avatar != null)
            {
                character.avatar.AddStealthAvatarZoneInfluence(this, enableInvisible);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            Character character = other.GetComponent<Character>();
            if (character != null && character.avatar != null)
            {
                character.avatar.RemoveStealthAvatarZoneInfluence(this, enableInvisible);
            }
        }
    }
}
