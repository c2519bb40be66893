// Stand-in for the Unity engine (UnityEngine.Time): frame time advanced by EngineHost a fixed step per frame; not Unity's code.
namespace UnityEngine {
	public static class Time {
		static float scaledTime;
		static float scaledDelta;
		static float unscaled;
		static float unscaledDelta;
		static float fixedTimeValue;
		static float levelLoadTime;
		static bool inFixedStep;
		static float scale = 1f;

		public static float time => inFixedStep ? fixedTimeValue : scaledTime;
		public static float deltaTime => inFixedStep ? fixedDeltaTime : scaledDelta;
		public static float unscaledTime => unscaled;
		public static float unscaledDeltaTime => unscaledDelta;
		/// <summary>
		/// This is not smoothed here. It is the last frame's scaled delta, which Unity averages
		/// over frames.
		/// </summary>
		public static float smoothDeltaTime => scaledDelta;
		/// <summary>
		/// This moves only by the step passed to BeginFrame, so it follows simulated frames, not
		/// the wall clock as in Unity.
		/// </summary>
		public static float realtimeSinceStartup => unscaled;
		public static float timeSinceLevelLoad => scaledTime - levelLoadTime;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int frameCount { get; private set; }

		public static float timeScale {
			get { return scale; }
			set { scale = value < 0f ? 0f : value; }
		}

		internal static void BeginFrame(float step) {
			frameCount++;
			unscaledDelta = step;
			unscaled += step;
			scaledDelta = step * scale;
			scaledTime += scaledDelta;
		}

		// One FixedUpdate step each time fixedDeltaTime fits into the scaled time that has passed.
		internal static bool NextFixedStep() {
			if (fixedDeltaTime <= 0f || fixedTimeValue + fixedDeltaTime > scaledTime + 1e-5f) {
				inFixedStep = false;
				return false;
			}
			fixedTimeValue += fixedDeltaTime;
			inFixedStep = true;
			return true;
		}

		internal static void EndFixedSteps() {
			inFixedStep = false;
		}

		internal static void LevelLoaded() {
			levelLoadTime = scaledTime;
		}

		internal static void Reset() {
			scaledTime = scaledDelta = unscaled = unscaledDelta = fixedTimeValue = levelLoadTime = 0f;
			inFixedStep = false;
			scale = 1f;
			fixedDeltaTime = 0.02f;
			frameCount = 0;
		}
	}
}
