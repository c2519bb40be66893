/*
 * Sizes an explosion indicator's particle sprite; SetRadius writes the diameter, so radius 3 gives
 * a start size of 6.
 */
using UnityEngine;

namespace Client.Game.ExplosionIndicator
{
    public class ExplosionIndicatorInstance : MonoBehaviour
    {
        [SerializeField] ParticleSystem sprite;

        public void SetRadius(float radius)
        {
            ParticleSystem.MainModule main = sprite.main;
            main.startSize = radius * 2;
        }
    }
}
