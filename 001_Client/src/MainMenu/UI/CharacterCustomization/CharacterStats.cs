/*
 * Fills a panel of stat rows held in a serialized array, using each enum value's ToString as the
 * row name. Callers pass values for the row to show, can hide a row or play an Animation clip on
 * it, and can read a row's IsGreen state.
 */
using Client.Lobby.Character;

using UnityEngine;

namespace Client.MainMenu.UI.CharacterCustomization
{
	class CharacterStats: MonoBehaviour
	{
		[SerializeField]
		private CharacterStatLine[] stats;

		public int StatsCount => stats.Length;

		
		public void SetStat(CharacterStatsType stat, float value, float addedValue)
		{
			// The row index is the enum's integer value, so the array must be ordered and sized to
			// match CharacterStatsType. This overload does not activate the row.
			stats[(int)stat].SetStatName(stat.ToString());
			stats[(int)stat].SetStatVal(value, addedValue);
		}

		public void SetStat(int index, CharacterStatsType stat, float value)
		{
			// Rows addressed by explicit index are switched on here, so a row hidden by
			// SetStatDisable reappears when it is set again.
			stats[index].gameObject.SetActive(true);
			stats[index].SetStatName(stat.ToString());
			stats[index].SetStatVal(value, 0);
		}

		public void SetStat(int index, SkillStatsType stat, float value)
		{
			stats[index].gameObject.SetActive(true);
			stats[index].SetStatName(stat.ToString());
			stats[index].SetStatVal(value, 0);
		}

		public void SetStat(int index, SkillStatsType stat, float value, float nextValue)
		{
			stats[index].gameObject.SetActive(true);
			stats[index].SetStatName(stat.ToString());
			stats[index].SetStatValWithNext(value, nextValue);
		}

		public bool IsGreen(int index)
		{
			return stats[index].IsGreen();
		}

		public void SetStatDisable(int index)
		{
			stats[index].gameObject.SetActive(false);
		}

		public void PlayStatAnimation(int index, string animationName)
		{
			stats[index].GetComponent<Animation>().Play(animationName);
		}
	}
}
