/*
 * Base menu view that plays a show or hide animation and tracks IsVisible, starting from the
 * inspector default set in Awake. Show and Hide return at once when the view is already in the
 * requested state, so each animation plays once per change.
 */
using Client.UI;
using UnityEngine;

namespace Client.MainMenu.UI
{
    public class MenuViewMonoBehaviour : MonoBehaviour, IMenuView
    {
        [SerializeField] protected AnimationInfo animInfo;
        [SerializeField] private bool isVisibleByDefault;

        public bool IsVisible { get; protected set; }

        public virtual void Hide()
        {
            if (!IsVisible)
                return;
            
            animInfo.animation.Play(animInfo.hideAnimName);
            IsVisible = false;
        }

        public virtual void Show()
        {
            if (IsVisible)
                return;
            
            animInfo.animation.Play(animInfo.showAnimName);
            IsVisible = true;
        }

        private void Awake()
        {
            IsVisible = isVisibleByDefault;
        }
    }
}
