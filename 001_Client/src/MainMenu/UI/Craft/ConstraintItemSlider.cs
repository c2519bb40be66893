/*
 * Shows how far the player is toward a recipe's required constraint item. A slider and an
 * "owned/required" label are filled from the recipe's ConstraintVGood pair, and that item's icon
 * is loaded from Resources.
 */
using Client.Lobby.CraftSystem;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Craft
{
    class ConstraintItemSlider: MonoBehaviour
    {
        #pragma warning disable 0649
        [SerializeField]
        private GameObject counterLabelObj;
        
        [SerializeField]
        private Slider constraintItemsSlider;
        
        [SerializeField]
        private Image icon;
        #pragma warning restore 0649
        
        private const string iconsPath = "UI/RewardIcons/";
        
        private ITextMeshProUGUIAdapter counterLabel;


        /// <summary>
        /// ConstraintVGood's Key names the required item and its Value is the required count. With
        /// 3 owned and 5 required, the slider reads 3 of 5 and the label shows "3/5".
        /// </summary>
        public void Set(Recipe recipe, int possessionAmount)
        {
            if (recipe == null || recipe.ConstraintVGood.Key == null)
            {
                return;
            }
            
            if (counterLabel == null)
            {
                counterLabel = counterLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            }

            constraintItemsSlider.maxValue = recipe.ConstraintVGood.Value;
            constraintItemsSlider.value = possessionAmount;
            counterLabel.Text = $"{possessionAmount}/{recipe.ConstraintVGood.Value}";

            icon.sprite = Resources.Load<Sprite>(iconsPath + recipe.ConstraintVGood.Key);
        }
    }
}
