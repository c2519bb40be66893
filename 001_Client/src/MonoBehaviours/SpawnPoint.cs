/*
 * Marks a GameObject with an integer zoneId and has no behaviour.
 */
using UnityEngine;

namespace Client.MonoBehaviours
{
    public class SpawnPoint : MonoBehaviour
    {
        public int zoneId;
    }
}
