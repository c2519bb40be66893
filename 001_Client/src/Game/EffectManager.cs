/*
 * Spawns and recycles the client's particle, sound and text effects, culling most of them when
 * they fall outside a horizontal radius around the camera. The radius is recomputed in Update from
 * the camera's height, tilt, field of view and screen aspect. It stays zero until Update first
 * runs, so earlier range-checked emits are skipped unless they sit exactly under the camera.
 * Effects come from several sources: shared systems per EffectType, single named instances loaded
 * on demand, fixed rings of pooled hit effects, per-name stacks of whole prefabs and per-buff
 * stacks. Update also retires expired explosions and returns expired pooled effects to their
 * stacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Client.MonoBehaviours;
using Client.Game.Buffs;

namespace Client.Game
{
    internal class EffectManager
    {
        /// <summary>
        /// Each member below Count is loaded by name from Prefabs/Effects in the constructor, so
        /// every name needs a prefab there. Count sizes the array and must stay last.
        /// </summary>
        internal enum EffectType
        {
            Tracer = 0,
            Dust,
            Concrete,
            TracerGlow,
            ShieldHit,
            ShieldHitGlow,

            Count
        }

        private Camera camera;
        /// <summary>
        /// Visible ground width per unit of camera distance, 2·tan(fov/2)·aspect.
        /// </summary>
        private float visibilityFactor;
        /// <summary>
        /// Squared culling radius in world units on the XZ plane.
        /// </summary>
        private float visibleRangeSq;

        /// <summary>
        /// One instance per EffectType, moved to the requested pose on every Emit call.
        /// </summary>
        private ParticleSystem[] particleSystems = new ParticleSystem[(int)EffectType.Count];

        /// <summary>
        /// Element 0 is the template that GetEffectLabel clones when every label is busy.
        /// </summary>
        private List<EffectLabel> effectLabels = new List<EffectLabel>(32);

        /// <summary>
        /// Ring size for namedEffectPool and initial capacity of namedParticleSystems.
        /// </summary>
        const int NamedEffectPoolCount = 32;
        /// <summary>
        /// Each queue is a ring: EmitFromPool plays the front instance and re-enqueues it, so a
        /// 33rd play restarts the oldest one.
        /// </summary>
        private Dictionary<string, Queue<ParticleSystem>> namedEffectPool = new Dictionary<string, Queue<ParticleSystem>>();
        /// <summary>
        /// One instance per name, holding all its particle systems; the first element's transform
        /// is the one repositioned.
        /// </summary>
        private Dictionary<string, ParticleSystem[]> namedParticleSystems= new Dictionary<string, ParticleSystem[]>(NamedEffectPoolCount);

        /// <summary>
        /// Every explosion gets the same lifetime, so the queue is also ordered by end time and
        /// Update only needs to look at its front.
        /// </summary>
        private Queue<ActiveExplosion> activeExplosions = new Queue<ActiveExplosion>(1);


        /// <summary>
        /// Keyed by prefab path under Prefabs/Effects; filled lazily by Create.
        /// </summary>
        private Dictionary<string, EffectPool> effectPools = new Dictionary<string, EffectPool>();
        /// <summary>
        /// Indexed by the byte value of BuffType; a slot stays null when PreloadEffects found no
        /// prefab for that buff.
        /// </summary>
        private Stack<Effect>[] buffEffectPools = new Stack<Effect>[16];

        struct ActiveExplosion
        {
            public ExplosionSettings explosion;
            public float endtime;
        }

        /// <summary>
        /// duration is the longest main.duration among the first instance's particle systems;
        /// activeEffects is in start order.
        /// </summary>
        class EffectPool
        {
            public float duration;
            public Stack<Effect> pool = new Stack<Effect>();
            public Queue<ActiveEffect> activeEffects = new Queue<ActiveEffect>();
        }

        public struct Effect
        {
            public Transform transform;
            public ParticleSystem[] particleSystems;
            public AudioSource audioSource;
        }

        /// <summary>
        /// An effect in use together with the Time.time at which Update stops it and returns it to
        /// its pool.
        /// </summary>
        struct ActiveEffect
        {
            public Effect effect;
            public float endTime;
        }

        /// <summary>
        /// Needs Camera.main to exist at construction time.
        /// </summary>
        public EffectManager()
        {
            EffectLabel label = Resources.Load<EffectLabel>(@"Prefabs/Effects/EffectLabel");
            effectLabels.Add(GameObject.Instantiate(label));
            // Keeps the template label far below the scene.
            effectLabels[0].transform.position = new Vector3(0, -1000, 0);

            for (int i = 0; i < particleSystems.Length; ++i)
            {
                string effectName = ((EffectType)i).ToString();
                ParticleSystem particleSystem = GameObject.Instantiate(Resources.Load<ParticleSystem>(@"Prefabs/Effects/" + effectName));
                particleSystem.gameObject.name = effectName;
                particleSystems[i] = particleSystem;
            }

            camera = Camera.main;
            // For example, a 60° field of view on a 16:9 screen gives 2·tan(30°)·1.778 ≈ 2.05.
            visibilityFactor = Mathf.Tan(camera.fieldOfView * Mathf.Deg2Rad * 0.5f) * (float)Screen.width / Screen.height * 2;
        }

        internal void Update()
        {
            // Height over forward.y is the distance along the view ray to the ground. It is
            // negative when looking down, which squaring removes. For example, height 20 and
            // forward.y −0.7 give 2.05·20/0.7 ≈ 58.6, so the radius squared is about 3434.
            visibleRangeSq = visibilityFactor * camera.transform.position.y / camera.transform.forward.y;
            visibleRangeSq *= visibleRangeSq;

            // Stops at the first unexpired explosion because the queue is time ordered.
            while (activeExplosions.Count > 0)
            {
                ActiveExplosion explosion = activeExplosions.Peek();
                if (explosion.endtime > Time.time)
                    break;

                GameObject.Destroy(explosion.explosion.gameObject);
                // Destroy is deferred to the end of the frame, so the object is also deactivated
                // to hide it immediately.
                explosion.explosion.gameObject.SetActive(false);
                activeExplosions.Dequeue();
            }

            // Same time-ordered draining per pool: each expired effect is stopped and pushed back
            // for reuse. It stays active and parented where it was.
            foreach (KeyValuePair<string, EffectPool> pool in this.effectPools)
            {
                Queue<ActiveEffect> activeEffects = pool.Value.activeEffects;
                while (activeEffects.Count > 0)
                {
                    ActiveEffect effect = activeEffects.Peek();
                    if (effect.endTime > Time.time)
                        break;

                    // Null checks cover child systems destroyed along with a parent the effect was
                    // attached to.
                    for (int i = 0; i < effect.effect.particleSystems.Length; ++i)
                        if (effect.effect.particleSystems[i] != null)
                            effect.effect.particleSystems[i].Stop();

                    if (effect.effect.audioSource != null)
                        effect.effect.audioSource.Stop();

                    pool.Value.pool.Push(effect.effect);
                    activeEffects.Dequeue();
                }
            }
        }

        /// <summary>
        /// Culls by horizontal distance from the camera position, then emits from the shared system
        /// after moving it to the given pose.
        /// </summary>
        internal void Emit(EffectType effectType, Vector3 position, Quaternion rotation, int count)
        {
            Vector3 cameraPosition = camera.transform.position;
            float dx = position.x - cameraPosition.x;
            float dz = position.z - cameraPosition.z;
            if (dx * dx + dz * dz > visibleRangeSq)
                return;

            ParticleSystem system = particleSystems[(int)effectType];
            system.transform.SetPositionAndRotation(position, rotation);
            system.Emit(count);
        }

        /// <summary>
        /// Lazily loads the named prefab on first use, then emits count particles from each of its
        /// systems.
        /// </summary>
        internal void Emit(string name, Vector3 position, Quaternion rotation, int count)
        {
            if (string.IsNullOrEmpty(name))
                return;

            Vector3 cameraPosition = camera.transform.position;
            float dx = position.x - cameraPosition.x;
            float dz = position.z - cameraPosition.z;
            if (dx * dx + dz * dz > visibleRangeSq)
                return;

            if (!namedParticleSystems.ContainsKey(name))
                PreloadEffect(name);

            ParticleSystem[] particleSystems = namedParticleSystems[name];
            particleSystems[0].transform.SetPositionAndRotation(position, rotation);

            for (int i = 0; i < particleSystems.Length; ++i)
                particleSystems[i].Emit(count);
        }

        /// <summary>
        /// Plays a whole prefab from its ring instead of emitting a particle count. The first use
        /// of a name creates all 32 instances.
        /// </summary>
        internal void EmitFromPool(string name, Vector3 position, Quaternion rotation)
        {
            if (string.IsNullOrEmpty(name))
                return;

            Vector3 cameraPosition = camera.transform.position;
            float dx = position.x - cameraPosition.x;
            float dz = position.z - cameraPosition.z;
            if (dx * dx + dz * dz > visibleRangeSq)
                return;

            if (!namedEffectPool.ContainsKey(name))
                PreloadEffectForPool(name);

            var pool = namedEffectPool[name];
            ParticleSystem ps = pool.Dequeue();
            ps.transform.SetPositionAndRotation(position, rotation);
            ps.Play();
            pool.Enqueue(ps);
        }

        /// <summary>
        /// Culls by the XZ distance from the camera to the infinite line through position and
        /// target, so a tracer that passes near the camera is kept even if both ends are far. For
        /// example, position (0,0), target (10,0) and camera (5,30) leave a perpendicular of
        /// (0,30), giving 900. If target equals position in XZ, the division yields NaN, the
        /// comparison is false and nothing is culled.
        /// </summary>
        internal void Emit(EffectType effectType, Vector3 position, Vector3 target, int count, float distance = 0)
        {
            Vector3 cameraPosition = camera.transform.position;
            Vector2 projectileDirection = new Vector2(target.x - position.x, target.z - position.z);
            Vector2 cameraDirection = new Vector2(cameraPosition.x - position.x, cameraPosition.z - position.z);
            Vector2 projectileToCamera = cameraDirection - Vector2.Dot(projectileDirection, cameraDirection) * projectileDirection / Vector2.Dot(projectileDirection, projectileDirection);
            if (projectileToCamera.sqrMagnitude > visibleRangeSq)
                return;

            var particleSystem = particleSystems[(int)effectType];
            var emitParams = new ParticleSystem.EmitParams
            {
                position = position
            };
            // Only the constant start speed is used; the particle aims at target at that speed.
            float speed = particleSystem.main.startSpeed.constant;
            emitParams.velocity = (target - position).normalized * speed;
            // Lifetime is set so the particle dies after travelling distance, e.g. 50 units at
            // speed 200 gives 0.25 s.
            if (distance > 0)
                emitParams.startLifetime = distance / speed;
            particleSystem.Emit(emitParams, count);
        }

        /// <summary>
        /// Sets _FogFactor to 1 or 0 on every material of every child particle renderer that
        /// defines it.
        /// </summary>
        internal static void SetFogFactor(GameObject gameObject, bool enable)
        {
            ParticleSystem[] pss = gameObject.GetComponentsInChildren<ParticleSystem>();
            foreach (var ps in pss)
            {
                var renderer = ps.GetComponent<ParticleSystemRenderer>();
                if (renderer != null)
                {
                    foreach (var mat in renderer.materials)
                    {
                        if (mat.HasProperty("_FogFactor"))
                        {
                            mat.SetFloat("_FogFactor", enable ? 1.0f : 0.0f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same line-based culling as the EffectType overload, but only the named prefab's first
        /// particle system emits.
        /// </summary>
        internal void Emit(string name, Vector3 position, Vector3 target, int count, float distance = 0)
        {
            if (string.IsNullOrEmpty(name))
                return;

            Vector3 cameraPosition = camera.transform.position;
            Vector2 projectileDirection = new Vector2(target.x - position.x, target.z - position.z);
            Vector2 cameraDirection = new Vector2(cameraPosition.x - position.x, cameraPosition.z - position.z);
            Vector2 projectileToCamera = cameraDirection - Vector2.Dot(projectileDirection, cameraDirection) * projectileDirection / Vector2.Dot(projectileDirection, projectileDirection);
            if (projectileToCamera.sqrMagnitude > visibleRangeSq)
                return;

            if (!namedParticleSystems.ContainsKey(name))
                PreloadEffect(name);

            ParticleSystem[] particleSystems = namedParticleSystems[name];
            var emitParams = new ParticleSystem.EmitParams
            {
                position = position
            };
            float speed = particleSystems[0].main.startSpeed.constant;
            emitParams.velocity = (target - position).normalized * speed;
            if (distance > 0)
                emitParams.startLifetime = distance / speed;
            particleSystems[0].Emit(emitParams, count);
        }

        /// <summary>
        /// Creates a fresh, unpooled explosion that Update destroys 100 s later. It also shakes the
        /// camera according to horizontal distance.
        /// </summary>
        public void CreateExplosion(Vector3 position, float radius, bool enableFogFactor)
        {
            Vector3 cameraPosition = camera.transform.position;
            float dx = position.x - cameraPosition.x;
            float dz = position.z - cameraPosition.z;
            if (dx * dx + dz * dz > visibleRangeSq)
                return;

            ExplosionSettings prefab = Resources.Load<ExplosionSettings>(@"Prefabs/Effects/Explosion");
            ExplosionSettings explosion = GameObject.Instantiate(prefab);
            explosion.Initialize();
            SetFogFactor(explosion.gameObject, enableFogFactor);
            // Raised 1.55 units above the given point.
            explosion.transform.position = position + new Vector3(0, 1.55f, 0);
            activeExplosions.Enqueue(new ActiveExplosion
            {
                explosion = explosion,
                endtime = Time.time + 100f
            });

            // The prefab must have a child named Decal; its height is set to an absolute y of
            // 3.25.
            var shader = explosion.transform.Find("Decal");
            var shaderPos = shader.position;
            shaderPos.y = 3.25f;
            shader.position = shaderPos;

            // 爆炸震动
            Vector2 cameraPos = new Vector2(cameraPosition.x, cameraPosition.z);
            Vector2 posWorld = new Vector2(position.x, position.z);
            float distance = Vector2.Distance(cameraPos, posWorld);
            float maxDst = Client.MonoBehaviours.Settings.Instance.cameraSettings.explosionMaxShakeDst;
            // Mathf.Lerp clamps t to 0..1, so shake fades linearly to zero at maxDst. For example,
            // max power 1, maxDst 100 and distance 25 give 0.75.
            float percentage = Mathf.Lerp(Client.MonoBehaviours.Settings.Instance.cameraSettings.explosionMaxShakePow, 0, distance / maxDst);
            CameraShake.Shake(0.5f, percentage);
        }

        /// <summary>
        /// Out of range, a randomly picked simple prefab is spawned instead of skipping, and no
        /// shake is applied. In range, the full prefab is spawned. Instances are not tracked here.
        /// </summary>
        public void CreateVehicleExplosion(Vector3 position, Quaternion rotation)
        {
            Vector3 cameraPosition = camera.transform.position;
            float dx = position.x - cameraPosition.x;
            float dz = position.z - cameraPosition.z;
            if (dx * dx + dz * dz > visibleRangeSq)
            {
                // Random.Range with integer bounds excludes 2, so each simple variant has equal
                // odds.
                GameObject.Instantiate(Resources.Load(UnityEngine.Random.Range(0, 2) == 0 ? @"Prefabs/Effects/VehicleExplosions/Simple1" : @"Prefabs/Effects/VehicleExplosions/Simple2"), position, rotation);
                return;
            }
            GameObject.Instantiate(Resources.Load(@"Prefabs/Effects/VehicleExplosions/Full"), position, rotation);

            // 爆炸震动
            Vector2 cameraPos = new Vector2(cameraPosition.x, cameraPosition.z);
            Vector2 posWorld = new Vector2(position.x, position.z);
            float distance = Vector2.Distance(cameraPos, posWorld);
            float maxDst = Client.MonoBehaviours.Settings.Instance.cameraSettings.explosionMaxShakeDst;
            float percentage = Mathf.Lerp(Client.MonoBehaviours.Settings.Instance.cameraSettings.explosionMaxShakePow, 0, distance / maxDst);
            CameraShake.Shake(0.5f, percentage);
        }

        /// <summary>
        /// Reuses an idle instance from the name's stack or instantiates a new one, plays it and
        /// queues it for Update to retire. A negative overrideTime means the pool's duration is
        /// used. Returns false only when the prefab cannot be loaded.
        /// </summary>
        private bool Create(string name, ref Effect effectInstance, float overrideTime)
        {
            EffectPool effectPool;
            if (effectPools.TryGetValue(name, out effectPool))
            {
                if (effectPool.pool.Count > 0)
                    effectInstance = effectPool.pool.Pop();
                
                // Also covers an empty stack and a pooled object that was destroyed, since Unity
                // compares destroyed objects to null.
                if (effectInstance.transform == null)
                {
                    if (!InstantiateEffect(name, ref effectInstance))
                        return false;
                }
            }
            else
            {
                if (!InstantiateEffect(name, ref effectInstance))
                    return false;
                // The pool is created only after a successful load, so a missing name is retried
                // on every call.
                effectPool = new EffectPool();
                effectPools.Add(name, effectPool);

                for (int i = 0; i < effectInstance.particleSystems.Length; ++i)
                {
                    if (effectInstance.particleSystems[i].main.duration > effectPool.duration)
                        effectPool.duration = effectInstance.particleSystems[i].main.duration;
                }
            }

            effectInstance.transform.gameObject.SetActive(true);
            for (int i = 0; i < effectInstance.particleSystems.Length; ++i)
                effectInstance.particleSystems[i].Play();
            if (effectInstance.audioSource != null)
                effectInstance.audioSource.Play();

            effectPool.activeEffects.Enqueue(new ActiveEffect()
            {
                effect = effectInstance,
                endTime = Time.time + (overrideTime < 0 ? effectPool.duration : overrideTime)
            });
            return true;
        }

        public bool TryCreateEffect(string name, Transform parent, float overrideTime = -1)
        {
            Effect instance = new Effect();
            if (Create(name, ref instance, overrideTime))
            {
                instance.transform.localPosition = Vector3.zero;
                // With worldPositionStays false, the zero local position puts the effect at the
                // parent's origin.
                instance.transform.SetParent(parent, false);
                return true;
            }
            return false;
        }

        public void CreateEffect(string name, Transform parent, float overrideTime = -1) 
        {
            // A missing prefab is reported as a NullReferenceException carrying the name.
            if (!TryCreateEffect(name, parent, overrideTime))
                throw new NullReferenceException("Can not create effect with name: " + name);
        }

        public bool TryCreateEffect(string name, Vector3 position, float overrideTime = -1)
        {
            Effect instance = new Effect();
            if (Create(name, ref instance, overrideTime))
            {
                instance.transform.localPosition = position;
                // With worldPositionStays false, the local values set just before are kept as
                // world values, so a reused instance still parented elsewhere lands at position in
                // world space.
                instance.transform.SetParent(null, false);
                return true;
            }
            return false;
        }

        public void CreateEffect(string name, Vector3 position, float overrideTime = -1)
        {
            if (!TryCreateEffect(name, position, overrideTime))
                throw new NullReferenceException("Can not create effect with name: " + name);
        }

        /// <summary>
        /// Always uses the pool's default duration.
        /// </summary>
        public bool TryCreateEffect(string name, Vector3 position, Quaternion rotation)
        {
            Effect instance = new Effect();
            if (Create(name, ref instance, -1))
            {
                instance.transform.localPosition = position;
                instance.transform.localRotation = rotation;
                instance.transform.SetParent(null, false);
                return true;
            }
            return false;
        }

        public void CreateEffect(string name, Vector3 position, Quaternion rotation)
        {
            if (!TryCreateEffect(name, position, rotation))
                throw new NullReferenceException("Can not create effect with name: " + name);
        }

        /// <summary>
        /// All outputs stay null when this buff has no pool slot or its prefab fails to load, so
        /// callers must check transform. A reused instance is replayed; a new one is only
        /// activated.
        /// </summary>
        public void PopEffect(BuffType buffType, out Transform transform, out ParticleSystem[] ps, out AudioSource audioSource)
        {
            transform = null;
            ps = null;
            audioSource = null;

            var stack = this.buffEffectPools[(byte)buffType];
            if (stack == null)
                return;

            var buff = new Effect();
            if (stack.Count > 0 && buff.transform == null)
                buff = stack.Pop();

            if (buff.transform != null)
            {
                for (int i = 0; i < buff.particleSystems.Length; ++i)
                    buff.particleSystems[i].Play();
                if (buff.audioSource != null)
                    buff.audioSource.Play();
            }
            else
            {
                if (!InstantiateEffect(@"BuffEffects/" + buffType.ToString(), ref buff))
                    return;
                buff.transform.gameObject.SetActive(true);
            }

            transform = buff.transform;
            ps = buff.particleSystems;
            audioSource = buff.audioSource;
            // Zeroed relative to any current parent, then detached keeping that world position.
            transform.localPosition = Vector3.zero;
            transform.SetParent(null);
        }

        /// <summary>
        /// Returns a buff effect handed out by PopEffect after stopping its systems and sound. The
        /// buff's slot must have been created by PreloadEffects.
        /// </summary>
        public void PushEffect(BuffType buffType, Transform transform, ParticleSystem[] ps, AudioSource audioSource)
        {
            for (int i = 0; i < ps.Length; ++i)
                ps[i].Stop();
            if (audioSource != null)
                audioSource.Stop();
            buffEffectPools[(byte)buffType].Push(new Effect()
            {
                transform = transform,
                particleSystems = ps,
                audioSource = audioSource
            });
        }

        /// <summary>
        /// Returns false when the path is missing or not a GameObject. A loaded instance is left
        /// inactive for the caller to activate.
        /// </summary>
        private bool InstantiateEffect(string name, ref Effect effectInstance)
        {
            GameObject prefab = Resources.Load(@"Prefabs/Effects/" + name) as GameObject;
            if (!prefab)
                return false;
            var effect = GameObject.Instantiate(prefab);
            effectInstance = new Effect { transform = effect.transform, particleSystems = effect.GetComponentsInChildren<ParticleSystem>(), audioSource = effect.GetComponent<AudioSource>(), };
            effectInstance.transform.gameObject.SetActive(false);
            return true;
        }

        public void CreateDamageLabel(Vector3 damageSourcePos, Vector3 victimPos, int damage, bool isCritical)
        {
            var label = GetEffectLabel();
            label.Enable(victimPos, damageSourcePos, damage.ToString(), isCritical, EffectLabel.Type.WeaponDamage);
        }

        public void CreateHealingLabel(Vector3 position, int healingAmount)
        {
            var label = GetEffectLabel();
            label.Enable(position, position, healingAmount.ToString(), false, EffectLabel.Type.Heal);
        }

        public void CreateDotLabel(Vector3 position, int damage)
        {
            var label = GetEffectLabel();
            label.Enable(position, position, damage.ToString(), false, EffectLabel.Type.DOT);
        }

        /// <summary>
        /// Takes the first inactive label, otherwise clones the template, so the list grows with
        /// the peak number of simultaneous labels.
        /// </summary>
        private EffectLabel GetEffectLabel()
        {
            foreach (EffectLabel effectLabel in effectLabels)
                if (!effectLabel.IsActive)
                    return effectLabel;

            effectLabels.Add(GameObject.Instantiate(effectLabels[0]));
            return effectLabels[effectLabels.Count - 1];
        }

        /// <summary>
        /// Warms up weapon effects, the five hit-effect rings (160 instances), one instance per
        /// buff slot, explosion audio and the vehicle explosion prefabs.
        /// </summary>
        public void PreloadEffects()
        {
            Weapon[] weapons = Resources.LoadAll<Weapon>(@"Prefabs/Weapons/");
            foreach (Weapon weapon in weapons)
            {
                PreloadEffect(weapon.muzzleEffect);
                PreloadEffect(weapon.shellEffect);
                PreloadEffect(weapon.tracerEffect);
            }

            PreloadEffectForPool("Meat");
            PreloadEffectForPool("Meat_crit");
            PreloadEffectForPool("Ground");
            PreloadEffectForPool("Metal");
            PreloadEffectForPool("wood");

            // Each of the 16 slots tries BuffEffects/ plus the BuffType name; undefined values
            // format as their number. The loaded instance is activated but stopped, ready for
            // PopEffect.
            for (int i = 0; i < this.buffEffectPools.Length; ++i)
            {
                Effect effect = new Effect();
                var buffType = (BuffType)(byte)i;
                if (InstantiateEffect(@"BuffEffects/" + buffType.ToString(), ref effect))
                {
                    this.buffEffectPools[i] = new Stack<Effect>();
                    this.buffEffectPools[i].Push(effect);
                    effect.transform.gameObject.SetActive(true);
                    for (int j = 0; j < effect.particleSystems.Length; ++j)
                        effect.particleSystems[j].Stop();
                    if (effect.audioSource != null)
                        effect.audioSource.Stop();
                }
            }

            // playOnAwake is switched off on the loaded asset only while one off-screen copy is
            // instantiated, so that copy stays silent, then switched back on.
            AudioSource explosionAudio = Resources.Load<ExplosionSettings>(@"Prefabs/Effects/Explosion").GetComponent<AudioSource>();
            explosionAudio.playOnAwake = false;
            GameObject.Instantiate(explosionAudio, new Vector3(-1000, -1000, -100f), Quaternion.identity);
            explosionAudio.playOnAwake = true;

            // Loaded ahead of CreateVehicleExplosion; the results are not stored.
            Resources.Load<GameObject>(@"Prefabs/Effects/VehicleExplosions/Full");
            Resources.Load<GameObject>(@"Prefabs/Effects/VehicleExplosions/Simple1");
            Resources.Load<GameObject>(@"Prefabs/Effects/VehicleExplosions/Simple2");
        }

        /// <summary>
        /// The name must resolve to a GameObject prefab. A repeated name replaces the stored
        /// systems with a new instance's.
        /// </summary>
        void PreloadEffect(string name)
        {
            if (string.IsNullOrEmpty(name))
                return;

            string userData = name;
            GameObject go = GameObject.Instantiate(Resources.Load(@"Prefabs/Effects/" + name) as GameObject);
            go.gameObject.name = userData;
            namedParticleSystems[userData] = go.GetComponentsInChildren<ParticleSystem>();
        }

        /// <summary>
        /// Fills a ring of 32 stopped instances parked below the scene at y = −100; the prefab must
        /// exist.
        /// </summary>
        void PreloadEffectForPool(string name)
        {
            var prefab = Resources.Load<ParticleSystem>(@"Prefabs/Effects/" + name);
            var queue = new Queue<ParticleSystem>(NamedEffectPoolCount);
            for (int i = 0; i < NamedEffectPoolCount; ++i)
            {
                var go = GameObject.Instantiate(prefab, new Vector3(0, -100f, 0), Quaternion.identity);
                go.Stop();
                go.gameObject.name = name;
                queue.Enqueue(go);
            }
            namedEffectPool[name] = queue;
        }
    }
}
