/*
 * Shows a list of resource requirements on child elements found under this object. Each element
 * shows the owned amount against the required amount. The elements are collected lazily and their
 * clicks are forwarded through OnResourceClick.
 */
using System;
using Client.Lobby;
using Client.Lobby.CraftSystem;
using System.Collections.Generic;
using UnityEngine;

namespace Client.MainMenu.UI.Craft
{
    class RecipeResourcesView : MonoBehaviour
    {
        private IResourceElement[] objects;
        public event Action<string> OnResourceClick;

        public void SetResources(KeyValuePair<string, int>[] resources, VirtualGoodsInfo vGoods)
        {
            // A null list or a null goods info leaves the current display unchanged.
            if (resources == null || vGoods == null)
                return;

            InitObjects();
            int i = 0;
            // At most as many resources as there are child elements are shown, and unused elements
            // are disabled. For example, 3 resources on 5 elements enables 0 to 2 and disables 3
            // and 4.
            for (; i < resources.Length && i < objects.Length; i++)
            {
                string resource = resources[i].Key;
                int curAmount = vGoods.GetVirtualGoodInfo(resource).possessionAmount;
                int reqAmount = resources[i].Value;
                objects[i].SetEnabled(true);
                objects[i].SetResource(resource, curAmount, reqAmount);
            }
            for (; i < objects.Length; i++)
            {
                objects[i].SetEnabled(false);
            }
        }


        private void InitObjects()
        {
            if (objects != null)
                return;
            // Inactive children are included, so elements disabled earlier are still found. The
            // result is cached on the first call.
            var comps = gameObject.GetComponentsInChildren(typeof(IResourceElement), true);
            objects = new IResourceElement[comps.Length];
            for (int i = 0; i < comps.Length; i++)
            {
                objects[i] = (IResourceElement)comps[i];
                objects[i].OnClick += (resource) =>
                {
                    if (OnResourceClick != null)
                        OnResourceClick(resource);
                };
            }
        }
    }
}
