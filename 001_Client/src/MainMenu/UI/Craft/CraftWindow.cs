/*
 * Drives the crafting screen. It keeps the recipe list, the description block and the
 * finished-craft panel in step with the local profile held by the lobby network, which it reaches
 * through the mediator. Update polls version counters on the craft data and the virtual goods info
 * and rebuilds only when one of them changes. A timer calls UpdateCraftFinished on each tick to
 * show the finished panel once the finish time has passed. Child view events are wired once in
 * Awake, and each server request locks LobbyRequest components until its callback runs.
 * SetMenuManager has to be called first, because Show, Update and the handlers return early until
 * CheckMediator passes.
 */
using Client.Lobby.CraftSystem;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Client.MainMenu.UI.Craft
{
    class CraftWindow : MenuViewMonoBehaviour
    {
        [SerializeField]
        private RecipesScroll recipesScroll;
        [SerializeField]
        private DescriprionBlock descrBlock;
        [SerializeField]
        private CraftFinishedView craftFinishedView;
        [SerializeField]
        private GameObject recipeInProgressObj;

        private MainMenuManager mediator;
        /// <summary>
        /// Last seen version counters. A mismatch with the live values triggers a refresh, so the
        /// first visible Update refreshes unless the live version is also 0.
        /// </summary>
        private int craftDataVer = 0;
        private int vGoodsDataVer = 0;
        /// <summary>
        /// Only runs while the profile has a craft result. Each tick re-evaluates
        /// UpdateCraftFinished.
        /// </summary>
        private Timer timerCraftProgress = new Timer();


        public void SetMenuManager(MainMenuManager manager)
        {
            mediator = manager;
        }

        public override void Show()
        {
            if (!CheckMediator())
                return;
            base.Show();
            // Both refresh calls rely on the mediator check above, because UpdateRecipes does not
            // check it itself.
            UpdateRecipes();
            UpdateCraftFinished();
        }

        public override void Hide()
        {
            base.Hide();
            // The finished panel is hidden too, so it does not stay up while the window is closed.
            craftFinishedView.Hide();
        }

        public void SelectRecipe(Recipe recipe)
        {
            if (!CheckMediator())
                return;
            // The scroll highlights by matching Result, not by reference, so an equal recipe from
            // a newer list still highlights.
            recipesScroll.SetSelected(recipe);
            descrBlock.Set(recipe, mediator.lobbyNetwork);
        }


        void Update()
        {
            if (!IsVisible || !CheckMediator())
                return;

            // A craft change takes priority. If both versions change in the same frame, the
            // virtual goods refresh waits for a later frame, since only UpdateRecipes records
            // vGoodsDataVer.
            if (craftDataVer != mediator.lobbyNetwork.LocalProfile.PlayerCraftData.Version)
            {
                var craftData = mediator.lobbyNetwork.LocalProfile.PlayerCraftData;
                craftDataVer = craftData.Version;
                recipesScroll.SetPlayerCraftData(craftData);
                // The timer runs only while a craft result exists, so UpdateCraftFinished is
                // polled only during or after a craft.
                if (craftData.Result != null)
                    timerCraftProgress.Start();
                else
                    timerCraftProgress.Stop();
            }
            else if (vGoodsDataVer != mediator.lobbyNetwork.VirtualGoodsInfo.Version)
            {
                UpdateRecipes();
            }
            timerCraftProgress.Update();
        }


        private void Awake()
        {
            // The timer starts idle. Update starts it once the craft data reports a result.
            timerCraftProgress.Init(DateTime.MaxValue);
            timerCraftProgress.Stop();
            InitEvents();
        }

        private void InitEvents()
        {
            timerCraftProgress.OnTick += UpdateCraftFinished;

            recipesScroll.OnItemClick += SelectRecipe;
            descrBlock.OnResourceClick += (res) =>
            {
                if (res == null)
                    return;
                var recipe = recipesScroll.GetSelected();
                if (!CheckMediator() || recipe == null)
                    return;
                // A click on the recipe's constraint good opens the popup as a Drawing with the
                // constraint amount. Any other resource must be listed in the recipe, or the click
                // is ignored.
                bool isVGood = res.Equals(recipe.ConstraintVGood.Key);
                int reqAmount = 0;
                if (isVGood)
                {
                    reqAmount = recipe.ConstraintVGood.Value;
                }
                else if (!recipe.GetHasResource(res, out reqAmount))
                {
                    return;
                }
                mediator.ShowResourceDetailsPopup(res,
                                                  isVGood ? RecipeCategory.Drawing : RecipeCategory.Resource,
                                                  reqAmount);
            };
            descrBlock.OnSpeedUpClick += () =>
            {
                if (!CheckMediator() || mediator.lobbyNetwork.LocalProfile.PlayerCraftData.Result == null)
                    return;
                
                // Remaining time is the server finish time shifted by ServerTimeDiff, minus the
                // current UTC time, and the cast truncates it. For example, 90.7 minutes gives 90,
                // and the cost is 90 times SpeedUpPerMinuteCostGold.
                var timeRemainMin = (int)(mediator.lobbyNetwork.LocalProfile.PlayerCraftData.FinishTime + mediator.lobbyNetwork.ServerTimeDiff - DateTime.UtcNow).TotalMinutes;
                var needGold = timeRemainMin * mediator.lobbyNetwork.CraftRecipes.SpeedUpPerMinuteCostGold;
                // Without enough gold the gold shop opens instead of sending the request.
                if (needGold > mediator.lobbyNetwork.LocalProfile.gold)
                {
                    mediator.ShowShop("Gold");
                    return;
                }

                // A new lock object per request means the unlock releases only this lock. The
                // result is not inspected, and the lock is lifted as soon as the callback runs.
                var lockObj = new object();
                ComponentLocker.LockerObservable.Lock(lockObj, ComponentLocker.LockCategory.LobbyRequest);
                mediator.lobbyNetwork.ReceiveCraftResult(true, (result) =>
                {
                    ComponentLocker.LockerObservable.Unlock(lockObj, ComponentLocker.LockCategory.LobbyRequest);
                });
            };
            descrBlock.OnStartCraftClick += () =>
            {
                var recipe = descrBlock.GetRecipe();
                if (!CheckMediator() || recipe == null)
                    return;
                KeyValuePair<string, int>[] resToPurchase;
                int goldCost;
                // Reports any missing resources and their gold price. When something is missing,
                // the purchase popup opens instead of starting the craft.
                if (!CraftResourcesChecker.GetHasResources(recipe.Resources, mediator.lobbyNetwork, out resToPurchase, out goldCost))
                {
                    mediator.ShowPurchaseResourcesPopup(recipe, resToPurchase, goldCost);
                    return;
                }

                var lockObj = new object();
                ComponentLocker.LockerObservable.Lock(lockObj, ComponentLocker.LockCategory.LobbyRequest);
                mediator.lobbyNetwork.StartCraft(recipe.Result, (result) =>
                {
                    ComponentLocker.LockerObservable.Unlock(lockObj, ComponentLocker.LockCategory.LobbyRequest);
                    // Reselecting refreshes the description with the new craft state.
                    SelectRecipe(recipe);
                });
            };
            descrBlock.OnGoToCurRecipe += () =>
            {
                if (!CheckMediator())
                    return;
                // Finds the recipe whose result matches the one being crafted. If none matches,
                // nothing happens.
                var recipe = mediator.lobbyNetwork.CraftRecipes.GetRecipe(mediator.lobbyNetwork.LocalProfile.PlayerCraftData.Result);
                if (recipe == null)
                    return;
                SelectRecipe(recipe);
            };
            craftFinishedView.OnReceiveClick += () =>
            {
                if (!CheckMediator() || mediator.lobbyNetwork.LocalProfile.PlayerCraftData.Result == null)
                    return;
                var lockObj = new object();
                ComponentLocker.LockerObservable.Lock(lockObj, ComponentLocker.LockCategory.LobbyRequest);
                mediator.lobbyNetwork.ReceiveCraftResult(false, (result) =>
                {
                    ComponentLocker.LockerObservable.Unlock(lockObj, ComponentLocker.LockCategory.LobbyRequest);
                    craftFinishedView.Hide();
                    // After collecting, the currently described recipe is reselected so its view
                    // reflects the cleared craft.
                    if (descrBlock.GetRecipe() != null)
                        SelectRecipe(descrBlock.GetRecipe());
                });
            };
        }

        private bool CheckMediator()
        {
            // The profile must already be received, since handlers read LocalProfile directly.
            return mediator != null && mediator.lobbyNetwork != null && mediator.lobbyNetwork.ProfileReceived;
        }

        private void UpdateCraftFinished()
        {
            if (!CheckMediator() || !mediator.lobbyNetwork.LocalProfile.PlayerCraftData.IsCraftInProgress)
                return;

            // For example, if the finish time plus the offset is 12:00 and UTC is 12:01, this is
            // false. The in-progress marker is then hidden and the finished panel is shown.
            var remainTimeExists = DateTime.UtcNow < mediator.lobbyNetwork.LocalProfile.PlayerCraftData.FinishTime + mediator.lobbyNetwork.ServerTimeDiff;
            recipeInProgressObj.SetActive(remainTimeExists);
            if (!remainTimeExists)
            {
                var recipe = mediator.lobbyNetwork.CraftRecipes.GetRecipe(mediator.lobbyNetwork.LocalProfile.PlayerCraftData.Result);
                craftFinishedView.SetRecipe(recipe);
                craftFinishedView.Show();
            }
        }

        private void UpdateRecipes()
        {
            // Selection priority is the recipe already described, then the recipe being crafted,
            // then the first in the list. With an empty list and nothing described, nothing is
            // selected.
            var recipes = mediator.lobbyNetwork.CraftRecipes.GetRecipes();
            recipesScroll.SetRecipes(recipes, mediator.lobbyNetwork.VirtualGoodsInfo);
            if (descrBlock.GetRecipe() != null)
                SelectRecipe(descrBlock.GetRecipe());
            else if (recipes.Length > 0)
            {
                if (mediator.lobbyNetwork.LocalProfile.PlayerCraftData.IsCraftInProgress)
                {
                    var recipe = mediator.lobbyNetwork.CraftRecipes.GetRecipe(mediator.lobbyNetwork.LocalProfile.PlayerCraftData.Result);
                    SelectRecipe(recipe);
                }
                else
                {
                    SelectRecipe(recipes[0]);
                }
            }
            // Recording the version here stops Update from rebuilding again for the same virtual
            // goods data.
            vGoodsDataVer = mediator.lobbyNetwork.VirtualGoodsInfo.Version;
        }
    }
}
