using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Level
{
    /// <summary>
    /// Menu background: one image per background type, only the current one shown, and a black
    /// rect over them that dims the menu behind a window.
    /// </summary>
    public class Background : MonoBehaviour
    {
        [SerializeField]
        private BackSetting[] backSettings = new BackSetting[0];

        [SerializeField]
        private Image blackRect;

        public void SetType(BackType type)
        {
            foreach (var setting in backSettings)
            {
                if (setting.image != null)
                    setting.image.enabled = setting.type == type;
            }
        }

        public void SetBlackRectOpacity(float opacity)
        {
            var color = blackRect.color;
            color.a = opacity;
            blackRect.color = color;
            blackRect.enabled = opacity > 0;
        }
    }
}
