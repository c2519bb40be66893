namespace Client.Game.Items
{
    using System;
    using UnityEngine;
    using MonoBehaviours;
    /// <summary>
    /// Loads item prefabs from Resources by slot and base name, then adds a loot ring matching the
    /// rarity.
    /// </summary>
    class ItemsPrefabsLoader
    {
        public static string itemsPrefabsPath = "Prefabs/Items";
        readonly int itemLayer = LayerMask.NameToLayer("Item");

        public GameObject LoadAndInstantiate(string name, SlotType slot, Rarity rarity)
        {
            // Everything from the first underscore onward is dropped, so "Sniper_Epic" loads the
            // "Sniper" prefab and rarity comes only from the ring. A leading underscore (index 0)
            // keeps the whole name.
            var indexOfSeparation = name.IndexOf('_');
            if (indexOfSeparation > 0)
            {
                name = name.Substring(0, indexOfSeparation);
            }
            var prefab = Resources.Load<UnityEngine.GameObject>(string.Format("{0}/{1}/{2}", itemsPrefabsPath, slot, name));
            GameObject obj;
            // A missing prefab yields an empty object. It has no Item component, so the
            // GetComponent call below returns null.
            if (prefab == null)
            {
                obj = new GameObject();
            }
            else
            {
                obj = UnityEngine.Object.Instantiate<GameObject>(prefab);
            }
            // Instantiate would append "(Clone)" to the name, and the object also takes the
            // stripped base name.
            obj.name = name; // delete "(Clone)"
            obj.layer = itemLayer;
            

            // The ring is parented to the item so it moves and is destroyed with it. It is raised
            // 0.1 units to sit just above the item's origin.
            Transform lootRing = UnityEngine.Object.Instantiate(Resources.Load<Transform>("Prefabs/Effects/LootRing/" + rarity), obj.transform); 
            lootRing.transform.position += new Vector3(0, 0.1f, 0);
            
            var item  = obj.GetComponent<Item>();
            item.ResetParticleMaterial();
            item.SetRarity(rarity);
            return obj;
        }
    }
}
