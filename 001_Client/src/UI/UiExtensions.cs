using System;
using UnityEngine;

namespace Client.UI
{
    public static class UiExtensions
    {
        /// <summary>
        /// The component T on the child at the given path, for example "Window/Title"; the same
        /// look-up as TransformExtensions.Find.
        /// </summary>
        public static T FindChildComponent<T>(this Transform transform, string path)
        {
            return transform.Find<T>(path);
        }

        public static T FindChildComponent<T>(this GameObject gameObject, string path)
        {
            return gameObject.transform.FindChildComponent<T>(path);
        }

        public static string ToRomanString(this int number)
        {
            int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
            string[] numerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
            var result = string.Empty;
            for (int i = 0; i < values.Length; i++)
            {
                while (number >= values[i])
                {
                    result += numerals[i];
                    number -= values[i];
                }
            }
            return result;
        }

        /// <summary>
        /// The word form a count takes: 0 as for 1 or 21, 1 as for 2-4 or 22-24, 2 as for 0, 5-20
        /// or 25. Localization keys end with it, for example "ActivateVIPOfferText-Form1".
        /// </summary>
        public static int GetNextWordForm(this int number)
        {
            int lastTwo = Math.Abs(number) % 100;
            int last = lastTwo % 10;
            if (last == 1 && lastTwo != 11)
            {
                return 0;
            }
            if (last >= 2 && last <= 4 && (lastTwo < 12 || lastTwo > 14))
            {
                return 1;
            }
            return 2;
        }

        /// <summary>
        /// The two largest units of the time left: days and hours, hours and minutes, or minutes.
        /// </summary>
        public static string GetLocalizedString(this TimeSpan time)
        {
            var hoursShort = LocalizationManager.GetLocalizedValue("hoursShort");
            var minutesShort = LocalizationManager.GetLocalizedValue("minutesShort");
            if (time.Days > 0)
            {
                return $"{time.Days}{LocalizationManager.GetLocalizedValue("daysShort")} {time.Hours}{hoursShort}";
            }
            if (time.Hours > 0)
            {
                return $"{time.Hours}{hoursShort} {time.Minutes}{minutesShort}";
            }
            return $"{time.Minutes}{minutesShort}";
        }
    }
}
