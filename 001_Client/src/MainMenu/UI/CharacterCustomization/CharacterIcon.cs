/*
 * Character portrait that loads its sprite by character type and dims itself behind a lock marker
 * when the character is locked; both setters return the component so the calls can be chained.
 */
namespace Client.MainMenu.UI.CharacterCustomization
{
    using Client.Game;
    using UnityEngine;
    using UnityEngine.UI;

    internal class CharacterIcon : MonoBehaviour
    {
        [SerializeField] private Image img;
        [SerializeField] private string iconsPath = "UI/Characters/";
        [SerializeField] private GameObject lockedObj;

        internal CharacterIcon SetCharacter(CharacterType charType)
        {
            // Loads from a Resources folder at iconsPath plus the enum name, e.g. "UI/Characters/"
            // followed by the CharacterType name.
            img.sprite = Resources.Load<Sprite>(iconsPath + charType);
            return this;
        }

        internal CharacterIcon SetIsUnlocked(bool isUnlocked)
        {
            float targetAlpha = isUnlocked ? 1.0f : 0.5f;
            
            lockedObj.gameObject.SetActive(!isUnlocked);
            img.CrossFadeAlpha(targetAlpha, 0.2f, false);

            return this;
        }
    }
}
