using UnityEngine;
using UnityEngine.UI;

namespace Client.UI
{
    /// <summary>
    /// An icon whose sprite is set from code, shown by the Image on the same object.
    /// </summary>
    public class SpriteIcon : MonoBehaviour
    {
        public void SetSprite(Sprite sprite)
        {
            GetComponent<Image>().sprite = sprite;
        }
    }
}
