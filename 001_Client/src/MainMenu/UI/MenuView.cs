/*
 * Base for menu panels: it loads a prefab from Resources, instantiates it under the given parent,
 * and plays the show or hide animation whose name a subclass may set.
 */
using Client.UI;
using UnityEngine;

namespace Client.MainMenu.UI
{
    public abstract class MenuView : IMenuView
    {
        internal bool IsVisible => enabled;
        
        protected Transform Transform { get; private set; }
        
        protected string ShowAnimName { get; set; } = "ShowMenuView";
        
        protected string HideAnimName { get; set; } = "HideMenuView";

        protected Animation anim;
        
        protected bool enabled;

        public MenuView(Transform parent, string prefabResourcePath)
        {
            Transform = Resources.Load<Transform>(prefabResourcePath);
            string name = Transform.name;
            // Instantiate gives the copy a new name, so the prefab's own name is put back on it.
            Transform = Object.Instantiate(Transform, parent);
            Transform.name = name;
            anim = Transform.GetComponent<Animation>();

            var canvasGroup = Transform.GetComponent<CanvasGroup>();
            if(canvasGroup)
                canvasGroup.alpha = 0;
        }

        public virtual void Hide()
        {
            // enabled holds the last requested state, so repeated Hide or Show calls don't replay
            // the animation; IsVisible reports this flag.
            if (!enabled)
                return;

            anim.Play(HideAnimName);
            enabled = false;
        }  
        
        public virtual void Show()
        {
            if (enabled)
                return;

            anim.Play(ShowAnimName);
            enabled = true;
        }
    }
}
