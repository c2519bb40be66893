/*
 * Shows a recipe's result icon, localized name, owned amount and optional constraint count, and
 * marks the item as selected or in progress. A parent sets the item's target place; Update then
 * glides the item towards that place each frame and attaches it there on arrival. Clicks are
 * forwarded through OnClick.
 */
using Client.Lobby.CraftSystem;
using Client.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Craft
{
    /// <summary>
    /// One recipe in the recipes list: the result's icon, name and owned amount. It moves to the
    /// place it is given.
    /// </summary>
    class RecipeItemObj : MonoBehaviour
    {
        [SerializeField]
        private Image image;
        [SerializeField]
        private GameObject nameLabelObj;
        [SerializeField]
        private GameObject amountLabelObj;
        [SerializeField]
        private GameObject constraintLabelObj;
        [SerializeField]
        private GameObject selectedObj;
        [SerializeField]
        private GameObject inProgressObj;
        [SerializeField]
        private Button button;
        [SerializeField]
        private float moveSpeed = 10f;
        private const string iconsPath = "UI/RewardIcons/";
        /// <summary>
        /// Fetched once, on the first SetRecipe call, and reused afterwards.
        /// </summary>
        private ITextMeshProUGUIAdapter nameLabel;
        private ITextMeshProUGUIAdapter amountLabel;
        private ITextMeshProUGUIAdapter constraintLabel;
        private Recipe recipe;
        private RectTransform place;

        public event Action OnClick;

        public Recipe GetRecipe()
        {
            return recipe;
        }

        /// <summary>
        /// A negative constraintAmount hides the constraint label.
        /// </summary>
        public void SetRecipe(Recipe recipe, int amount, int constraintAmount = -1)
        {
            this.recipe = recipe;
            if (nameLabel == null)
            {
                nameLabel = nameLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
                amountLabel = amountLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
                constraintLabel = constraintLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            }
            // The icon and the name key are both built from the recipe's result, for example the
            // icon path "UI/RewardIcons/" followed by the result.
            image.sprite = Resources.Load<Sprite>(iconsPath + recipe.Result);
            nameLabel.Text = LocalizationManager.GetLocalizedValue("vGoodName" + recipe.Result);
            amountLabel.Text = amount.ToString();

            // Shown only for a recipe with constraints and a count of zero or more; 3 owned of 5
            // needed reads "3/5".
            bool showConstraint = constraintAmount >= 0 && recipe.GetHasConstraints();
            constraintLabelObj.SetActive(showConstraint);
            if (showConstraint)
                constraintLabel.Text = string.Format("{0}/{1}", constraintAmount.ToString(), recipe.ConstraintVGood.Value.ToString());
        }

        public void SetSelected(bool selected)
        {
            selectedObj.SetActive(selected);
        }

        public void SetInProgress(bool inProgress)
        {
            inProgressObj.SetActive(inProgress);
        }

        /// <summary>
        /// The item keeps its current parent until Update brings it to the new place.
        /// </summary>
        public void SetPlace(RectTransform place)
        {
            this.place = place;
        }

        private void Awake()
        {
            button.onClick.AddListener(() => OnClick?.Invoke());
        }

        /// <summary>
        /// Moves towards the place and goes under it on arrival.
        /// </summary>
        private void Update()
        {
            // With no place, or once the item sits under it, nothing moves.
            if (place == null || transform.parent == place)
                return;

            // Each frame covers a fixed share of the remaining distance: speed 10 at 0.02 s per
            // frame covers 0.2 of it. The clamp keeps a long frame from overshooting.
            transform.position = Vector3.Lerp(transform.position, place.position, Mathf.Clamp01(moveSpeed * Time.deltaTime));
            // Within one unit (squared distance below 1) the item snaps to the place.
            if ((transform.position - place.position).sqrMagnitude < 1f)
            {
                transform.SetParent(place, false);
                // SetParent with false keeps the old local values, so the position has to be set
                // to the place again.
                transform.position = place.position;
            }
        }
    }
}
