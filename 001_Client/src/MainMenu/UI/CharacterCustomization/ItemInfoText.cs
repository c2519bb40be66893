/*
 * Base for timed info popups. Set fills a header and a body label and sizes an optional background
 * to fit both. Show plays a fade-in and starts a countdown, and Update hides the popup with an
 * animation once showLength seconds have passed.
 */
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.CharacterCustomization
{
    public abstract class ItemInfoText : MonoBehaviour
    {
        [SerializeField] private Animation animation;
        [SerializeField] private string showAnimName = "ShowMenuAlpha";
        [SerializeField] private string hideAnimName = "HideMenuAlpha";
        [SerializeField] private RectTransform labelsBg;
        [SerializeField] private Vector2     textureOffset = new Vector2(20f, 28f);
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private float showLength = 3f;
        private ITextMeshProUGUIAdapter nameLabel;
        private ITextMeshProUGUIAdapter descrLabel;
        private float hideTime;
        private bool  shown;

        protected virtual void Set(string header, string text)
        {
            nameLabel.Text = header;
            descrLabel.Text = text;

            // Background width comes from the body label, and its height is body plus header
            // height; textureOffset is then added. A body of 200×50 and a header 30 high give
            // 220×108 with the default offset.
            Vector2 sizeDelta = descrLabel.GetSize();
            sizeDelta.y += nameLabel.GetSize().y;
            if (labelsBg != null) labelsBg.sizeDelta = sizeDelta + textureOffset;
        }

        public virtual void Show()
        {
            if (!shown) animation.Play(showAnimName);
            // Calling Show while already shown skips the animation but restarts the countdown;
            // with showLength 3, a Show at time 10 hides after time 13.
            hideTime = Time.time + showLength;
            shown = true;
        }

        public virtual void Hide(bool instantly)
        {
            if (!shown) return;
            // An instant hide only zeroes the CanvasGroup alpha and plays no animation.
            if (instantly)
                canvasGroup.alpha = 0f;
            else
                animation.Play(hideAnimName);
            shown = false;
        }

        public float ShowTime
        {
            get => showLength;
            set
            {
                // Negative durations are clamped to zero, which makes the popup hide on the frame
                // after Show.
                if (value < 0) value = 0;
                showLength = value;
            }
        }

        protected virtual void Awake()
        {
            // Labels are found by child name; a missing child leaves that label null.
            nameLabel = transform.Find("NameText")?.GetComponent<ITextMeshProUGUIAdapter>();
            descrLabel = transform.Find("DescText")?.GetComponent<ITextMeshProUGUIAdapter>();
        }

        protected virtual void Update()
        {
            if (shown && Time.time > hideTime) Hide(false);
        }
    }
}
