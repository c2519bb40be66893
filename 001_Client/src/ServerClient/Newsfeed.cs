using System;
using System.Linq;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.ServerClient
{
	/// <summary>
	/// The main-screen news feed: of the items under it, shows those the server's feed names and
	/// the filter lets through.
	/// </summary>
	public class Newsfeed : MonoBehaviour
	{
		[SerializeField] private NewsItem[] items = new NewsItem[0];
		[SerializeField] private TextMeshProUGUIAdapter specialOfferTime;

		public Func<NewsItem, bool> onFilterItem;
		public Action<NewsItem> onClick;

		private void Awake()
		{
			foreach (var item in items)
			{
				var newsItem = item;
				newsItem.GetComponent<Button>().onClick.AddListener(() => onClick?.Invoke(newsItem));
			}
		}

		public void SetItems(string[] feed, DateTime playerCreationTime)
		{
			foreach (var item in items)
			{
				bool visible = feed.Contains(item.name) && (onFilterItem == null || onFilterItem(item));
				item.gameObject.SetActive(visible);
			}
		}

		public void SetSpecialOfferTime(TimeSpan timeLeft)
		{
			if (specialOfferTime != null)
				specialOfferTime.Text = string.Format("{0}:{1:00}:{2:00}", (int)timeLeft.TotalHours, timeLeft.Minutes, timeLeft.Seconds);
		}
	}
}
