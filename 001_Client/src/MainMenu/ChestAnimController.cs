/*
 * Plays a chest's legacy Animation clips along with its particle, weld and audio effects, and
 * reports back once a clip ends. Show and Open start a clip and store a one-shot callback; Update
 * advances a shared timer, plays the drop sound 0.13 seconds into Show, and calls the callback
 * once the Animation component stops playing. Hide needs no clip: it deactivates the object and
 * calls its callback right away. IsVisible guards Show and Hide, so repeated calls do nothing,
 * while Open can be called at any time.
 */
using System;
using UnityEngine;

namespace Client.MainMenu
{
    class ChestAnimController : MonoBehaviour
    {
        [SerializeField]
        private Animation animComponent;
        [SerializeField]
        private string showAnimName;
        [SerializeField]
        private string openAnimName;
        [SerializeField]
        private ParticleSystem dropEffects;
        [SerializeField]
        private ParticleSystem openEffects;
        [SerializeField]
        private GameObject weldEffects;
        [SerializeField]
        private AudioSource dropAudioSource;
        [SerializeField]
        private AudioSource openAudioSource;

        public bool IsVisible { get; private set; }
        private Action onAnimCompleted;
        /// <summary>
        /// True while Update should advance animTime and wait for the clip to end.
        /// </summary>
        private bool animStarted;
        /// <summary>
        /// In Update this only decides whether the drop sound is due.
        /// </summary>
        private AnimType animType;

        private enum AnimType
        {
            Show,
            Open,
            Hide
        }

        private float animTime;

        public void Show(Action onAnimCompleted = null)
        {
            // Because of this early return, a second Show keeps the callback stored by the first
            // one.
            if (IsVisible)
                return;
            gameObject.SetActive(true);
            weldEffects.SetActive(false);
            this.onAnimCompleted = onAnimCompleted;
            animTime = 0;
            animType = AnimType.Show;
            animStarted = true;
            // Stopping before playing restarts the drop particles, including children, from the
            // start even if they were still playing.
            dropEffects.Stop(true);
            dropEffects.Play(true);
            animComponent.Play(showAnimName);
            IsVisible = true;
        }

        public void Hide(Action onAnimCompleted = null)
        {
            if (!IsVisible)
                return;
            animStarted = true;
            this.onAnimCompleted = onAnimCompleted;
            animTime = 0;
            animType = AnimType.Hide;
            // The object is deactivated before the callback runs, so Update never handles a Hide;
            // the callback is called here instead.
            gameObject.SetActive(false);
            onAnimCompleted?.Invoke();
            IsVisible = false;
        }

        public void Open(Action onAnimCompleted = null)
        {
            this.onAnimCompleted = onAnimCompleted;
            animTime = 0;
            animType = AnimType.Open;
            animStarted = true;
            openEffects.Stop(true);
            openEffects.Play(true);
            weldEffects.SetActive(true);
            animComponent.Play(openAnimName);
            openAudioSource.Play();
        }

        private void Update()
        {
            if (animStarted)
            {
                float prevTime = animTime;
                animTime += Time.deltaTime;

                // Checking that the previous time was below 0.13 and the new one is not means the
                // sound plays on exactly one frame.
                if (animType == AnimType.Show && animTime >= 0.13f && prevTime < 0.13f)
                {
                    dropAudioSource.Play();
                }

                if (!animComponent.isPlaying)
                {
                    //в этот кадр закончилась анимация
                    if (onAnimCompleted != null)
                    {
                        // The fields are cleared before the callback runs, so a callback that
                        // starts Show or Open again stores its new callback without it being
                        // erased. When no callback was given, animStarted stays true and the timer
                        // keeps running.
                        var callback = onAnimCompleted;
                        onAnimCompleted = null;
                        animStarted = false;
                        callback();
                    }
                }
            }
        }
    }
}
