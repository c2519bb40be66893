/*
 * Quest or chapter icon that loads its sprite by id from Resources and can switch between a
 * grayscale and a default material.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.QuestCampaign
{
    /// <summary>
    /// Иконка для квеста или главы.
    /// </summary>
    public class QuestCampaignIcon : MonoBehaviour
    {
        [SerializeField] private Image image;
        [SerializeField] private Material grayscaleMat;
        [SerializeField] private Material defaultMat;
        
        public const string iconsPath = "UI/QuestCampaign/";

        public void SetIcon(string id)
        {
            // The sprite path is iconsPath plus the id; a missing asset leaves the sprite null.
            image.sprite = Resources.Load<Sprite>(iconsPath + id);
        }

        public void SetGrayscale(bool enabled)
        {
            image.material = enabled ? grayscaleMat : defaultMat;
        }
    }
}
