using UnityEngine;

namespace Client.UI.Popups
{
	/// <summary>
	/// A popup built from the prefab its subclass loads. The prefab is instantiated on the first
	/// Show and bound once.
	/// </summary>
	internal abstract class PopupObject : IPopupObject
	{
		protected Transform root;

		protected abstract Transform DownloadPrefab();

		protected virtual void BindGameObjects(Transform transform)
		{
			root = transform;
		}

		public void Show()
		{
			if (root == null)
			{
				BindGameObjects(Object.Instantiate(DownloadPrefab()));
			}
			root.gameObject.SetActive(true);
		}

		public void Hide()
		{
			if (root != null)
			{
				root.gameObject.SetActive(false);
			}
		}

		public bool IsVisible
		{
			get { return root != null && root.gameObject.activeSelf; }
		}

		public void SetScaleFactor(float scale)
		{
			root.localScale = new Vector3(scale, scale, scale);
		}
	}
}
