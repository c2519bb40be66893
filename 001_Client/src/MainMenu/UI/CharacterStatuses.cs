/*
 * Coordinates the character cards, one per CharacterType, with each card's slot given by the
 * enum's integer value. Match data from SetCharactersData goes straight to each card. Upgrade
 * info, virtual goods and upgrade data are cached and pushed only once all three are present. Card
 * clicks are raised again with the card's CharacterType, and the selection is kept in
 * selectedCharIndex and passed on to the 3D view. Show and Hide only record intent: Update shows
 * the panel when the camera is also looking at its target, and a mouse press outside every card
 * clears the selection.
 */
using System;
using Client.Game;
using Client.Lobby;
using Client.Lobby.Character;
using Client.MainMenu.CustomizationItems3d;
using Client.Network.Lobby;
using UnityEngine;

namespace Client.MainMenu.UI
{
    internal class CharacterStatuses : MenuViewMonoBehaviour
    {
        /// <summary>
        /// Slot i must hold the card for (CharacterType)i, since the casts in InitEvents,
        /// ApplyCharUpgradeInfo and SelectCharacter turn indices into types.
        /// </summary>
        [SerializeField] [Header("0 - BigGuy,1 - SpecialForce,2 - scout")]
        private CharacterStatus[] statusObjects = new CharacterStatus[Enum.GetValues(typeof(CharacterType)).Length];

        private CustomizationItems3d.CustomizationItems3d view3d;
        private CharacterData[] characterData;
        private CharacterUpgradeInfo upgradeInfo;
        private VirtualGoodsInfo vGoodsInfo;
        private CharactersUpgradeData upgradeData;
        private int vGoodsInfoVer;
        private int upgradeDataVer;
        /// <summary>
        /// -1 means no card is selected.
        /// </summary>
        private int selectedCharIndex = -1;
        private bool isCamLookingForTarget;
        private bool mustBeEnabled;

        public event Action<CharacterType> OnGetRewardClick;
        public event Action<CharacterType> OnFastTravelClick;
        public event Action<CharacterType> OnEnergySliderClick;
        public event Action<CharacterType> OnToCustomizationClick;
        public event Action<CharacterType> OnUnlockCharacterClick;
        public event Action<CharacterType> OnGetCharCardsClick;
        
        /// <summary>
        /// The same array reference or null is ignored, so new contents are pushed only when a new
        /// array is passed. Entry i goes to card i, so the array may not be longer than
        /// statusObjects; null entries and null cards are skipped.
        /// </summary>
        public CharacterStatuses SetCharactersData(CharacterData[] characterData)
        {
            if (this.characterData == characterData || characterData == null)
                return this;

            this.characterData = characterData;

            for (int i = 0; i < characterData.Length; i++)
            {
                var pdItem = characterData[i];
                var statObj = statusObjects[i];
                if (pdItem == null || statObj == null)
                    continue;

                statObj
                    .SetReturnTime(pdItem.moveFinishTime)
                    .SetAnomaliesAmount(pdItem.anomaliesAmount)
                    .SetPartsAmount(pdItem.partsAmount)
                    .SetEnergy(pdItem.energy, pdItem.GetEnergyRestoredTime())
                    .SetReturnTime(pdItem.moveFinishTime)
                    .ApplyConfig();
            }

            return this;
        }

        /// <summary>
        /// Stored without a version check; it reaches the cards only once goods info and upgrade
        /// data have also arrived.
        /// </summary>
        public CharacterStatuses SetCharactersUpgradeInfo(CharacterUpgradeInfo upgradeInfo)
        {
            this.upgradeInfo = upgradeInfo;
            ApplyCharUpgradeInfo();
            return this;
        }

        /// <summary>
        /// Skipped when the same object arrives with the same Version; a new object, or the same
        /// object with a new Version, reapplies every card.
        /// </summary>
        public CharacterStatuses SetVirtualGoodsInfo(VirtualGoodsInfo vGoods)
        {
            if (vGoods == null || (vGoodsInfoVer == vGoods.Version && vGoodsInfo == vGoods))
                return this;

            vGoodsInfo = vGoods;
            vGoodsInfoVer = vGoodsInfo.Version;
            ApplyCharUpgradeInfo();
            return this;
        }

        public CharacterStatuses SetCharactersUpgradeData(CharactersUpgradeData data)
        {
            if (data == null || (upgradeDataVer == data.Version && upgradeData == data))
                return this;

            upgradeData = data;
            upgradeDataVer = upgradeData.Version;
            ApplyCharUpgradeInfo();
            return this;
        }

        /// <summary>
        /// Needs all three inputs; until then it returns, and whichever setter completes the set
        /// triggers the pass.
        /// </summary>
        private void ApplyCharUpgradeInfo()
        {
            if (vGoodsInfo == null || upgradeData == null || upgradeInfo == null)
                return;

            for (int i = 0; i < statusObjects.Length; i++)
            {
                var statObj = statusObjects[i];
                if (statObj == null)
                    continue;
                
                var cType = (CharacterType)i;
                var cUpgradeData = upgradeData.GetCharacterData(cType);
                // A character counts as received once it has at least one unlocked item, and its
                // level equals that count. Example: two unlocked items give level 2, and the need
                // is read from requirements[2].
                var received = cUpgradeData.unlockedItems.Count > 0;
                var level = cUpgradeData.unlockedItems.Count;
                // The card count is the possession amount of the virtual good named "Character"
                // followed by the index.
                var itemName = $"Character{i}";
                VirtualGoodInfo vgInfo = vGoodsInfo.GetVirtualGoodInfo(itemName);
                var requirements = upgradeInfo.characterLevelMap[cType].requirements;
                // Cards needed for the next level. Past the last requirement there is none: no
                // count of cards reaches int.MaxValue, and the card hides its count for it.
                var unlockableAmount = level >= requirements.Count ? int.MaxValue : requirements[level];
                statObj
                    .SetCharacterReceived(received)
                    .SetCardsAmount(vgInfo.possessionAmount, unlockableAmount)
                    .SetSkillInfo(upgradeInfo, upgradeData.GetCharacterData(cType), vGoodsInfo)
                    .SetLevel(level)
                    .ApplyConfig();
            }
        }

        public void SetCustomizationItemsView(CustomizationItems3d.CustomizationItems3d view)
        {
            view3d = view;
        }

        public void SetCamLookingAtTarget(bool val)
        {
            isCamLookingForTarget = val;
        }

        /// <summary>
        /// Only records that the panel should be on; UpdateVisibility calls the base Show.
        /// </summary>
        public override void Show()
        {
            mustBeEnabled = true;
        }

        public override void Hide()
        {
            mustBeEnabled = false;
        }

        /// <summary>
        /// SelectCharacter(-1) sends the 3D view a one-element array holding the cast index; the
        /// empty array sent here replaces it.
        /// </summary>
        public void UnselectCharacter()
        {
            SelectCharacter(-1);
            if (view3d != null)
                view3d.SetSelectedCharacters(new CharacterType[0]);
        }

        private void Awake()
        {
            InitEvents();
        }

        private void InitEvents()
        {
            for (int i = 0; i < statusObjects.Length; i++)
            {
                if (statusObjects[i] == null)
                    continue;

                var cType = (CharacterType)i;

                statusObjects[i].OnTakeRewardClick += () => { OnGetRewardClick.Invoke(cType); };
                statusObjects[i].OnReturnInstantlyClick += () => { OnFastTravelClick?.Invoke(cType); };
                statusObjects[i].OnResetEnergyClick += () => { OnEnergySliderClick?.Invoke(cType); };
                statusObjects[i].OnToCustomizationClick += () => { OnToCustomizationClick?.Invoke(cType); };
                statusObjects[i].OnUnlockClick += () => { OnUnlockCharacterClick?.Invoke(cType); };
                statusObjects[i].OnGetCharCardsClick += () => { OnGetCharCardsClick?.Invoke(cType); };
                // A click on the card that is already selected opens customization; a click on any
                // other card selects it.
                statusObjects[i].OnSelectClick += () =>
                {
                    if ((int)cType == selectedCharIndex)
                        OnToCustomizationClick?.Invoke(cType);
                    else
                    {
                        SelectCharacter((int)cType);
                        view3d.SetSelectedCharacters(new[] { cType });
                    }
                };
            }
        }

        private void Update()
        {
            UpdateVisibility();
            UpdateUnselect();
        }

        /// <summary>
        /// Calls the base Show or Hide only when the wanted state differs from IsVisible, so each
        /// animation plays once per change; hiding also clears the selection.
        /// </summary>
        private void UpdateVisibility()
        {
            bool isNeedShow = isCamLookingForTarget && mustBeEnabled;

            if (IsVisible == isNeedShow)
                return;

            if (isNeedShow)
                base.Show();
            else
            {
                base.Hide();
                UnselectCharacter();
            }
        }

        private void UpdateUnselect()
        {
            // Only a left mouse press while a card is selected is checked.
            if (selectedCharIndex == -1 || !Input.GetMouseButtonDown(0))
                return;

            var canvas = GetComponentInParent<Canvas>();
            var mousePos = Input.mousePosition;

            for (int i = 0; i < statusObjects.Length; i++)
            {
                if (statusObjects[i] == null)
                    continue;

                // A card's area is its pivot converted to screen space, stretched by rect.xMax and
                // rect.yMax times the canvas scale factor on each side; without a canvas the
                // camera is null and the scale is 1.
                var rectT = (RectTransform)statusObjects[i].transform;
                var pos = RectTransformUtility.WorldToScreenPoint(canvas == null ? null : canvas.worldCamera,
                    rectT.position);
                var scaleFactor = canvas == null ? 1f : canvas.scaleFactor;
                var width = rectT.rect.xMax * scaleFactor;
                var height = rectT.rect.yMax * scaleFactor;
                var underMouse = false;

                if (mousePos.x > pos.x - width && mousePos.x < pos.x + width && mousePos.y > pos.y - height &&
                    mousePos.y < pos.y + height)
                    underMouse = true;

                // A press over any card keeps the selection; only a press outside all of them
                // unselects.
                if (underMouse)
                    return;
            }

            UnselectCharacter();
        }

        /// <summary>
        /// Every card is refreshed with only the card at index selected, so -1 clears them all.
        /// </summary>
        private void SelectCharacter(int index)
        {
            selectedCharIndex = index;
            for (int i = 0; i < statusObjects.Length; i++)
            {
                if (statusObjects[i] == null)
                    continue;

                statusObjects[i]
                    .SetSelected(i == index)
                    .ApplyConfig();
            }

            if (view3d != null)
                view3d.SetSelectedCharacters(new[] { (CharacterType)index });
        }
    }
}
