/*
 * Base for builders that keep one 3D instance per item category and rebuild it only when the
 * requested item changes.
 */
namespace Client.MainMenu.CustomizationItems3d.Builders
{
	using System;
	using Lobby.CharCustomization;
	using UnityEngine;


	internal abstract class ItemBuilder
	{
		protected Transform    instance;
		protected ItemData     curItemData;
		public    Vector3      TargetPosition;
		public    Quaternion   TargetRotation;
		public    bool         SetPositionAndRotation { get; set; }

		public void Build(ItemData itemData)
		{
			// The same type and name as the current item means nothing to do; the Unity bool
			// checks also treat destroyed objects as missing.
			if(this.CheckInstanceReady(itemData))
				return;
			if(this.CheckDestroyCurInstance(itemData))
			{
				UnityEngine.Object.Destroy(this.instance.gameObject);
				this.instance = null;
			}
			// Subclasses that skip destruction still find the old instance in the instance field
			// and may reuse it.
			this.instance = this.Create(itemData);
			this.curItemData = itemData;
			if(this.SetPositionAndRotation)
				this.instance.SetPositionAndRotation(this.TargetPosition,this.TargetRotation);
		}

		public Transform GetInstance()
		{
			return this.instance;
		}

		protected abstract Transform Create(ItemData newItemData);

		protected virtual bool CheckInstanceReady(ItemData itemData)
		{
			return this.instance && this.curItemData && this.curItemData.type == itemData.type && this.curItemData.name == itemData.name;
		}

		protected virtual bool CheckDestroyCurInstance(ItemData newItemData)
		{
			return this.instance != null;
		}
	}
}
