/*
 * Shows one resource amount as text, fetching the label adapter on the first SetAmount and reusing
 * it afterwards.
 */
using Client.UI;
using UnityEngine;

namespace Client.MainMenu.UI
{
    internal class MatchResourceItem : MonoBehaviour
    {
        [SerializeField] private GameObject amountLabelObj;

        private ITextMeshProUGUIAdapter amountLabel;
        
        internal void SetAmount(int amount)
        {
            InitLabels();
            amountLabel.Text = amount.ToString();
        }
        
        private void InitLabels()
        {
            if (amountLabel != null)
                return;

            amountLabel = amountLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
        }
    }
}
