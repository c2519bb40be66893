using Client.Lobby.Character;
using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// The drone that hovers beside its owner's character and shows when its buff is active.
    /// </summary>
    public sealed class Drone : MonoBehaviour
    {
        [SerializeField] private Vector3 offset = new Vector3(1f, 2.5f, -1f);
        [SerializeField] private float followSpeed = 5f;
        [SerializeField] private GameObject activeEffect;

        internal Character owner;

        internal bool IsDroneActive
        {
            set { activeEffect.SetActive(value); }
        }

        private void Update()
        {
            if (owner == null)
            {
                return;
            }
            Vector3 target = owner.transform.position + owner.transform.rotation * offset;
            transform.position = Vector3.Lerp(transform.position, target, followSpeed * Time.deltaTime);
        }
    }
}
