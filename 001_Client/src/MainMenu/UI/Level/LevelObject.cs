using Client.Game;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Level
{
    /// <summary>
    /// A level mark at one end of the experience bar: the level number over the character's icon.
    /// </summary>
    public class LevelObject : MonoBehaviour
    {
        private const string iconsPath = "UI/Characters/";

        [SerializeField]
        private GameObject levelLabelObj;

        [SerializeField]
        private Image characterImage;

        private ITextMeshProUGUIAdapter levelLabel;

        public void Set(CharacterType charType, int level)
        {
            if (levelLabel == null)
                levelLabel = levelLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            levelLabel.Text = level.ToString();
            characterImage.sprite = Resources.Load<Sprite>(iconsPath + charType);
        }
    }
}
