/*
 * A panel with a header and body text that fades in after Show and fades out after Hide, at
 * alphaChangeSpeed per second. Start hides it, and Update deactivates the object once alpha
 * reaches zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{
    internal class Description : MonoBehaviour
    {
        public float alphaChangeSpeed = 1f;

        private CanvasGroup canvasGroup;
        private Text header, text;

        private bool show;

        private void Start()
        {
            this.canvasGroup = GetComponent<CanvasGroup>();
            this.text = transform.Find("Text").GetComponent<Text>();
            this.header = transform.Find("Header/Text").GetComponent<Text>();

            this.canvasGroup.alpha = 0;
            gameObject.SetActive(false);
        }

        private void Update()
        {
            // With the default speed of 1, a full fade takes one second in either direction.
            float delta = (show ? alphaChangeSpeed : -alphaChangeSpeed) * Time.deltaTime;
            float alpha = this.canvasGroup.alpha;
            alpha = Mathf.Clamp01(alpha + delta);
            this.canvasGroup.alpha = alpha;

            // Deactivating stops Update, so only Show brings the panel back.
            if (alpha == 0)
                gameObject.SetActive(false);
        }

        public void Show(string header, string text)
        {
            gameObject.SetActive(true);
            this.header.text = header;
            this.text.text = text;
            show = true;
        }

        public void Hide()
        {
            // This only flips the direction, and the actual fade-out happens over the following
            // Update calls.
            show = false;
        }
    } 
}
