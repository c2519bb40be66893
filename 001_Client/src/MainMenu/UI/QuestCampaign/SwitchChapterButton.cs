using System;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.QuestCampaign
{
    /// <summary>
    /// Button to the previous or next chapter; shown only while there is such a chapter.
    /// </summary>
    public class SwitchChapterButton : MonoBehaviour
    {
        [SerializeField] private Button button;

        public event Action OnClick;

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }

        private void Awake()
        {
            button.onClick.AddListener(() => OnClick?.Invoke());
        }
    }
}
