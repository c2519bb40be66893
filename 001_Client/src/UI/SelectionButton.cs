using UnityEngine;
using UnityEngine.UI;

namespace Client.UI
{
    /// <summary>
    /// A tab button: the selected one shows its "Selected" child and takes no clicks.
    /// </summary>
    public class SelectionButton
    {
        public readonly Button button;
        private readonly GameObject selected;

        public SelectionButton(Transform transform)
        {
            button = transform.GetComponent<Button>();
            selected = transform.Find("Selected").gameObject;
        }

        public bool Enabled
        {
            set
            {
                selected.SetActive(value);
                button.interactable = !value;
            }
        }
    }
}
