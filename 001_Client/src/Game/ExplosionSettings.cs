using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// An explosion effect: its particle systems and sound, played from the start each time one
    /// is made.
    /// </summary>
    public class ExplosionSettings : MonoBehaviour
    {
        [SerializeField] private ParticleSystem[] particleSystems = new ParticleSystem[0];
        [SerializeField] private AudioSource audioSource;

        internal void Initialize()
        {
            foreach (ParticleSystem particleSystem in particleSystems)
            {
                particleSystem.Play();
            }
            if (audioSource != null)
            {
                audioSource.Play();
            }
        }
    }
}
