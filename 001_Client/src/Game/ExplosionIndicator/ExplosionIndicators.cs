/*
 * Spawns temporary explosion markers: the constructor loads the indicator prefab from Resources
 * once, and each ShowIndicator call clones it at a position, sets its radius and has Unity destroy
 * it after time seconds. The trajectory overload first reduces a bullet path to its end point.
 */
using Client.Game.Trajectories;
using UnityEngine;

namespace Client.Game.ExplosionIndicator
{
    class ExplosionIndicators
    {
        ExplosionIndicatorInstance indicatorPrefab;

        public ExplosionIndicators()
        {
            indicatorPrefab = Resources.Load<ExplosionIndicatorInstance>("Prefabs/ExplosionIndicator");
        }

        public void ShowIndicator(Vector3 position, float radius, float time)
        {
            ExplosionIndicatorInstance indicator = Object.Instantiate(indicatorPrefab, position, Quaternion.identity);
            indicator.SetRadius(radius);
            Object.Destroy(indicator.gameObject, time);
        }

        public void ShowIndicator(BulletTrajectory trajectory, float radius, float time)
        {
            Vector3 position = trajectory.startPosition + trajectory.direction * trajectory.distance;
            // Keeps the marker at a height of at least 0.15, so an end point at y = -2 is drawn at
            // 0.15.
            position.y = Mathf.Max(position.y, 0.15f);
            ShowIndicator(position, radius, time);
        }
    }
}
