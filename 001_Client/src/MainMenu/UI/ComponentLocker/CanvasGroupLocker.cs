/*
 * Locks a UI subtree through one CanvasGroup: raycasts are blocked while locked, and if
 * changeOpacity is set, alpha drops to lockedOpacity until unlock restores 1.
 */
using UnityEngine;

namespace Client.MainMenu.UI.ComponentLocker
{
	public class CanvasGroupLocker : LockerObserver
	{
		[SerializeField]
		CanvasGroup drivenCanvasGroup;
		[SerializeField]
		bool changeOpacity;
		[SerializeField]
		float lockedOpacity = 0.75f;

		protected override void ProcessLockChanged(bool locked)
		{
			drivenCanvasGroup.blocksRaycasts = !locked;

			if(changeOpacity)
			{
				drivenCanvasGroup.alpha = locked ? lockedOpacity : 1.0f;
			}
		}
	}
}
