/*
 * Popup that shows one booster with its icon, localized texts and cost, and offers either a buy
 * button or an equip/unequip button. SetSkill fills everything in and keeps the skill. The button
 * handlers raise OnBuyClick or OnEquipClick with that stored skill. Update polls the stored skill
 * each frame and redraws the equip label or the button choice when its equip state or count
 * changes. Show and Hide play the open and close clips that Awake registers by name.
 */
using UnityEngine;
using UnityEngine.UI;

using Client.Network.Lobby.Skills;
using Client.UI;

using GameClient.UI.MainMenu;





namespace Client.MainMenu.UI.PassiveSkills
{
	class PurchaseBoosterPopup : MonoBehaviour
	{
		#region fields
		[SerializeField]
		private DownloadableIcon	icon;
		[SerializeField]
		private GameObject			descrLabelObj;
		[SerializeField]
		private GameObject			nameLabelObj;
		[SerializeField]
		private GameObject			costLabelObj;
		[SerializeField]
		private GameObject			equipLabelObj;
		[SerializeField]
		private Button				buyButton;
		[SerializeField]
		private Button				equipButton;
		[SerializeField]
		private Animation			anim;
		[SerializeField]
		private AnimationClip		closeClip;
		[SerializeField]
		private AnimationClip		openClip;

		private Skill				curSkill;
		private int					skillCount;
		private bool				isEquipped;

		private const string		iconsPath = "Sprites/Items/Consumables/";

		private ITextMeshProUGUIAdapter		descrLabel;
		private ITextMeshProUGUIAdapter		nameLabel;
		private ITextMeshProUGUIAdapter		costLabel;
		private ITextMeshProUGUIAdapter		equipLabel;
		#endregion




		#region events
		public event System.Action<Skill> OnBuyClick;
		public event System.Action<Skill> OnEquipClick;
		#endregion




		#region public methods
		public void Show()
		{
			// Returns early when the Animation's default clip is the open clip.
			if(anim.clip == openClip)
				return;

			anim.Play(openClip.name);

			transform.SetAsLastSibling();
		}

		public void Hide()
		{
			anim.Play(closeClip.name);
		}

		public void SetSkill(Skill skill)
		{
			InitLabels();

			// The icon path is the fixed consumables folder plus the skill name.
			icon.DownloadIcon(iconsPath + skill.Name);

			descrLabel.Text		= LocalizationManager.GetLocalizedValue("skillDesc" + skill.Name);
			nameLabel.Text		= LocalizationManager.GetLocalizedValue("skillName" + skill.Name);
			costLabel.Text		= skill.cost.ToString();

			curSkill			= skill;

			SetEquipLabel();
			SetButtons();
		}
		#endregion




		#region private methods
		private void Awake()
		{
			buyButton.onClick.AddListener(()	=> { OnBuyClick?.Invoke(curSkill); } );
			equipButton.onClick.AddListener(()	=> { OnEquipClick?.Invoke(curSkill); } );

			// Registering the clips under their own names lets Show and Hide play them by name.
			anim.AddClip(closeClip, closeClip.name);
			anim.AddClip(openClip, openClip.name);
		}

		private void InitLabels()
		{
			// nameLabel also marks that the four label lookups have already run.
			if(nameLabel != null)
				return;

			nameLabel	= nameLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
			descrLabel	= descrLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
			costLabel	= costLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
			equipLabel	= equipLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
		}

		/// <summary>
		/// isEquipped and skillCount hold the last drawn values, so a redraw happens only when one
		/// of them changes.
		/// </summary>
		private void Update()
		{
			if(curSkill != null)
			{
				if(curSkill.isEquipped != isEquipped)
					SetEquipLabel();

				if(curSkill.count != skillCount)
					SetButtons();
			}
		}

		private void SetEquipLabel()
		{
			equipLabel.Text = curSkill.isEquipped ? LocalizationManager.GetLocalizedValue("skillUnequipButton") : LocalizationManager.GetLocalizedValue("skillEquipButton");
			isEquipped		= curSkill.isEquipped;
		}

		private void SetButtons()
		{
			skillCount					= curSkill.count;
			// Buy is offered only when none are owned, and equip only when at least one is.
			buyButton.gameObject.SetActive(curSkill != null && curSkill.count == 0);
			equipButton.gameObject.SetActive(curSkill != null && curSkill.count != 0);
		}
		#endregion
	}
}
