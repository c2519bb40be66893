/*
 * Shows or hides a marker image from one flag shared by all markers and saved in PlayerPrefs. Each
 * marker copies the flag to its image on any frame where the two differ.
 */
using UnityEngine;
using UnityEngine.UI;
using System;




namespace Client.MainMenu.UI.VIPItems
{
	[RequireComponent(typeof(Image))]
	public class VIPRewardMarker : MonoBehaviour
	{
		#region fields
		private Image		img;
		/// <summary>
		/// The flag is static, so setting Enabled affects every marker at once.
		/// </summary>
		private static bool	isEnabled;
		#endregion




		#region properties
		public static bool Enabled
		{
			get{ return isEnabled; }
			set
			{
				isEnabled = value;
				PlayerPrefs.SetInt(enabledPrefsKey, Convert.ToInt32(value));
			}
		}
		#endregion




		#region private and protected methods
		private void Update()
		{
			if(img.enabled == isEnabled)
				return;

			img.enabled = isEnabled;
		}

		private void Awake()
		{
			img			= GetComponent<Image>();
			// Each marker reloads the saved flag on Awake, stored as 1 or 0.
			isEnabled	= Convert.ToBoolean(PlayerPrefs.GetInt(enabledPrefsKey, 0));
		}
		#endregion




		#region static data
		private const string enabledPrefsKey	= "VIPRewardMarkerEnabled";
		#endregion
	}
}
