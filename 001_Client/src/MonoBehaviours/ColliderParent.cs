using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// Names the object a collider stands for, when the collider sits on a child of it.
    /// </summary>
    public class ColliderParent : MonoBehaviour
    {
        public GameObject parent;
    }
}
