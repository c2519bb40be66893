/*
 * Screen shown when a craft is done. SetRecipe fills a recipe item and the result's localized
 * description, GetRecipe hands the stored recipe back, and a click on the receive button is raised
 * as OnReceiveClick.
 */
using System;
using Client.Lobby.CraftSystem;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Craft
{
    class CraftFinishedView: MenuViewMonoBehaviour
    {
        #pragma warning disable 0649
        [SerializeField]
        private RecipeItemObj recipeItem;
        
        [SerializeField]
        private GameObject descrFullLabelObj;

        [SerializeField]
        private Button receiveButton;
        #pragma warning restore 0649

        private ITextMeshProUGUIAdapter descrFullLabel;

        private Recipe recipe;
        
        public event Action OnReceiveClick;
        

        public void SetRecipe(Recipe recipe)
        {
            // The recipe is stored before the null checks, so GetRecipe returns whatever was last
            // passed, null included.
            this.recipe = recipe;

            if (recipe == null || recipe.Result == null)
            {
                return;
            }
            
            recipeItem.SetRecipe(recipe, 0, -1);

            if (descrFullLabel == null)
            {
                descrFullLabel = descrFullLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            }
            // The localization key is "vGoodDescr" followed by the result, the same key the
            // description block uses for its long text.
            descrFullLabel.Text = LocalizationManager.GetLocalizedValue($"vGoodDescr{recipe.Result}");
        }

        public Recipe GetRecipe()
        {
            return recipe;
        }
        
        private void Awake()
        {
            receiveButton.onClick.AddListener(() =>
            {
                OnReceiveClick?.Invoke();
            });
        }
    }
}
