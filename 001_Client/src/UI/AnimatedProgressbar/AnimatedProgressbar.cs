using UnityEngine;
using UnityEngine.UI;

namespace Client.UI.AnimatedProgressbar {
    /// <summary>
    /// A progress bar that moves to its target value (0..1) at once or animated, after
    /// delayBeforeFillStart seconds. The difference segment shows the part still to fill
    /// (DiffIncreaseAndStay) or the part being emptied (DiffDecrease).
    /// </summary>
    public class AnimatedProgressbar : MonoBehaviour {
        [SerializeField] private Image fillImage;
        [SerializeField] private Image diffImage;
        [SerializeField] private Mode mode;
        [SerializeField] private float fillSpeed = 0.5f;

        public float delayBeforeFillStart;

        private float targetValue;
        private float delayLeft;

        public float Value { get; private set; }

        public bool IsPlaying { get; private set; }

        public void Set(float value) {
            targetValue = Mathf.Clamp01(value);
        }

        /// <summary>
        /// The target as the share of the range between the borders, for example borders 100
        /// and 300 with 150 give 0.25; an empty range counts as full.
        /// </summary>
        public void Set(float leftBorder, float rightBorder, float value) {
            Set(rightBorder > leftBorder ? (value - leftBorder) / (rightBorder - leftBorder) : 1f);
        }

        public void ApplyInstantly() {
            IsPlaying = false;
            Value = targetValue;
            UpdateImages();
        }

        public void ApplyWithAnim() {
            delayLeft = delayBeforeFillStart;
            IsPlaying = true;
            UpdateImages();
        }

        private void Update() {
            if (!IsPlaying) {
                return;
            }
            if (delayLeft > 0) {
                delayLeft -= Time.deltaTime;
                return;
            }
            Value = Mathf.MoveTowards(Value, targetValue, fillSpeed * Time.deltaTime);
            UpdateImages();
            if (Value == targetValue) {
                IsPlaying = false;
            }
        }

        private void UpdateImages() {
            if (mode == Mode.DiffIncreaseAndStay) {
                fillImage.fillAmount = Value;
                diffImage.fillAmount = Mathf.Max(Value, targetValue);
            } else {
                fillImage.fillAmount = Mathf.Min(Value, targetValue);
                diffImage.fillAmount = Value;
            }
        }
    }
}
