/*
 * A popup that shows an object name in a Text child. SetObjName stores the name and applies it at
 * once if the label is bound; otherwise BindGameObjects applies the stored name when it finds the
 * label.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Client.UI.Popups
{
	internal class ObjNamePopup : PopupObject
	{
		private Text label;
		private string name;

		protected override Transform DownloadPrefab()
		{
			Transform res = Resources.Load<Transform>(ResourcesInfo.objNamePopupPrefabPath);
			// A missing prefab is logged, and null is still returned to the caller.
			if(res == null)
				Debug.LogWarning("Can not find prefab at path: " + ResourcesInfo.objNamePopupPrefabPath);

			return res;
		}

		public void SetObjName(string name)
		{
			this.name = name;
			if (label != null)
				ApplyName();
		}

		protected override void BindGameObjects(Transform transform)
		{
			base.BindGameObjects(transform);

			label = transform.FindChildComponent<Text>("Text");

			ApplyName();
		}	

		private void ApplyName()
		{
			label.text = name;
		}
	}

}
