/*
 * Keeps a LineRenderer stretched between the start and end transforms, moving its first two points
 * every frame.
 */
using UnityEngine;

namespace Client.MonoBehaviours
{
    [RequireComponent(typeof(LineRenderer))]
    public class LineIK : MonoBehaviour
    {
        public Transform start;
        public Transform end;

        private LineRenderer line;
        void Awake()
        {
            line = GetComponent<LineRenderer>();
        }

        void Update()
        {
            line.SetPosition(0, start.position);
            line.SetPosition(1, end.position);
        }
    }
}
