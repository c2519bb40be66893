/*
 * Straight-line strategy: the path keeps the given start and direction, spans maxDistance, and has
 * both curve coefficients a and b at zero.
 */
using UnityEngine;

namespace Client.Game.Trajectories
{
    class StraightTrajectoryStrategy : TrajectoryStrategy
    {
        public override BulletTrajectory GetTrajectory(Vector3 start, Vector3 direction, float maxDistance)
        {
            return new BulletTrajectory
            {
                direction = direction,
                distance = maxDistance,
                startPosition = start,
                a = 0f,
                b = 0f
            };
        }
    }
}
