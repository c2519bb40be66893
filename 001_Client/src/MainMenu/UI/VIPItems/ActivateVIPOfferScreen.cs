/*
 * Animated offer screen that asks the player to activate a VIP status item, raising OK and Cancel
 * as events. SetItem loads the item's icon and builds the offer text from its duration in days.
 * Show and Hide play the matching animations and are tracked by IsVisible, so repeated calls do
 * nothing. Hide also stores the time the screen closed.
 */
using UnityEngine;
using UnityEngine.UI;
using Client.Lobby;
using Client.UI;




namespace Client.MainMenu.UI.VIPItems
{
	public class ActivateVIPOfferScreen : MonoBehaviour, IMenuView
	{
		#region fields
		[SerializeField]
		private Button					cancelButton;
		[SerializeField]
		private Button					okButton;
		[SerializeField]
		private VIPItemIconLoader		iconLoader;
		[SerializeField]
		private GameObject				offerLabelObj;
		[SerializeField]
		private AnimationInfo			animInfo;

		private ITextMeshProUGUIAdapter	offerLabel;

		private bool					inited;
		#endregion




		#region properties
		public float ClosedTime { get; private set; }
		public VIPStatusItem CurrentItem { get; private set; }
		public bool IsVisible { get; private set; }
		#endregion




		#region public methods
		public void SetItem(VIPStatusItem item)
		{
			// Init runs its body only once, so the label lookup and button listeners are set on
			// the first SetItem.
			Init();

			CurrentItem = item;
			iconLoader.LoadIcon(item.Name);

			// The word form computed for the day count is appended to the localization key, and
			// the day count itself is passed as the format argument.
			int wordForm	= item.Time.Days.GetNextWordForm();
			offerLabel.Text = LocalizationManager.GetFormat("ActivateVIPOfferText-Form" + wordForm, item.Time.Days.ToString());
		}

		public void Show()
		{
			if(IsVisible)
				return;
			
			animInfo.animation.Play(animInfo.showAnimName);
			IsVisible = true;

		}

		public void Hide()
		{
			if(!IsVisible)
				return;
			
			animInfo.animation.Play(animInfo.hideAnimName);
			IsVisible = false;

			// Time.time counts seconds since startup, so ClosedTime lets callers measure how long
			// ago the screen was closed.
			ClosedTime = Time.time;
		}
		#endregion




		#region events
		public event System.Action OnOkClick;
		public event System.Action OnCancelClick;
		#endregion




		#region private and protected methods
		private void Init()
		{
			if(inited)
				return;

			offerLabel = offerLabelObj.GetComponent<ITextMeshProUGUIAdapter>();

			okButton.onClick.AddListener(()=>{ OnOkClick?.Invoke(); });
			cancelButton.onClick.AddListener(()=>{ OnCancelClick?.Invoke(); });

			inited = true;
		}
		#endregion
	}
}
