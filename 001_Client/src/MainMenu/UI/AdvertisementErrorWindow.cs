/*
 * Loads the advertisement error window prefab onto the menu canvas; its close button, or Escape
 * while visible, hides it.
 */
using UnityEngine;

namespace Client.MainMenu.UI
{
	internal sealed class AdvertisementErrorWindow : MenuView
	{
		internal AdvertisementErrorWindow(MainMenuManager mainMenuManager) : base(mainMenuManager.canvasTransform, "Prefabs/UI/MainMenu/AdvertisementErrorWindow")
		{
			Transform.Find<Client.UI.PointerDownButton>("Window/CloseButton").onClick.AddListener(Hide);
		}

		internal void Update()
		{
			if(Input.GetKeyDown(KeyCode.Escape) && IsVisible)
			{
				Hide();
			}
		}
	}
}
