using UnityEngine;

namespace Client.UI
{
    /// <summary>
    /// Places the active children in a grid of the given column count, left to right and top
    /// to bottom from the top-left corner, each cell the size of the first child; Rebuild also
    /// sizes the layout to its content.
    /// </summary>
    public class Layout : MonoBehaviour
    {
        [SerializeField] private int columns = 1;
        [SerializeField] private Vector2 spacing;

        public void Rebuild()
        {
            var rectTransform = (RectTransform)transform;
            Vector2 cell = Vector2.zero;
            int count = 0;
            foreach (Transform child in transform)
            {
                if (!child.gameObject.activeSelf)
                {
                    continue;
                }
                var childRect = (RectTransform)child;
                if (count == 0)
                {
                    cell = childRect.rect.size;
                }
                childRect.anchoredPosition = new Vector2((count % columns) * (cell.x + spacing.x), -(count / columns) * (cell.y + spacing.y));
                count++;
            }

            int rows = (count + columns - 1) / columns;
            int usedColumns = Mathf.Min(count, columns);
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Max(0, usedColumns * (cell.x + spacing.x) - spacing.x));
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(0, rows * (cell.y + spacing.y) - spacing.y));
        }
    }
}
