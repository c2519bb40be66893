/*
 * Data-only component pairing each wheel collider with its mesh, plus motor and steering flags
 * read elsewhere.
 */
using UnityEngine;
namespace Client.MonoBehaviours
{
    public class VehicleWheelPair : MonoBehaviour
    {
        public WheelCollider leftWheel;
        public GameObject leftWheelMesh;
        public WheelCollider rightWheel;
        public GameObject rightWheelMesh;

        public bool motor;
        public bool steering;
    }
}
