/*
 * Base for trajectory strategies: subclasses build a path from start, direction and range, and the
 * virtual target overload turns a target into a normalized direction and a distance.
 */
using UnityEngine;

namespace Client.Game.Trajectories
{
    abstract class TrajectoryStrategy
    {
        public abstract BulletTrajectory GetTrajectory(Vector3 start, Vector3 direction, float maxDistance);
        
        public virtual BulletTrajectory GetTrajectory(Vector3 start, Vector3 target)
        {
            // When target equals start, direction comes out as the zero vector and distance as 0.
            return new BulletTrajectory
            {
                direction = (target - start).normalized,
                distance = Vector3.Distance(start, target),
                startPosition = start,
                a = 0f,
                b = 0f
            };
        }
    }
}
