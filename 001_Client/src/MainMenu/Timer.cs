/*
 * Counts down to a UTC end time and raises OnTick at most once per TickInterval of Unity game
 * time, as long as Update is called and the timer is enabled.
 */
using System;
using UnityEngine;

namespace Client.MainMenu
{
    internal class Timer
    {
        private DateTime endTime;
        private float nextUpdateTime;
        public float TickInterval { get; set; } = 1f;
        public event Action OnTick;
        public bool IsEnabled { get; private set; }

        public void Stop() => IsEnabled = false;
        public void Start() => IsEnabled = true;

        public void Init(DateTime endTimeUtc)
        {
            endTime = endTimeUtc;
            // Zero lets the first Update after Init tick at once.
            nextUpdateTime = 0f;
            IsEnabled = true;
        }

        public void Update()
        {
            if (!IsEnabled || Time.time < nextUpdateTime)
                return;

            nextUpdateTime = Time.time + TickInterval;
            OnTick?.Invoke();
        }

        public TimeSpan GetTimeLeft()
        {
            TimeSpan timeLeft = endTime - DateTime.UtcNow;
            // A past end time reads as zero, never negative.
            return timeLeft < TimeSpan.Zero ? TimeSpan.Zero : timeLeft;
        }
    }
}
