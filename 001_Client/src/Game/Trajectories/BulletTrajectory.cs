/*
 * A bullet path as a start position, direction and distance, plus a and b coefficients for
 * quadratic paths.
 */
using UnityEngine;

namespace Client.Game.Trajectories
{
    public struct BulletTrajectory
    {
        public Vector3 startPosition;
        public Vector3 direction;
        public float distance;

        // Quadratic bullets:
        public float a;
        public float b;
    }
}
