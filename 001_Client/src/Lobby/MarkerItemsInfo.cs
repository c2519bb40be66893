/*
 * Persists per-item counts in PlayerPrefs as JSON so the UI can tell when an item's count first
 * rose above zero. Each record is keyed by category, item id and the profile id given to
 * SetProfileId, so that id should be set before Save or Load. Save reads the previous record and
 * keeps its last count unless told to overwrite it.
 */
namespace Client.Lobby
{
	using System;
	using UnityEngine;

	public interface IMarkerItemInfo
	{
		int Id { get; }
		float LastCount { get; }
		float CurrentCount { get; }
		bool IsNew { get; }
	}

	public class MarkerItemsInfo
	{
		private static string savePath = "markerItemsInfo";

		private Category category;
		private string profileId;

		public MarkerItemsInfo(Category category)
		{
			this.category = category;
		}

		public void SetProfileId(string profileId)
		{
			this.profileId = profileId;
		}

		public void Save(int id, float count, bool overriteLastCount)
		{
			var prevInfo = this.Load(id);
			// Keeping the old last count while updating the current one keeps IsNew true until a
			// caller saves with overwrite.
			var newLastCount = overriteLastCount ? count : prevInfo.LastCount;

			var prefsKey = this.GetSavePath(id);
			var dataJSON = JsonUtility.ToJson(new InfoState{id = id, lastCount = newLastCount, currentCount = count});
			PlayerPrefs.SetString(prefsKey, dataJSON);
		}

		public Info Load(int id)
		{
			var prefsKey = this.GetSavePath(id);
			var dataJSON = PlayerPrefs.GetString(prefsKey);
			var info = new Info();
			// A missing key yields an empty string, so the returned Info keeps zero counts.
			if(!string.IsNullOrEmpty(dataJSON))
			{
				var state = JsonUtility.FromJson<InfoState>(dataJSON);
				info.SetState(state);
			}
			return info;
		}

		private string GetSavePath(int id)
		{
			return string.Format("{0}{1}{2}{3}", savePath, this.category.ToString(), id.ToString(), this.profileId);
		}


		public enum Category
		{
			Skills = 0
		}

		[Serializable]
		public struct InfoState
		{
			public int id;
			public float lastCount;
			public float currentCount;
		}

		public struct Info : IMarkerItemInfo
		{
			private InfoState state;

			public InfoState GetState()
			{
				return this.state;
			}

			public void SetState(InfoState state)
			{
				this.state = state;
			}

			public int Id { get { return this.state.id; } }
			public float LastCount { get { return this.state.lastCount; } }
			public float CurrentCount { get { return this.state.currentCount; } }
			public bool IsNew { get { return this.LastCount == 0 && this.CurrentCount > 0; } }
		}
	}
}
