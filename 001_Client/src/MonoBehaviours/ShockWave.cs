/*
 * Plays a one-shot shock wave: enabling restarts t at 0, and each frame t grows by speed per
 * second. The three curves sampled at t, plus scale, are packed into the material's
 * _ShockWaveParams vector. At t of 1 the object deactivates itself, so enabling it again replays
 * the wave; e.g. speed 2 lasts half a second.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace Client.MonoBehaviours
{
    public sealed class ShockWave : MonoBehaviour
    {
        public AnimationCurve radiusOverTime;
        public AnimationCurve amplitudeOverTime;
        public AnimationCurve waveSizeOverTime;
        public float speed;
        public float scale;
        private Material material;
        private float t;
        
        private static readonly int ParamPropertyId = Shader.PropertyToID("_ShockWaveParams");


        private void Awake()
        {
            // Reading .material gives this renderer its own instance, so separate waves keep
            // separate parameters.
            material = GetComponent<MeshRenderer>().material;
        }

        private void OnEnable()
        {
            t = 0f;
            
            UpdateShaderParams();
        }

        void Update()
        {
            t += speed * Time.deltaTime;

            UpdateShaderParams();

            // The final values are sent before deactivating, so the last frame samples the curves
            // at or just past 1.
            if (t >= 1.0f)
            {
                gameObject.SetActive(false);
            }
        }

        private void UpdateShaderParams()
        {
            material.SetVector(ParamPropertyId,
                new Vector4(radiusOverTime.Evaluate(t), amplitudeOverTime.Evaluate(t), waveSizeOverTime.Evaluate(t), scale));
        }
    }
}
