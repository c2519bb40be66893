/*
 * Disables buttons, makes them non-interactable, or both, while any watched category is locked.
 * Each effect has its own flag, and with neither flag set nothing changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.ComponentLocker
{
	class ButtonsLocker : LockerObserver
	{
		[SerializeField]
		Button[] buttons;
		[SerializeField]
		bool disableButton;
		[SerializeField]
		bool setButtonNotInteractable;

		protected override void ProcessLockChanged(bool locked)
		{
			if (buttons == null)
			{
				return;
			}

			for (int i = 0; i < buttons.Length; ++i)
			{
				if (disableButton)
				{
					// A disabled Button component stays visible but stops reacting.
					buttons[i].enabled = !locked;
				}

				if (setButtonNotInteractable)
				{
					buttons[i].interactable = !locked;
				}
			}
		}
	}
}
