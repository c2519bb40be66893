using UnityEngine;

namespace Client.MainMenu.UI.Level
{
    /// <summary>
    /// Plays the blick over the level block again and again while enabled, with a pause between
    /// the plays.
    /// </summary>
    public class BlickAnimationPlayer : MonoBehaviour
    {
        [SerializeField]
        private Animation blickAnimation;

        [SerializeField]
        private float interval = 3f;

        private float nextPlayTime;

        /// <summary>
        /// Stops the blick and plays the next one after a full pause.
        /// </summary>
        public void Reset()
        {
            blickAnimation.Stop();
            nextPlayTime = Time.time + interval;
        }

        private void Update()
        {
            if (Time.time < nextPlayTime)
                return;

            blickAnimation.Play();
            nextPlayTime = Time.time + interval;
        }
    }
}
