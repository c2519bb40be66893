// Stand-in for the Unity engine (UnityEngine.ParticleSystem): whether it plays and its main settings; emits, simulates and draws nothing; not Unity's code.
namespace UnityEngine {
	public sealed class ParticleSystem : Component {
		public struct MinMaxCurve {
			public MinMaxCurve(float constant) {
				this.constant = constant;
			}

			public float constant { get; set; }

			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}

		// Like Unity's, a view onto the system: setting a value through a copy changes the system.
		public struct MainModule {
			readonly ParticleSystem system;

			internal MainModule(ParticleSystem system) {
				this.system = system;
			}

			public float duration => system.mainDuration;

			public MinMaxCurve startSpeed {
				get { return system.mainStartSpeed; }
				set { system.mainStartSpeed = value; }
			}

			public MinMaxCurve startSize {
				get { return system.mainStartSize; }
				set { system.mainStartSize = value; }
			}
		}

		public struct EmitParams {
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public float startLifetime { get; set; }
		}

		float mainDuration = 5f;
		MinMaxCurve mainStartSpeed = 5f;
		MinMaxCurve mainStartSize = 1f;
		bool playing;

		public MainModule main => new MainModule(this);
		public bool isStopped => !playing;

		public void Play() {
			Play(true);
		}

		public void Play(bool withChildren) {
			foreach (ParticleSystem system in Systems(withChildren))
				system.playing = true;
		}

		public void Stop() {
			Stop(true, ParticleSystemStopBehavior.StopEmitting);
		}

		public void Stop(bool withChildren) {
			Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
		}

		/// <summary>
		/// This stub ignores stopBehavior and stops each system at once, so isStopped becomes true
		/// straight away. In Unity, StopEmitting lets live particles finish, and isStopped stays
		/// false until they are gone.
		/// </summary>
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) {
			foreach (ParticleSystem system in Systems(withChildren))
				system.playing = false;
		}

		ParticleSystem[] Systems(bool withChildren) {
			return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
		}

		public void Emit(int count) {
		}

		public void Emit(EmitParams emitParams, int count) {
		}
	}
}
