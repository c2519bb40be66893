/*
 * Rebuild must be called after children change; it is never run on its own. Inactive children and
 * children without a RectTransform are skipped.
 */
using UnityEngine;

namespace Client.MainMenu.UI
{
    /// <summary>
    /// Places the active children in a row from the left edge and fits its own width to them.
    /// </summary>
    public class HorizontalLayout : MonoBehaviour
    {
        [SerializeField]
        private float padding;

        [SerializeField]
        private float spacing;

        public void Rebuild()
        {
            float x = padding;
            int placed = 0;
            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i) as RectTransform;
                if (child == null || !child.gameObject.activeSelf)
                    continue;

                if (placed > 0)
                    x += spacing;
                float width = child.rect.width;
                // The pivot shifts the position: at x 10 a child 100 wide with pivot 0.5 gets 60,
                // so its left edge sits at 10.
                child.anchoredPosition = new Vector2(x + width * child.pivot.x, child.anchoredPosition.y);
                x += width;
                placed++;
            }

            var rectTransform = transform as RectTransform;
            if (rectTransform != null)
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, x + padding);
        }
    }
}
