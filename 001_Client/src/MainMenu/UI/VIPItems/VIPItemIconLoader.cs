using UnityEngine;
using UnityEngine.UI;




namespace Client.MainMenu.UI.VIPItems
{
	[RequireComponent(typeof(Image))]
	public class VIPItemIconLoader : MonoBehaviour
	{
		#region fields
		private const string	iconsPath = "UI/VIPItems/";
		#endregion




		#region public methods
		/// <summary>
		/// Loads the VIP item's icon by the item's name.
		/// </summary>
		public void LoadIcon(string itemName)
		{
			GetComponent<Image>().sprite = Resources.Load<Sprite>(iconsPath + itemName);
		}
		#endregion
	}
}
