/*
 * Pressing E fires the Start trigger on each active Animator and plays each active ParticleSystem
 * under this object, so the effect can be replayed by hand.
 */
using UnityEngine;

namespace Client.MonoBehaviours
{
    public sealed class DeathlogTest : MonoBehaviour
    {
        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.E))
            {
                foreach (var animator in GetComponentsInChildren<Animator>())
                {
                    animator.SetTrigger("Start");
                }

                foreach (var particleSystem in GetComponentsInChildren<ParticleSystem>())
                {
                    particleSystem.Play();
                }
            }
        }
    }
}
