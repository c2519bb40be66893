/*
 * A one-shot countdown in unscaled time, so it keeps running while the game is paused. SetInterval
 * stores the length and Start arms it. Each Update from the updater subtracts the frame time, and
 * once the time reaches zero the timer stops and raises OnTimeElapsed.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Client.UI.Concealers.Builders
{
    /// <summary>
    /// Raises OnTimeElapsed once the interval has passed after Start; its updater drives it.
    /// </summary>
    internal class UITimer : IUpdatable
    {
        private float interval;
        private float timeLeft;
        private bool running;
        private IObservable<IUpdatable> updater;

        public UnityEvent OnTimeElapsed { get; } = new UnityEvent();

        public UITimer(IObservable<IUpdatable> updater)
        {
            SetUpdater(updater);
        }

        public void SetUpdater(IObservable<IUpdatable> updater)
        {
            if (this.updater != null)
            {
                // Leaving the previous updater keeps the timer from being ticked twice a frame.
                this.updater.RemoveObserver(this);
            }
            this.updater = updater;
            updater.AddObserver(this);
        }

        public void SetInterval(float interval)
        {
            // A new interval does not change a countdown already running; it takes effect at the
            // next Start.
            this.interval = interval;
        }

        /// <summary>
        /// Starts the interval again from its beginning.
        /// </summary>
        public void Start()
        {
            timeLeft = interval;
            running = true;
        }

        public void Update()
        {
            if (!running)
            {
                return;
            }
            timeLeft -= Time.unscaledDeltaTime;
            // The event fires on the first frame that crosses zero. An interval of 0 or less fires
            // on the first Update after Start.
            if (timeLeft <= 0.0f)
            {
                running = false;
                OnTimeElapsed.Invoke();
            }
        }
    }
}
