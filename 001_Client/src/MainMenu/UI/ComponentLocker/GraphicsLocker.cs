/*
 * Tints every listed Graphic with lockedColor or unlockedColor on each lock change, and the colour
 * is set at once on each call.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.ComponentLocker
{
	public class GraphicsLocker : LockerObserver
	{
		[SerializeField]
		Graphic[] graphicsToFade;
		[SerializeField]
		Color lockedColor = new Color(200.0f / 255.0f, 200.0f / 255.0f, 200.0f / 255.0f, 120.0f / 255.0f);
		[SerializeField]
		Color unlockedColor = Color.white;
		[SerializeField]
		float fadeSpeed = 5.0f;

		protected override void ProcessLockChanged(bool locked)
		{
			if (graphicsToFade == null)
			{
				return;
			}

			var color = locked ? lockedColor : unlockedColor;
			for (int i = 0; i < graphicsToFade.Length; ++i)
			{
				graphicsToFade[i].color = color;
			}
		}
	}
}
