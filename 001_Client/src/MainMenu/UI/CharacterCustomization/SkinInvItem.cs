/*
 * Skin variant of the inventory button that accepts only SkinItemData. It runs the base item
 * setup, fetches the name label adapter on first use, writes the localized specialization name and
 * resets the skill slot preview.
 */
using Client.Lobby.CharCustomization;
using Client.UI;
using UnityEngine;

namespace Client.MainMenu.UI.CharacterCustomization
{
    internal class SkinInvItem : CustomizationInvItem
    {
        [SerializeField]
        private GameObject nameLabelObj;

        [SerializeField]
        private SkillSlots slotsPreview;

        private ITextMeshProUGUIAdapter nameLabel;

        public override void SetItem(ItemData value)
        {
            // Any other type, including null, is rejected here before base.SetItem, so the
            // previously stored item and its visuals stay unchanged.
            if (!(value is SkinItemData))
            {
                Debug.LogWarning("Value isn't SkinItemData!");
                return;
            }
            base.SetItem(value);

            InitLabels();

            var skinItemData = (SkinItemData)value;
            nameLabel.Text = LocalizationManager.GetLocalizedValue("specialization" + skinItemData.specializationName);

            slotsPreview.Clear();
            slotsPreview.RebuildLayout();
        }

        private void InitLabels()
        {
            // The adapter is looked up once and the cached reference is reused on later calls.
            if (nameLabel != null)
                return;
            nameLabel = nameLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
        }
    }
}
