using System;
using UnityEngine;

namespace Client.Extensions.GeneralExtensions
{
    /// <summary>
    /// Plays a clip on the object's Animation from StartTime and calls the continuation when it
    /// ends. Progress is the share of the clip played so far, 0 when nothing plays, so an
    /// interrupted clip can be continued by another.
    /// </summary>
    public class ContinuableAnimOperation : MonoBehaviour
    {
        [SerializeField] private Animation animationComponent;

        private AnimationClip clip;
        private float time;
        private bool playing;
        private Action continueWith;

        public float StartTime { get; set; }

        public float Progress
        {
            get { return playing && clip.length > 0 ? time / clip.length : 0; }
        }

        public void SetClip(AnimationClip clip)
        {
            this.clip = clip;
        }

        public void Play(Action continueWith)
        {
            this.continueWith = continueWith;
            time = StartTime;
            playing = true;
            if (animationComponent[clip.name] == null)
            {
                animationComponent.AddClip(clip, clip.name);
            }
            animationComponent[clip.name].time = StartTime;
            animationComponent.Play(clip.name);
        }

        private void Update()
        {
            if (!playing)
            {
                return;
            }
            time += Time.deltaTime;
            if (time >= clip.length)
            {
                playing = false;
                var action = continueWith;
                continueWith = null;
                action?.Invoke();
            }
        }
    }
}
