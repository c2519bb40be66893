/*
 * Shows one reward entry: an icon fetched through DownloadableIcon from "UI/RewardIcons/" plus the
 * item name, and the amount as text.
 */
using GameClient.UI.MainMenu;
using Client.UI;
using UnityEngine;

namespace Client.MainMenu.UI.QuestCampaign
{
    public class RewardItemView: MonoBehaviour
    {
        #pragma warning disable 0649
        [SerializeField]
        private DownloadableIcon icon;
        
        [SerializeField]
        private GameObject amountLabelObj;
        #pragma warning restore 0649

        private ITextMeshProUGUIAdapter amountLabel;

        private const string iconsPath = "UI/RewardIcons/";

        /// <summary>
        /// The amount is printed as is, with no formatting.
        /// </summary>
        public void SetItem(string name, int amount)
        {
            InitLabel();

            icon.DownloadIcon(iconsPath + name);
            amountLabel.Text = amount.ToString();
        }

        /// <summary>
        /// Looks up the label component once, on first use.
        /// </summary>
        private void InitLabel()
        {
            if (amountLabel != null)
            {
                return;
            }

            amountLabel = amountLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
        }
    }
}
