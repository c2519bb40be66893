/*
 * Resizable tooltip whose visibility is driven by a single show animation. SetText sizes the
 * background to the label plus a padding offset. Show restarts the animation from its start at
 * AnimSpeed, and Hide speeds it up so it finishes almost at once. IsVisible is true only while
 * that animation plays.
 */
using UnityEngine;
using Client.UI;


namespace Client.MainMenu.UI.VIPItems
{
	public class Tooltip : MonoBehaviour
	{
		#region fields
		[SerializeField]
		private GameObject		labelObject;
		[SerializeField]
		private RectTransform	background;
		[SerializeField]
		private Vector2			labelOffset = new Vector2(60.0f, 15.0f);
		[SerializeField]
		private AnimationInfo	spawnAnimInfo;

		private ITextMeshProUGUIAdapter label;
		#endregion




		#region setters and getters
		public bool HideOnClick { get; set; } = true;
		public float AnimSpeed { get; set; } = 0.5f;
		#endregion




		#region public methods
		public void SetText(string text)
		{
			if(label == null)
				Init();

			label.Text = text;

			// Example: a 200x40 label with the default offset gives a 260x55 background.
			Vector2 labelSize = label.GetSize();
			background.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, labelSize.x + labelOffset.x);
			background.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,	labelSize.y + labelOffset.y);
		}

		public void Show()
		{
			// Setting time to 0 restarts the clip even if it is mid-play, and StopAll halts any
			// other clip first.
			spawnAnimInfo.animation[spawnAnimInfo.showAnimName].speed	= AnimSpeed;
			spawnAnimInfo.animation[spawnAnimInfo.showAnimName].time	= 0.0f;
			spawnAnimInfo.animation.Play(spawnAnimInfo.showAnimName, mode: PlayMode.StopAll);
		}

		public void Show(string text)
		{
			SetText(text);
			Show();
		}

		public bool IsVisible
		{
			get{ return spawnAnimInfo.animation.IsPlaying(spawnAnimInfo.showAnimName); }
		}

		public void Hide()
		{
			// Hide does not stop the clip: at speed 100 it runs to its end almost at once.
			spawnAnimInfo.animation[spawnAnimInfo.showAnimName].speed = 100.0f;
		}
		#endregion




		#region private methods
		private void Init()
		{
			label = labelObject.GetComponent<ITextMeshProUGUIAdapter>();
		}
		#endregion
	}
}
