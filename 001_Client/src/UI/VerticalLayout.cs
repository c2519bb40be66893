using UnityEngine;

namespace Client.UI
{
    /// <summary>
    /// Stacks the active children from the top down; Rebuild also sets the layout's height to
    /// theirs.
    /// </summary>
    public class VerticalLayout : MonoBehaviour
    {
        [SerializeField] private float spacing;

        public void Rebuild()
        {
            float y = 0;
            foreach (Transform child in transform)
            {
                if (!child.gameObject.activeSelf)
                {
                    continue;
                }
                var childRect = (RectTransform)child;
                childRect.anchoredPosition = new Vector2(childRect.anchoredPosition.x, -y);
                y += childRect.rect.height + spacing;
            }
            ((RectTransform)transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(0, y - spacing));
        }
    }
}
