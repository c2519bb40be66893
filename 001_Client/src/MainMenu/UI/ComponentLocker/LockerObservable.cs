/*
 * Keeps a global lock registry with one holder list per LockCategory value and a combined mask
 * that has a value's bits set while its list is non-empty. Lock and Unlock split the requested
 * category into every enum value whose bits it fully contains, apply the change to each, then
 * raise OnCategoriesChanged once, even if nothing changed. UnlockAll drops every holder at once.
 */
using System;
using System.Collections.Generic;

namespace Client.MainMenu.UI.ComponentLocker
{
	public static class LockerObservable
	{
		static Dictionary<LockCategory, List<object>> lockInfo
			= new Dictionary<LockCategory, List<object>>(Enum.GetValues(typeof(LockCategory)).Length);

		/// <summary>
		/// Holds the enum values in declaration order; both the split and GetIsLocked walk this
		/// array.
		/// </summary>
		static Array lockCategories = Enum.GetValues(typeof(LockCategory));
		static LockCategory lockedCategories = 0;

		public static Action OnCategoriesChanged;

		public static void Lock(object sender, LockCategory category)
		{
			ProcessLockRequest(sender, category, LockCategory);
		}

		public static void Unlock(object sender, LockCategory category)
		{
			ProcessLockRequest(sender, category, UnlockCategory);
		}

		public static void UnlockAll()
		{
			lockInfo.Clear();
			lockedCategories = 0;
			OnCategoriesChanged?.Invoke();
		}

		/// <summary>
		/// Returns false as soon as one contained value has no holders, so it is true only if all
		/// of them are held. With A and B and only A held, asking A|B gives false. A category that
		/// contains no enum value gives true.
		/// </summary>
		public static bool GetIsLocked(LockCategory category)
		{
			for (int i = 0; i < lockCategories.Length; ++i)
			{
				LockCategory categoryItem = (LockCategory)lockCategories.GetValue(i);
				if ((category & categoryItem) == categoryItem
					&& GetLockInfoCollection(categoryItem).Count == 0)
				{
					return false;
				}
			}

			return true;
		}

		public static LockCategory GetLockedCategoryes()
		{
			return lockedCategories;
		}

		static void ProcessLockRequest(object sender, LockCategory category, Action<object, LockCategory> action)
		{
			for (int i = 0; i < lockCategories.Length; ++i)
			{
				LockCategory categoryItem = (LockCategory)lockCategories.GetValue(i);
				if ((category & categoryItem) == categoryItem)
				{
					action(sender, categoryItem);
				}
			}

			OnCategoriesChanged?.Invoke();
		}

		/// <summary>
		/// Each sender counts once per value: a repeated Lock is ignored, so a single Unlock from
		/// that sender releases it.
		/// </summary>
		static void LockCategory(object sender, LockCategory category)
		{
			List<object> lockInfoCollection = GetLockInfoCollection(category);
			if (lockInfoCollection.Contains(sender))
			{
				return;
			}

			lockInfoCollection.Add(sender);
			lockedCategories |= category;
		}

		/// <summary>
		/// A sender that does not hold the value is a no-op. The bit is cleared only when the last
		/// holder leaves, so two senders locking A need two Unlocks.
		/// </summary>
		static void UnlockCategory(object sender, LockCategory category)
		{
			List<object> lockInfoCollection = GetLockInfoCollection(category);
			if (!lockInfoCollection.Contains(sender))
			{
				return;
			}

			lockInfoCollection.Remove(sender);
			if (lockInfoCollection.Count == 0)
			{
				lockedCategories &= ~category;
			}
		}

		/// <summary>
		/// Creates the list on first access, so reads from GetIsLocked also add empty entries.
		/// </summary>
		static List<object> GetLockInfoCollection(LockCategory category)
		{
			if (!lockInfo.ContainsKey(category))
			{
				lockInfo[category] = new List<object>();
			}

			return lockInfo[category];
		}
	}
}
