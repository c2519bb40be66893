/*
 * A scrolling list of recipe items. Each item is bound to a separate placeholder inside a layout,
 * and it is the placeholders that the layout arranges. SetRecipes sizes both pools and fills the
 * items. SetPlayerCraftData then decides which placeholder each item moves to, so the recipe being
 * crafted goes to the front. Selection is tracked here and compared by recipe result. Item clicks
 * are forwarded through OnItemClick.
 */
using Client.Collections;
using Client.Lobby;
using Client.Lobby.CraftSystem;
using Client.UI;
using System;
using UnityEngine;

namespace Client.MainMenu.UI.Craft
{
    class RecipesScroll : MonoBehaviour
    {
        [SerializeField]
        private RecipeItemObj recipeObjPrefab;
        [SerializeField]
        private RectTransform recipeObjPlacePrefab;
        [SerializeField]
        private Layout layout;
        /// <summary>
        /// Pooled item views and placeholder slots. SetRecipes keeps both pools at the same count,
        /// which the placement indexes rely on.
        /// </summary>
        private UnityObjectsStorage<RecipeItemObj> objects;
        private UnityObjectsStorage<RectTransform> places;
        private PlayerCraftData playerCraftData;
        private Recipe selectedRecipe;
        public event Action<Recipe> OnItemClick;


        public Recipe GetSelected()
        {
            return selectedRecipe;
        }
        public void SetSelected(Recipe recipe)
        {
            selectedRecipe = recipe;
            InitStorage();
            // A null recipe deselects every item. Otherwise an item is selected when its recipe
            // has the same Result.
            var diselect = recipe == null;
            for (int i = 0; i < objects.Count; i++)
            {
                objects[i].SetSelected(!diselect && objects[i].GetRecipe() != null && objects[i].GetRecipe().Result.Equals(recipe.Result));
            }
        }

        public void SetPlayerCraftData(PlayerCraftData data, bool withoutAnim = false)
        {
            InitStorage();
            // The first call after creation always snaps the items into place.
            withoutAnim |= playerCraftData == null;
            playerCraftData = data;

            bool curCrafting = data != null && data.IsCraftInProgress;
            bool noOnePlaceYet = !curCrafting;
            for (int i = 0; i < objects.Count; i++)
            {
                bool thisIsCurCrafted = curCrafting && objects[i].GetRecipe() != null && objects[i].GetRecipe().Result.Equals(playerCraftData.Result);
                int placeIndex = 0;

                // Once the crafted item has been passed, later items keep their own index. Before
                // that, each item shifts down one slot to make room at slot 0. For example,
                // crafting item 2 of 4 gives the places 1, 2, 0, 3. With no craft in progress,
                // every item stays at its own index.
                noOnePlaceYet |= thisIsCurCrafted;
                if (!thisIsCurCrafted)
                    placeIndex = noOnePlaceYet ? i : i + 1;

                // When snapping, items are reparented and moved at once. Otherwise only SetPlace
                // is given the target.
                if (withoutAnim)
                {
                    objects[i].transform.SetParent(places[placeIndex].transform, false);
                    objects[i].transform.position = places[placeIndex].transform.position;
                }
                objects[i].SetPlace(places[placeIndex]);
                objects[i].SetInProgress(thisIsCurCrafted);
            }
        }

        public void SetRecipes(Recipe[] recipes, VirtualGoodsInfo vGoodsInfo)
        {
            InitStorage();
            places.SetActiveObjectsCount(recipes.Length);
            objects.SetActiveObjectsCount(recipes.Length);
            // The placeholders are reordered to match the index order before the layout rebuilds.
            for (int i = 0; i < places.Count; i++)
            {
                places[i].SetAsLastSibling();
            }
            for (int i = 0; i < recipes.Length; i++)
            {
                // The item shows the owned amounts of both the recipe result and its constraint
                // good.
                var resAmount = vGoodsInfo.GetVirtualGoodInfo(recipes[i].Result).possessionAmount;
                var vResAmount = vGoodsInfo.GetVirtualGoodInfo(recipes[i].ConstraintVGood.Key).possessionAmount;
                objects[i].SetRecipe(recipes[i], resAmount, vResAmount);
            }

            layout.Rebuild();
            // This runs after Rebuild, so the layout has already placed the slots in index order.
            // Slot 0 then moves to the last sibling, which under Unity's draw order renders it
            // above the others.
            if (places.Count > 0)
                places[0].SetAsLastSibling();

            // Placement is re-applied with snapping, because the item count or order may have
            // changed.
            if (playerCraftData != null)
                SetPlayerCraftData(playerCraftData, true);
        }

        public void Clear()
        {
            InitStorage();
            places.SetActiveObjectsCount(0);
            objects.SetActiveObjectsCount(0);
        }


        private void InitStorage()
        {
            if (objects != null)
                return;
            objects = new UnityObjectsStorage<RecipeItemObj>(recipeObjPrefab);
            // Active placeholders are parented to the layout. Pooled ones move back under this
            // object so the layout ignores them.
            places = new UnityObjectsStorage<RectTransform>(recipeObjPlacePrefab);

            objects.OnActiveObjectAdded += (obj) => { obj.gameObject.SetActive(true); };
            objects.OnPlacedIntoPool += (obj) => { obj.gameObject.SetActive(false); };
            objects.OnObjectInstantiated += (obj) =>
            {
                obj.OnClick += () =>
                {
                    if (OnItemClick != null)
                        OnItemClick(obj.GetRecipe());
                };
            };

            places.OnActiveObjectAdded += (obj) =>
            {
                obj.transform.SetParent(layout.transform, false);
                obj.gameObject.SetActive(true);
            };
            places.OnPlacedIntoPool += (obj) =>
            {
                obj.gameObject.SetActive(false);
                obj.transform.SetParent(transform, false);
            };
        }
    }
}
