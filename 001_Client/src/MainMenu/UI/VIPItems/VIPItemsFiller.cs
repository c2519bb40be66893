/*
 * Fills a horizontal row of VIP item tiles from the VIP status table and from the virtual goods
 * prices and stock. SetVirtualGoods only stores new data and marks it as changed. Refresh then
 * reuses or creates tiles through a pooled storage sized to the VIP item count, and fills each
 * tile with its name, hard currency cost, owned amount and duration. Tile buy and use clicks are
 * raised as events with the item name.
 */
using System;
using UnityEngine;
using Client.UI;
using Client.Lobby;
using Client.Collections;




namespace Client.MainMenu.UI.VIPItems
{
	public class VIPItemsFiller : MonoBehaviour
	{
		#region fields
		[SerializeField]
		private VIPItemObject				itemPrefab;
		[SerializeField]
		private HorizontalLayout			layout;
		
		private VIPItemObject						lastUsedObject;
		private UnityObjectsStorage<VIPItemObject>	itemsStorage;
		private bool								storageInited;

		private int								vGoodsInfoVersion;
		private VirtualGoodsInfo				vGoodsInfo;
		private bool							configChanged;
		#endregion




		#region properties
		public bool IsFilled { get; private set; }
		#endregion




		#region events
		public event Action<string> OnItemBuyClick;
		public event Action<string> OnItemUseClick;
		#endregion




		#region public methods
		public void SetVirtualGoods(VirtualGoodsInfo virtualGoodsInfo)
		{
			// Data with an unchanged version is ignored.
			if(virtualGoodsInfo.Version == vGoodsInfoVersion)
				return;

			vGoodsInfoVersion	= virtualGoodsInfo.Version;
			vGoodsInfo			= virtualGoodsInfo;

			configChanged = true;
		}

		public void Refresh()
		{
			// Nothing is redrawn unless new data arrived or Clear emptied the row.
			if(!configChanged && IsFilled)
				return;

			if(!storageInited)
				InitStorage();

			// The storage activates or pools tiles so that exactly this many are active. Its
			// callbacks below parent and show new tiles, or detach and hide pooled ones.
			itemsStorage.SetActiveObjectsCount(VIPStatusInfo.VIPItemsCount);
			for(int i = 0; i < VIPStatusInfo.VIPItemsCount; i++)
			{
				var vipItem			= VIPStatusInfo.GetVIPItem(i);
				var vgInfo			= vGoodsInfo.GetVirtualGoodInfo(vipItem.Name);
				itemsStorage[i].Initialize(vipItem.Name, vgInfo.hardCurrencyCost, vgInfo.possessionAmount, vipItem.Time);
			}

			layout.Rebuild();

			IsFilled		= true;
			configChanged	= false;
		}

		public void Clear()
		{
			if(!storageInited)
				return;

			itemsStorage.SetActiveObjectsCount(0);
			// Resetting IsFilled makes the next Refresh rebuild the row.
			IsFilled = false;
		}

		public void PlayItemUsed()
		{
			if(!lastUsedObject)
				return;

			lastUsedObject.PlayItemUsed();
		}
		#endregion




		#region private methods
		private void InitStorage()
		{
			itemsStorage = new UnityObjectsStorage<VIPItemObject>(itemPrefab);

			itemsStorage.OnActiveObjectAdded += (VIPItemObject obj)=>
			{
				obj.transform.SetParent(layout.transform, worldPositionStays: false);
				obj.gameObject.SetActive(true);
			};

			itemsStorage.OnPlacedIntoPool += (VIPItemObject obj)=>
			{
				obj.gameObject.SetActive(false);
				obj.transform.SetParent(null, worldPositionStays: false);
			};

			itemsStorage.OnObjectInstantiated += (VIPItemObject obj)=>
			{
				// Click handlers are wired once for each new tile, so pooled tiles that are reused
				// later keep them.
				obj.BuyClicked	+= (sender, args)=>{ OnItemBuyClick?.Invoke(((VIPItemObject)sender).CurrentItemName); };
				obj.UseClicked	+= (sender, args)=>
				{
					// The last tile used is remembered, so PlayItemUsed plays its effect on that
					// tile.
					lastUsedObject = (VIPItemObject)sender;
					OnItemUseClick?.Invoke(lastUsedObject.CurrentItemName);
				};
			};

			storageInited = true;
		}
		#endregion
	}
}
