/*
 * Activates the listed GameObjects only while locked and only if enableIfLocked is set. Every
 * other call, unlock included, deactivates them.
 */
using UnityEngine;

namespace Client.MainMenu.UI.ComponentLocker
{
	public class GameObjectsLocker : LockerObserver
	{
		[SerializeField]
		GameObject[] objects;
		[SerializeField]
		bool enableIfLocked;

		protected override void ProcessLockChanged(bool locked)
		{
			if (objects == null)
			{
				return;
			}

			for (int i = 0; i < objects.Length; ++i)
			{
				objects[i].SetActive(locked && enableIfLocked);
			}
		}
	}
}
