/*
 * Message view with a message label, a button label and a back button that hides it. The label
 * adapters are fetched in Awake, so SetMsgText and SetBtnText work only after Awake; the setters
 * chain and can be called before Show.
 */
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
    public class MessageWindow : MonoBehaviour, IMenuView
    {
        [SerializeField] private GameObject msgLabelObj;
        [SerializeField] private GameObject btnLabelObj;
        [SerializeField] private AnimationInfo animInfo;
        [SerializeField] private Button backButton;

        private ITextMeshProUGUIAdapter msgLabel;
        private ITextMeshProUGUIAdapter btnLabel;

        public bool IsVisible { get; private set; }

        public MessageWindow SetMsgText(string text)
        {
            msgLabel.Text = text;
            return this;
        }
        
        public MessageWindow SetBtnText(string text)
        {
            btnLabel.Text = text;
            return this;
        }

        /// <summary>
        /// Hiding a window that is already hidden does nothing, so the back button does not replay
        /// the hide animation.
        /// </summary>
        public void Hide()
        {
            if (!IsVisible)
                return;
            
            IsVisible = false;
            animInfo.animation.Play(animInfo.hideAnimName);
        }

        public void Show()
        {
            IsVisible = true;
            animInfo.animation.Play(animInfo.showAnimName);
        }

        private void Awake()
        {
            msgLabel = msgLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            btnLabel = btnLabelObj.GetComponent<ITextMeshProUGUIAdapter>();

            backButton.onClick.AddListener(Hide);
        }
    }
}
