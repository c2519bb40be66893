/*
 * Wraps a tooltip panel: a text label inside a background image with a canvas group for fading.
 * SetText resizes the background to the label plus Offset and then re-places the panel.
 * SetPosition and SetMousePosition move it while pushing it back inside the bottom and left screen
 * edges when a world camera is set. Pivot and Alpha pass straight through to the rect transform
 * and canvas group.
 */
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Rating
{
    internal class Tooltip
    {
        public Vector2 Pivot
        {
            get
            {
                return imageTransform.pivot;
            }
            set
            {
                imageTransform.pivot = value;
            }
        }
        public float Alpha
        {
            get
            {
                return canvasGroup.alpha;
            }
            set
            {
                canvasGroup.alpha = value;
            }
        }
        /// <summary>
        /// Padding added to the label size: width grows by 20 and height by 30.
        /// </summary>
        public Vector2 Offset { get; set;} = new Vector2(20, 30);

        private ITextMeshProUGUIAdapter label;
        private RectTransform imageTransform;
        private Image image;
        private CanvasGroup canvasGroup;

        public Tooltip(Transform transform)
        {
            label = transform.FindChildComponent<ITextMeshProUGUIAdapter>("Text");
            imageTransform = (RectTransform)transform;
            image = imageTransform.GetComponent<Image>();
            canvasGroup = transform.GetComponent<CanvasGroup>();
        }

        public void SetText(string text)
        {
            label.Text = text;
            Vector2 labelSize = label.GetSize();
            // The background is resized first, so the re-positioning below uses the new rect for
            // its edge checks.
            imageTransform.sizeDelta = labelSize + Offset;
            var cam = image.canvas.worldCamera;
            SetPosition(imageTransform.position);
        }

        public void SetPosition(Vector2 position)
        {
            var cam = image.canvas.worldCamera;
            if (cam)
            {
                // The point is turned into screen space and divided by the canvas scale factor, so
                // it can be compared with rect sizes in canvas units.
                Vector3 screenPoint = cam.WorldToScreenPoint(position) / image.canvas.scaleFactor;

                // yMin is the bottom edge relative to the pivot. At screen y 20 with yMin -50 the
                // bottom is at -30, so position.y is raised by 30.
                if (screenPoint.y + imageTransform.rect.yMin < 0)
                {
                    position.y -= imageTransform.rect.yMin + screenPoint.y;
                }

                if (screenPoint.x + imageTransform.rect.xMin < 0)
                {
                    position.x -= imageTransform.rect.xMin + screenPoint.x;
                }
            }

            // With no world camera the position is applied unchanged and no edge check is made.
            image.transform.position = position;
        }

        public void SetMousePosition()
        {
            Vector3 mousePosition = Input.mousePosition;
            // z is cleared before ScreenToWorldPoint, so the point is converted at depth zero from
            // the camera.
            mousePosition.z = 0;
            var cam = image.canvas.worldCamera;
            if (cam)
            {
                mousePosition = cam.ScreenToWorldPoint(mousePosition);
            }

            SetPosition(mousePosition);
        }
    }
}
