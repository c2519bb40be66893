/*
 * Wraps the Image on the same object. It sets the Image's sprite from a Resources path or a given
 * sprite, and exposes its enabled flag and colour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu
{
    /// <summary>
    /// Image whose sprite is loaded by its resource path.
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class DownloadableIcon : MonoBehaviour
    {
        private Image image;

        /// <summary>
        /// Looked up on first use, so the properties work even before Awake. RequireComponent keeps
        /// an Image present on the object.
        /// </summary>
        private Image Image
        {
            get
            {
                if (image == null)
                    image = GetComponent<Image>();
                return image;
            }
        }

        public bool Enabled
        {
            get { return Image.enabled; }
            set { Image.enabled = value; }
        }

        public Color Color
        {
            get { return Image.color; }
            set { Image.color = value; }
        }

        public void DownloadIcon(string path)
        {
            // Loads from Resources synchronously; a path that matches nothing gives a null sprite,
            // which leaves the Image with none.
            SetSprite(Resources.Load<Sprite>(path));
        }

        public void SetSprite(Sprite sprite)
        {
            Image.sprite = sprite;
        }
    }
}
