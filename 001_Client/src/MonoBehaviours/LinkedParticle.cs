/*
 * Detaches a particle system on Awake and makes it follow a target's world position, playing while
 * the target is active in the hierarchy and stopping otherwise. With no target the particles stop.
 * Destroying this component also destroys the detached particles.
 */
using UnityEngine;

namespace Client.MonoBehaviours
{
    public class LinkedParticle : MonoBehaviour
    {
        
        [SerializeField]
        private ParticleSystem particle;
    
        [SerializeField]
        private Transform target;

        public Transform Target
        {
            get => target;
            set => target = value;
        }

        private void Awake()
        {
            particle.Stop(true);
            // Unparented, the particles no longer move or get destroyed with this object, which is
            // why OnDestroy removes them.
            particle.transform.SetParent(null, false);
        }

        private void OnDestroy()
        {
            if (particle)
            {
                Destroy(particle.gameObject);
            }
        }

        private void Update()
        {
            if (!target)
            {
                if (!particle.isStopped)
                {
                    particle.Stop(true);
                }
                
                return;
            }
            
            // Equal values mean the particles and the target disagree: stopped while the target is
            // active, or playing while it is not.
            if (particle.isStopped == Target.gameObject.activeInHierarchy)
            {
                ParticleSetActive(Target.gameObject.activeInHierarchy);
            }

            // Uses activeSelf, so the particles follow the target even while only a parent of it
            // is inactive.
            if (Target.gameObject.activeSelf)
            {
                particle.transform.position = Target.position;
            }
        }

        public void ParticleSetActive(bool active)
        {
            if (active)
            {
                particle.Play();
            }
            else
            {
                particle.Stop();
            }
        }
    }
}
