/*
 * Base for components that react to the global lock mask. Awake folds the inspector category list
 * into one mask and subscribes. Every change notification and every OnEnable pass to
 * ProcessLockChanged whether any watched bit is locked.
 */
using UnityEngine;

namespace Client.MainMenu.UI.ComponentLocker
{
	public abstract class LockerObserver : MonoBehaviour
	{
		[SerializeField]
		LockCategory[] observableCategories;
		LockCategory observableCategory;

		protected abstract void ProcessLockChanged(bool locked);

		void Awake()
		{
			for (int i = 0; i < observableCategories.Length; ++i)
			{
				observableCategory |= observableCategories[i];
			}
			// The array is read only here; the folded mask is what later checks use.
			observableCategories = null;

			// Stays subscribed until OnDestroy, so disabled observers are still called; OnEnable
			// resyncs anyway.
			LockerObservable.OnCategoriesChanged += ProcessLockAction;
		}

		void ProcessLockAction()
		{
			// Any overlap counts as locked.
			ProcessLockChanged((LockerObservable.GetLockedCategoryes() & observableCategory) != 0);
		}

		void OnDestroy()
		{
			LockerObservable.OnCategoriesChanged -= ProcessLockAction;
		}

		void OnEnable()
		{
			ProcessLockAction();
		}

		protected virtual void Update()
		{
			//ничего не делать
		}
	}
}
