/*
 * One clickable entry in a resource's source list. SetSource stores the source, shows a localized
 * name chosen by a switch on the source value, and loads an icon named after it. A button click
 * raises OnClick with the stored source.
 */
using static Client.MonoBehaviours.Settings;
using Client.UI;
using System;
using UnityEngine;
using UnityEngine.UI;


namespace Client.MainMenu.UI.Craft
{
    class ResourceSourceObj : MonoBehaviour
    {
        [SerializeField]
        private GameObject nameLabelObj;
        [SerializeField]
        private Image image;
        [SerializeField]
        private Button button;
        /// <summary>
        /// Icons are loaded from Unity Resources under this folder.
        /// </summary>
        private const string iconsPath = "UI/ResSources/";
        private ITextMeshProUGUIAdapter nameLabel;
        private ResourceSourceSettings.Source source;

        public event Action<ResourceSourceSettings.Source> OnClick;



        public void SetSource(ResourceSourceSettings.Source source)
        {
            this.source = source;
            if (nameLabel == null)
                nameLabel = nameLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            string name;
            // Westpoint, Rockport, Season1 and Craft each map to a fixed localization key. Any
            // other source value gets an empty name.
            switch (source)
            {
                case ResourceSourceSettings.Source.Westpoint: name = LocalizationManager.GetLocalizedValue("location_1"); break;
                case ResourceSourceSettings.Source.Rockport: name = LocalizationManager.GetLocalizedValue("location_2"); break;
                case ResourceSourceSettings.Source.Season1: name = LocalizationManager.GetLocalizedValue("season_name"); break;
                case ResourceSourceSettings.Source.Craft: name = LocalizationManager.GetLocalizedValue("buttonsGroupCraft"); break;
                default: name = string.Empty; break;
            }
            nameLabel.Text = name;
            // The icon path is the folder plus the enum name. For example, Rockport loads
            // UI/ResSources/Rockport.
            image.sprite = Resources.Load<Sprite>(iconsPath + source.ToString());
        }

        private void Awake()
        {
            // The click reports the last source given to SetSource. It is the default value if
            // SetSource was never called.
            button.onClick.AddListener(() =>
            {
                if (OnClick != null)
                    OnClick(source);
            });
        }
    }
}
