/*
 * Handles the quest reward chests in the scene, showing one at a time. The constructor finds each
 * chest object by name, caches its animation controller and deactivates the object. ShowReward
 * turns on the chest view flag, hides the previous chest and shows the requested one. It also sets
 * that chest's completion callback to open the reward UI. Hide clears the flag and deactivates the
 * active chest.
 */
using System.Collections.Generic;
using Client.Lobby;
using UnityEngine;

namespace Client.MainMenu.UI
{
    internal sealed class QuestChestView
    {
        private readonly MainMenuManager mainMenuManager;
        private readonly Dictionary<string, QuestChestAnimController> chests = new Dictionary<string, QuestChestAnimController>();
        private QuestChestAnimController lastActiveChestAnimController;

        internal QuestChestView(MainMenuManager mainMenuManager)
        {
            this.mainMenuManager = mainMenuManager;

            InitChest("wooden_chest");
            InitChest("iron_chest");
            InitChest("gold_chest");
            InitChest("iron_chest_weekly");
            InitChest("gold_chest_weekly");
        }

        private QuestChestAnimController InitChest(string name)
        {
            // GameObject.Find returns only active objects, so a chest must still be active in the
            // scene when it is first looked up.
            var chestGo = GameObject.Find(name);
            
            // The controller is taken while the chest is active (GetComponentInChildren skips inactive
            // objects); ShowReward and Hide toggle the controller's parent, the chest found by name.
            var animController = chestGo.GetComponentInChildren<QuestChestAnimController>();
            
            chestGo.SetActive(false);
            
            chests.Add(name, animController);

            return animController;
        }
        
        internal void ShowReward(string chestName, RewardInfo rewardInfo)
        {
            mainMenuManager.rockView.EnableViewFlags(RockView.ViewFlags.Chest);
            
            if (lastActiveChestAnimController != null)
            {
                lastActiveChestAnimController.transform.parent.gameObject.SetActive(false);
            }
            // A chest name the constructor did not set up is found and cached on first use.
            if (!chests.TryGetValue(chestName, out lastActiveChestAnimController))
            {
                lastActiveChestAnimController = InitChest(chestName);
            }

            // Set on each show, with the reward passed to this call.
            lastActiveChestAnimController.SetCompleteCallback(()=>
                mainMenuManager.ShowQuestChestRewardUi(rewardInfo, false));
            lastActiveChestAnimController.transform.parent.gameObject.SetActive(true);
        }
        
        internal void Hide()
        {
            mainMenuManager.rockView.DisableViewFlags(RockView.ViewFlags.Chest);
            
            if (lastActiveChestAnimController != null)
            {
                lastActiveChestAnimController.transform.parent.gameObject.SetActive(false);
                lastActiveChestAnimController = null;
            }
        }
    }
}
