using System;
using UnityEngine;

namespace Client.UI
{
    /// <summary>
    /// Moves the object to its joint target at speed units per second; once there it calls the
    /// continuation and stays on the target.
    /// </summary>
    public class PositionJointOperation : MonoBehaviour
    {
        [SerializeField] private float speed = 2000f;

        private Action continueWith;

        public Transform JointTarget { get; set; }

        public bool IsActive { get; private set; }

        public void ApplyJoint(Action continueWith)
        {
            this.continueWith = continueWith;
            IsActive = true;
        }

        private void Update()
        {
            if (JointTarget == null)
            {
                return;
            }
            transform.position = Vector3.MoveTowards(transform.position, JointTarget.position, speed * Time.deltaTime);
            if (IsActive && transform.position == JointTarget.position)
            {
                IsActive = false;
                var action = continueWith;
                continueWith = null;
                action?.Invoke();
            }
        }
    }
}
