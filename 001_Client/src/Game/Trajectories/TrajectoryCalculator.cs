/*
 * Picks a trajectory strategy from a TrajectoryType once at construction and forwards both
 * GetTrajectory overloads to it. Only Straight is supported; any other type throws
 * NotImplementedException from the constructor.
 */
using System;
using UnityEngine;

namespace Client.Game.Trajectories
{
    sealed class TrajectoryCalculator
    {
        TrajectoryStrategy strategy;

        public TrajectoryCalculator(TrajectoryType type)
        {
            if (type == TrajectoryType.Straight)
            {
                strategy = new StraightTrajectoryStrategy();
            }
            else
            {
                throw new NotImplementedException(
                    $"Trajectory calculation strategy doesn't implemented for trajectoy type of {type}");
            }
        }

        public BulletTrajectory GetTrajectory(Vector3 start, Vector3 direction, float maxDistance)
        {
            return strategy.GetTrajectory(start, direction, maxDistance);
        }

        /// <summary>
        /// The target overload uses the strategy's own override if it has one, otherwise the base
        /// version in TrajectoryStrategy.
        /// </summary>
        public BulletTrajectory GetTrajectory(Vector3 start, Vector3 target)
        {
            return strategy.GetTrajectory(start, target);
        }
    }
}
