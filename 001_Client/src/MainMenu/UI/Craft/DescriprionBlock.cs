/*
 * Fills the detail panel for one recipe from the lobby's profile, virtual-goods and recipe data.
 * Set derives lock and progress flags and shows the buttons and markers that fit those flags. It
 * also writes localized texts, feeds the constraint slider, progress sliders and resource list,
 * and starts a timer that reprices the speed-up on each tick. Button and resource clicks are only
 * forwarded as events, so the owner decides what happens.
 */
using System;
using Client.Lobby.CraftSystem;
using Client.Network.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Client.MainMenu.UI.Craft
{
    class DescriprionBlock : MonoBehaviour
    {
        #pragma warning disable 0649
        [SerializeField]
        private GameObject nameLabelObj;

        [SerializeField]
        private GameObject descrShortLabelObj;

        [SerializeField]
        private GameObject descrLongLabelObj;

        [SerializeField]
        private GameObject durationLabelObj;

        [SerializeField]
        private GameObject speedUpCostLabelObj;

        [SerializeField]
        private GameObject amountLabelObj;

        [SerializeField]
        private Button startCraftButton;

        [SerializeField]
        private Button speedUpButton;

        [SerializeField]
        private Button drawingInfoButton;
        
        [SerializeField]
        private ConstraintItemSlider constraintSlider;
        
        [SerializeField]
        private CraftProgressSlider[] progressSliders;

        [SerializeField]
        private Button toCurRecipeButton;
        
        [SerializeField]
        private GameObject lockedByPossessionObj;

        [SerializeField]
        private GameObject inProgressRoot;

        [SerializeField]
        private Image icon;

        [SerializeField]
        private RecipeResourcesView resources;
        #pragma warning restore 0649
        
        private ITextMeshProUGUIAdapter nameLabel;
        private ITextMeshProUGUIAdapter categoryLabel;
        private ITextMeshProUGUIAdapter descrLongLabel;
        private ITextMeshProUGUIAdapter durationLabel;
        private ITextMeshProUGUIAdapter speedUpCostLabel;
        private ITextMeshProUGUIAdapter amountLabel;

        /// <summary>
        /// Gold cost per remaining craft minute, copied from the recipe catalog on each Set.
        /// </summary>
        private float speedUpCost;

        /// <summary>
        /// Created stopped in Awake and started by Set; each tick recomputes the speed-up price.
        /// </summary>
        private Timer timerSpeedUp = new Timer();

        private PlayerCraftData craftData;

        private Recipe recipe;

        private const string iconsPath = "UI/RewardIcons/";

        public event Action OnSpeedUpClick;
        public event Action OnStartCraftClick;
        public event Action OnGoToCurRecipe;
        public event Action<string> OnResourceClick;
        

        public Recipe GetRecipe()
        {
            return recipe;
        }
        
        public void Set(Recipe recipe, ILobbyNetwork lobbyNetwork)
        {
            // craftData is assigned before the null check, so an empty profile still replaces the
            // old data, while this.recipe keeps its previous value on an early return.
            craftData = lobbyNetwork.LocalProfile.PlayerCraftData;
            
            if (recipe == null || craftData == null)
            {
                return;
            }

            this.recipe = recipe;

            var recipeConstraintsPossAmount =
                lobbyNetwork.VirtualGoodsInfo.GetVirtualGoodInfo(recipe.ConstraintVGood.Key).possessionAmount;
            var recipeResultPossAmount =
                lobbyNetwork.VirtualGoodsInfo.GetVirtualGoodInfo(recipe.Result).possessionAmount;
            
            // An upgradable recipe is locked as soon as one result item is owned. The materials
            // lock is only considered when the possession lock is off, so the two lock markers are
            // not both shown.
            var isLockedByPossessionLimit = recipe.IsUpgradable && recipeResultPossAmount > 0;
            var isLockedByMaterialsLimit = !isLockedByPossessionLimit && recipe.GetHasConstraints() &&
                                           recipe.ConstraintVGood.Value > recipeConstraintsPossAmount;
            var isRecipeInProgress = craftData.IsCraftInProgress;
            // Example: the recipe needs 5 of its constraint item, the player owns 2, and nothing
            // is crafting. The recipe is materials-locked, so the constraint slider shows and the
            // start, speed-up and go-to buttons stay hidden.
            var state = !isLockedByPossessionLimit && !isRecipeInProgress && !isLockedByMaterialsLimit;
            var isCurRecipeInProgress = isRecipeInProgress && recipe.Result.Equals(craftData.Result);

            speedUpButton.gameObject.SetActive(isCurRecipeInProgress);
            startCraftButton.gameObject.SetActive(state);
            // Shown only when some other recipe is being crafted and this one is not locked,
            // letting the player jump to it.
            toCurRecipeButton.gameObject.SetActive(!isLockedByMaterialsLimit && !isLockedByPossessionLimit && isRecipeInProgress && !isCurRecipeInProgress);
            constraintSlider.gameObject.SetActive(isLockedByMaterialsLimit);
            lockedByPossessionObj.gameObject.SetActive(isLockedByPossessionLimit);

            InitLabels();
            nameLabel.Text = LocalizationManager.GetLocalizedValue($"vGoodName{recipe.Result}");
            categoryLabel.Text = LocalizationManager.GetLocalizedValue($"recipeCategory{recipe.Category}");
            descrLongLabel.Text = LocalizationManager.GetLocalizedValue($"vGoodDescr{recipe.Result}");
            // The duration text is formatted from days, hours and minutes; seconds are dropped.
            durationLabel.Text = LocalizationManager.GetFormat("needTimeToCraft", recipe.Duration.Days, recipe.Duration.Hours, recipe.Duration.Minutes); 
            amountLabel.Text = recipeResultPossAmount.ToString();
            speedUpCost = lobbyNetwork.CraftRecipes.SpeedUpPerMinuteCostGold;
            timerSpeedUp.Start();
            
            UpdateSpeedUpLabel();

            constraintSlider.Set(recipe, recipeConstraintsPossAmount);

            // Progress sliders follow the recipe currently crafting, looked up by the craft's
            // result, not the recipe on display. Its finish time is shifted by the server time
            // difference.
            if (isRecipeInProgress)
            {
                var curRecipe = lobbyNetwork.CraftRecipes.GetRecipe(craftData.Result);
                foreach (var progressSlider in progressSliders)
                {
                    progressSlider.Set(curRecipe.Duration,
                        craftData.FinishTime + lobbyNetwork.ServerTimeDiff);
                }
            }
            
            inProgressRoot.SetActive(isCurRecipeInProgress);

            icon.sprite = Resources.Load<Sprite>(iconsPath + recipe.Result);

            resources.SetResources(recipe.Resources, lobbyNetwork.VirtualGoodsInfo);
        }
        
        private void InitLabels()
        {
            // nameLabel's null state stands for all six labels, since they are looked up together.
            if (nameLabel != null)
            {
                return;
            }

            nameLabel = nameLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            categoryLabel = descrShortLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            descrLongLabel = descrLongLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            durationLabel = durationLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            speedUpCostLabel = speedUpCostLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            amountLabel = amountLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
        }

        private void Awake()
        {
            // An end time of MaxValue and an immediate stop keep the timer idle until Set starts
            // it.
            timerSpeedUp.Init(DateTime.MaxValue);
            timerSpeedUp.Stop();
            timerSpeedUp.OnTick += UpdateSpeedUpLabel;
            // Sends the constraint item's key, or null while no recipe has been set.
            drawingInfoButton.onClick.AddListener((() => OnResourceClick?.Invoke(recipe?.ConstraintVGood.Key)));
            
            InitButtons();
        }
        
        private void Update()
        {
            timerSpeedUp.Update();
        }

        private void InitButtons()
        {
            speedUpButton.onClick.AddListener(() =>
            {
                OnSpeedUpClick?.Invoke();
            });
            startCraftButton.onClick.AddListener(() =>
            {
                OnStartCraftClick?.Invoke();
            });
            toCurRecipeButton.onClick.AddListener(() =>
            {
                OnGoToCurRecipe?.Invoke();
            });
            
            
            resources.OnResourceClick += res =>
            {
                OnResourceClick?.Invoke(res);
            };
        }
        
        private void UpdateSpeedUpLabel()
        {
            if (craftData == null)
            {
                return;
            }
            // The price is charged per started minute: at 2 gold per minute with 10.2 minutes
            // left, 20.4 rounds up to 21. Once the price reaches 0, the timer is stopped.
            var cost = Mathf.CeilToInt(speedUpCost * (float) (craftData.FinishTime - DateTime.UtcNow).TotalMinutes);
            speedUpCostLabel.Text = cost.ToString();

            if (cost == 0)
            {
                timerSpeedUp.Stop();
            }
        }
    }
}
