/*
 * Picks the icon sprite for a point score from serialized thresholds. It plays this object's
 * Animation when the icon changes to a sprite whose name does not end in "mpty". An ascending
 * calculator takes the highest threshold at or below the score, and a descending calculator takes
 * the lowest threshold at or above it. The calculator is built on the first Set from the
 * serialized order, and its constructor sorts the serialized config array in place.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Client.MainMenu.UI.MatchResultView
{
	public class StarsObject : MonoBehaviour
	{
		[SerializeField] private Config[] config;
		[SerializeField] private Image icon;
		[SerializeField] private ConfigOrder configOrder = ConfigOrder.Ascending;
		private ConfigCalculator calculator;

		public ConfigOrder Order
		{
			get { return configOrder; }

			set
			{
				switch (value)
				{
					case ConfigOrder.Ascending:
						calculator = new AscendingConfigCalculator(config);
						break;
					default:
						calculator = new DescendingConfigCalculator(config);
						break;
				}
			}
		}

		public Sprite Set(int points) 
		{
			if(calculator == null)
				Order = configOrder;
		
			Sprite oldSprite = icon.sprite;
			var obj = calculator.GetSprite(points);

			// When no threshold matches, the icon keeps its old sprite and the result is null.
			if (obj == null)
				return null;
		
			if (obj != oldSprite && obj.name.EndsWith("mpty") == false)
			{
				GetComponent<Animation>().Play();
			}
			icon.sprite = obj;
			return obj;
		}

		private abstract class ConfigCalculator
		{
			protected Config[] configs;

			public ConfigCalculator(Config[] config)
			{
				// A null array is treated as empty, and an empty array makes every lookup return
				// null.
				if (config == null)
				{
					config = new Config[0];
				}
				
				if (config.Length == 0)
				{
					Debug.LogWarning("Config isn't set");
				}

				configs = config;
			}

			public abstract Sprite GetSprite(int points);
		}

		private sealed class AscendingConfigCalculator : ConfigCalculator
		{
			public AscendingConfigCalculator(Config[] config)
				: base(config)
			{
				// Sorts highest first, so the first threshold the score reaches is the largest.
				// For example, thresholds 0, 10 and 20 with 15 points give the 10 sprite.
				Array.Sort(config, (i1, i2) => i2.points.CompareTo(i1.points));
			}

			public override Sprite GetSprite(int points)
			{
				for (int i = 0; i < configs.Length; i++)
				{
					Config c = configs[i];
					if (points >= c.points)
						return c.sprite;
				}

				Debug.LogWarning("Config doesn't found, points: " + points);
				return null;
			}
		}

		private sealed class DescendingConfigCalculator : ConfigCalculator
		{
			public DescendingConfigCalculator(Config[] config)
				: base(config)
			{
				// Sorts lowest first. For example, thresholds 5, 15 and 25 with 12 points give the
				// 15 sprite, while 30 points match none.
				Array.Sort(config, (i1, i2) => i1.points.CompareTo(i2.points));
			}

			public override Sprite GetSprite(int points)
			{
				for (int i = 0; i < configs.Length; i++)
				{
					Config c = configs[i];
					if (points <= c.points)
						return c.sprite;
				}
				Debug.LogWarning("Config doesn't found, points: " + points);
				return null;
			}
		}

		[Serializable]
		public struct Config
		{
			public int points;
			public Sprite sprite;
		}

		public enum ConfigOrder
		{
			Ascending,
			Descending
		}
	}
}
