using Client.Game.Items;
using UnityEngine;
using UnityEngine.UI;

namespace Client.UI.Concealers.Builders
{
    /// <summary>
    /// One "picked up" line: the item's icon, name in its rarity colour and quantity, shown for
    /// showTime seconds.
    /// </summary>
    internal class PickUpMessageObject : MonoBehaviour
    {
        internal class MessageParams
        {
            public string name;
            public int quantity;
            public Rarity rarity;
        }

        [SerializeField] private Image icon;
        [SerializeField] private float showTime = 2.0f;

        public void Show(MessageParams messageParams)
        {
            icon.sprite = RuntimeAtlases.GetSprite(AtlasName.PickUpIcons, messageParams.name);
            var label = transform.FindChildComponent<ITextMeshProUGUIAdapter>("Text");
            label.Text = LocalizationManager.GetLocalizedValue("lootItemName" + messageParams.name) + " x" + messageParams.quantity;
            label.Color = RarityColor.Get(messageParams.rarity);
            Destroy(gameObject, showTime);
        }
    }
}
