/*
 * Moves the two menu cameras toward targets set by LookAtCharacter and LookAtChest. The setters
 * only change target values; each Update moves the world camera's look point, both fields of view,
 * the character camera's local z offset and the global _BackgroundFade shader value part of the
 * way toward them. Because each step covers a share of the remaining distance scaled by deltaTime,
 * motion slows as it nears the target. IsLookingAtTarget tells callers when the look point has
 * nearly arrived.
 */
using UnityEngine;

namespace Client.MainMenu
{
    class MenuCamera : MonoBehaviour
    {
        [SerializeField]
        private Transform characterTransformZoom;
        [SerializeField]
        private Transform characterTransform;
        [SerializeField]
        private Transform chestTransform;
        [SerializeField]
        private float zoomSpeed = 2f;

        [SerializeField]
        private float defaultFOV = 60;
        [SerializeField]
        private float zoomFOV = 30;

        [SerializeField]
        private float playerCameraZoomFOV = 75;

        [SerializeField]
        private float playerCameraOffset = 1.5f;

        [SerializeField]
        private Camera characterCam;

        [SerializeField]
        private Camera worldCam;

        /// <summary>
        /// Written each frame to the global shader float _BackgroundFade; 1 is the default view and
        /// 0.3 the zoomed view.
        /// </summary>
        private float backgroundFade = 1f;
        private float backgroundFadeTarget = 1;
        private float FOVTarget;
        private float playerCameraOffsetTarget;
        private float playerCameraFovTarget;

        /// <summary>
        /// The smoothed point the world camera looks at; it follows nextTarget in Update.
        /// </summary>
        private Vector3 currentTarget;
        private Vector3 nextTarget;

        void Awake()
        {
            FOVTarget = defaultFOV;
            playerCameraFovTarget = defaultFOV;
            currentTarget = characterTransform.position;
            nextTarget = currentTarget;
            backgroundFade = 1;
        }

        /// <summary>
        /// True once the smoothed look point is within the 0.025 threshold of nextTarget, so
        /// callers can wait for a camera move to finish.
        /// </summary>
        public bool IsLookingAtTarget => currentTarget.SqrDistance(nextTarget) < 0.025f;

        public void LookAtCharacter(bool zoomed, Vector3 offset = new Vector3())
        {
            if (zoomed)
            {
                // The offset is given in the zoom transform's local space and converted to a world
                // point.
                nextTarget = characterTransformZoom.TransformPoint(offset);
                FOVTarget = zoomFOV;
                playerCameraFovTarget = playerCameraZoomFOV;
                playerCameraOffsetTarget = playerCameraOffset;
                backgroundFadeTarget = 0.3f;
            }
            else
            {
                nextTarget = characterTransform.position;
                FOVTarget = defaultFOV;
                playerCameraFovTarget = defaultFOV;
                playerCameraOffsetTarget = 0;
                backgroundFadeTarget = 1;
            }
        }

        public void LookAtChest()
        {
            // Only the look point changes; the fields of view, the camera offset and the
            // background fade keep their current targets.
            nextTarget = chestTransform.position;
        }

        void Update()
        {
            // Each frame closes a share of the gap: at 0.02 s per frame the factor is 0.03, so 3%
            // of the remaining distance.
            backgroundFade = Mathf.Lerp(backgroundFade, backgroundFadeTarget, Time.deltaTime * 1.5f);
            // Snapping once within 0.05 lets the fade actually reach its target instead of only
            // approaching it.
            if (Mathf.Abs(backgroundFade - backgroundFadeTarget) < 0.05f) backgroundFade = backgroundFadeTarget;
            Shader.SetGlobalFloat("_BackgroundFade", backgroundFade);

            currentTarget = Vector3.Lerp(currentTarget, nextTarget, Time.deltaTime * zoomSpeed);
            worldCam.transform.LookAt(currentTarget);

            var pos = characterCam.transform.localPosition;
            // Moves the character camera along its local z axis toward 0, or toward
            // playerCameraOffset while zoomed.
            pos.z = Mathf.Lerp(pos.z, playerCameraOffsetTarget, Time.deltaTime * zoomSpeed);
            characterCam.transform.localPosition = pos;
            characterCam.fieldOfView = Mathf.Lerp(characterCam.fieldOfView, playerCameraFovTarget,
                Time.deltaTime * zoomSpeed);

            worldCam.fieldOfView = Mathf.Lerp(worldCam.fieldOfView, FOVTarget, Time.deltaTime * zoomSpeed);
        }
    }
}
