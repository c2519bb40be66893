/*
 * Builds a scrollable upgrade tree for one character from three inputs: the static tree layout and
 * card requirements, the player's unlocked items for that character, and the player's virtual
 * goods. Each setter stores its input and calls RefreshView. RefreshView does nothing until all
 * three inputs are present, then rebuilds every unit and connector line under contentRoot and
 * keeps a single shared popup. Clicking a unit moves the popup beside it, and the popup's buttons
 * raise OnUpgradeClick or OnGetCharCardsClicked; dragging the content away closes it.
 * SetSelectedItem starts a per-frame scroll in Update that brings a unit into view and then opens
 * the popup on it.
 */
using Client.Game;
using Client.Lobby;
using Client.Lobby.Character;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.CharacterCustomization.CharacterUpgrade
{
    /// <summary>
    /// Carries the character and the tree unit's name when the popup's upgrade button is pressed.
    /// </summary>
    delegate void UpgradeCharacter(CharacterType characterType, string upgradeTag);

    class CharacterUpgradeScreen : MenuViewMonoBehaviour
    {
        /// <summary>
        /// Compared with a squared distance, so a value of 5 ends the scroll once the content is
        /// within about 2.24 units of its target.
        /// </summary>
        [SerializeField]
        float selectAnimFinishSensitivity = 5f;
        /// <summary>
        /// Added to the scroll speed once per second of play, so the lerp factor grows each frame
        /// and the scroll starts slow and speeds up.
        /// </summary>
        [SerializeField]
        float selectAnimAcceleration = 1f;

        public RectTransform contentRoot;
        public event UpgradeCharacter OnUpgradeClick;
        public event Action<CharacterType> OnGetCharCardsClicked;

        /// <summary>
        /// Last seen Version of each input; an input whose Version matches is skipped. Both start
        /// at 0, so a first input with Version 0 does not trigger a refresh.
        /// </summary>
        int vGoodsVer;
        int upgradeDataVer;

        VirtualGoodsInfo virtualGoods;
        CharacterUpgradeData charUpgradeData;
        CharacterUpgradeInfo characterUpgradeInfo;
        CharacterType characterType;
        UpgradeScreenPopup popup;

        [SerializeField]
        LevelObj levelObj;

        [SerializeField]
        Image avatar;

        [SerializeField]
        GameObject avatarNameObject;

        [SerializeField]
        GameObject upgradeObject;

        [SerializeField]
        ScrollRect scrollRect;

        Client.UI.ITextMeshProUGUIAdapter avatarName;
        Client.UI.ITextMeshProUGUIAdapter upgradeText;
        /// <summary>
        /// Position of contentRoot when the popup was opened; OnValueChanged measures drag distance
        /// from it.
        /// </summary>
        Vector2 scrollVal;
        bool isPopupOpen;
        bool canUpgrade;

        /// <summary>
        /// State for the scroll started by SetSelectedItem. The target is computed once on the
        /// first animation frame and cleared whenever the scroll finishes or is cancelled.
        /// </summary>
        bool selectAnimEnabled;
        bool contentRootTargetCalculated;
        Vector2 contentRootTargetPosition;
        UpgradeScreenUnit selectTargetUnit;
        float selectAnimSpeed;

        /// <summary>
        /// Only the first non-null info is kept and later calls are ignored, so the tree layout
        /// cannot be swapped once it is set.
        /// </summary>
        public void SetCharacterUpgradeInfo(CharacterUpgradeInfo info)
        {
            if (characterUpgradeInfo != null)
                return;
            characterUpgradeInfo = info;
            RefreshView();
        }

        /// <summary>
        /// Builds the tree depth-first, and a null name stands for the root items. For each item
        /// that depends on name, it creates a unit, colours it, links it to parent and recurses
        /// with that unit. The unlocked flag says whether the parent chain is unlocked. An item is
        /// selectable when the next upgrade is affordable, its parent chain is unlocked and the
        /// item itself is still locked.
        /// </summary>
        private void BuildLine(string name, bool unlocked, UpgradeScreenUnit parent)
        {
            List<string> items = GetDependentItems(name);
            for (int i = 0; i < items.Count; ++i)
            {
                string itemName = items[i];
                int line = 0, column = 0;
                // Items without coordinates for this character are placed at row 0, column 0.
                if (characterUpgradeInfo.upgradeItemCoords.ContainsKey(itemName) &&
                    characterUpgradeInfo.upgradeItemCoords[itemName].coords.ContainsKey(characterType))
                {
                    CharacterUpgradeInfo.UpgradeItemCoords coods = characterUpgradeInfo.upgradeItemCoords[itemName].coords[characterType];
                    line = coods.row;
                    column = coods.column;
                }

                UpgradeScreenUnit unit = CreateUnit(itemName, line, column);
                bool item_unlocked = charUpgradeData != null && charUpgradeData.unlockedItems.Contains(itemName);
                // Children count as reachable only if this item and every ancestor are unlocked.
                bool child_unlocked = unlocked && item_unlocked;
                unit.SetUnlocked(item_unlocked);

                unit.SetEquipped(item_unlocked);
                unit.SetSelected(canUpgrade && unlocked && !child_unlocked);
                unit.SetCustomizationItem(characterType, itemName, characterUpgradeInfo);
                if (parent != null)
                {
                    Color lineColor = Color.white;
                    // Links into selectable units use an orange tone, links into locked ones grey,
                    // and links into unlocked ones white.
                    if (unit.GetIsSelected())
                    {
                        lineColor = new Color32(254, 160, 32, 255);
                    }
                    else if (!unit.GetIsUnlocked())
                    {
                        lineColor = new Color32(128, 128, 128, 255);
                    }

                    if (unit.rect.anchoredPosition.y == parent.rect.anchoredPosition.y)
                    {
                        AddLine(parent.rect.anchoredPosition, unit.rect.anchoredPosition, lineColor);
                    }
                    else
                    {
                        // Draws an elbow: a vertical segment halfway between parent and unit, then
                        // a horizontal segment into the unit. Example: parent (100,-50) and unit
                        // (300,-150) give a vertical bar at x 200 from -150 to -50 and a
                        // horizontal bar from (200,-150) to (300,-150).
                        Vector2 basePoint = parent.rect.anchoredPosition;
                        basePoint.x += (unit.rect.anchoredPosition.x - parent.rect.anchoredPosition.x) * 0.5f;
                        Vector2 otherPoint = unit.rect.anchoredPosition;
                        otherPoint.x = basePoint.x;
                        // AddLine sizes by end minus start, so the lower point goes first to keep
                        // the height positive.
                        if (otherPoint.y < basePoint.y)
                        {
                            AddLine(otherPoint, basePoint, lineColor);
                        }
                        else
                        {
                            AddLine(basePoint, otherPoint, lineColor);
                        }
                        AddLine(otherPoint, unit.rect.anchoredPosition, lineColor);
                    }
                }

                BuildLine(itemName, child_unlocked, unit);
            }
        }

        /// <summary>
        /// Draws one axis-aligned bar 7 units thick, anchored at the top-left of contentRoot with a
        /// bottom-left pivot, so start is its corner. start must lie left of or below end, because
        /// the size is end minus start. As first sibling the bar draws under the units, and it
        /// ignores raycasts so it does not block unit clicks.
        /// </summary>
        private void AddLine(Vector2 start, Vector2 end, Color color)
        {
            Image image = new GameObject().AddComponent<Image>();
            image.raycastTarget = false;
            image.transform.SetParent(contentRoot);
            image.transform.SetAsFirstSibling();
            image.color = color;
            RectTransform imageRect = image.GetComponent<RectTransform>();
            imageRect.anchorMin = new Vector2(0f, 1f);
            imageRect.anchorMax = new Vector2(0f, 1f);
            imageRect.pivot = new Vector2(0f, 0f);
            imageRect.position = Vector3.zero;
            imageRect.localScale = Vector3.one;
            imageRect.anchoredPosition = start;
            if (start.x != end.x)
            {
                imageRect.sizeDelta = new Vector2(end.x - start.x, 7f);
            }
            else
            {
                imageRect.sizeDelta = new Vector2(7f, end.y - start.y);
            }
        }

        /// <summary>
        /// Scans the upgrade items that have requirements for the current character. With a null
        /// name it returns items with an empty requirement list, the tree roots. Otherwise it
        /// returns items whose requirement list names name.
        /// </summary>
        List<string> GetDependentItems(string name)
        {
            var ret = new List<string>();
            for (int i = 0; i < characterUpgradeInfo.upgradeItems.Count; ++i)
            {
                CharacterUpgradeInfo.UpgradeItemRequirements item = characterUpgradeInfo.upgradeItems[i];
                if (!item.requirements.ContainsKey(characterType))
                    continue;

                if (name == null)
                {
                    if (item.requirements[characterType].Count == 0)
                    {
                        ret.Add(item.name);
                    }
                }
                else
                {
                    foreach (string req in item.requirements[characterType])
                    {
                        if (req == name)
                        {
                            ret.Add(item.name);
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Names the unit's GameObject after the item, which lets SetSelectedItem find it with
        /// Find. contentRoot grows to cover the position returned by SetCoords and never shrinks
        /// here.
        /// </summary>
        UpgradeScreenUnit CreateUnit(string name, int lineIndex, int columnIndex)
        {
            UpgradeScreenUnit unit = Instantiate(Resources.Load<UpgradeScreenUnit>("Prefabs/UI/MainMenu/UpgradeTree/UpgradeTreeUnit"), contentRoot);
            unit.name = name;
            unit.onClicked = OnUnitClicked;
            Vector2 pos = unit.SetCoords(lineIndex, columnIndex);
            var size = contentRoot.sizeDelta;
            size.x = Mathf.Max(size.x, pos.x);
            size.y = Mathf.Max(size.y, pos.y);
            contentRoot.sizeDelta = size;
            return unit;
        }

        public void SetVirtualGoods(VirtualGoodsInfo vGoods)
        {
            if (vGoodsVer == vGoods.Version)
                return;

            virtualGoods = vGoods;
            vGoodsVer = vGoods.Version;
            RefreshView();
        }

        /// <summary>
        /// Reads data for the character already set; the overload below also switches the
        /// character.
        /// </summary>
        public void SetCharUpgradeData(CharactersUpgradeData data)
        {
            if (upgradeDataVer == data.Version)
                return;

            upgradeDataVer = data.Version;
            charUpgradeData = data.GetCharacterData(characterType);
            RefreshView();
        }

        /// <summary>
        /// Refreshes when either the version or the character changes.
        /// </summary>
        public void SetCharUpgradeData(CharacterType charType, CharactersUpgradeData data)
        {
            if (upgradeDataVer == data.Version && characterType == charType)
                return;

            upgradeDataVer = data.Version;
            characterType = charType;
            charUpgradeData = data.GetCharacterData(charType);
            RefreshView();
        }

        /// <summary>
        /// The popup is created before old children are removed so it can be spared. Then the tree
        /// is rebuilt, and the popup is raised to the top of the draw order and closed, because its
        /// unit was destroyed.
        /// </summary>
        public void RefreshView()
        {
            if (characterUpgradeInfo == null || virtualGoods == null || charUpgradeData == null)
                return;

            if (popup == null)
            {
                popup = Instantiate(Resources.Load<UpgradeScreenPopup>("Prefabs/UI/MainMenu/UpgradeTree/UpgradePopup"), contentRoot);
                popup.onClicked = OnUnitUpgrade;
                popup.onCancel = OnCancelPopup;
                popup.OnGetCardsClicked += () => OnGetCharCardsClicked?.Invoke(characterType);
                InitLabels();
            }

            contentRoot.sizeDelta = new Vector2(400, 400);

            for (int i = contentRoot.transform.childCount - 1; i >= 0; --i)
            {
                if (contentRoot.transform.GetChild(i).transform != popup.transform)
                    Destroy(contentRoot.transform.GetChild(i).gameObject);
            }

            int unlockedItemsCount = charUpgradeData.unlockedItems.Count;
            // The card count is the virtual good named Character followed by the character's
            // numeric enum value.
            VirtualGoodInfo vGood = virtualGoods.GetVirtualGoodInfo("Character" + (int)characterType);
            var reqList = characterUpgradeInfo.characterLevelMap[characterType].requirements;
            // The next upgrade costs reqList at the unlocked count. Example: 2 unlocked items,
            // requirements 1, 3, 5, 8 and 5 cards give 5 >= 5, so canUpgrade is true. With every
            // level reached there is no next cost and it is false.
            canUpgrade = unlockedItemsCount < reqList.Count && vGood.possessionAmount >= reqList[unlockedItemsCount];

            // Root items are only selectable once at least one item is unlocked.
            BuildLine(null, unlockedItemsCount > 0, null);

            popup.transform.SetAsLastSibling();
            ClosePopup();

            //捐丌捐丌捐丌捐丌捐丌捐丌捐丌捐丌捐丌
            //捐丌 Character Avatar       捐丌
            //捐丌 Character Name         捐丌
            //捐丌 Available Upgrades     捐丌
            //捐丌 Req 誌誌誌> Cards       捐丌
            //捐丌捐姑捐丌捐丌捐丌捐丌捐丌捐丌捐丌捐丌捐丌

            avatar.sprite = Resources.Load<Sprite>("UI/Characters/" + characterType);
            avatarName.Text = LocalizationManager.GetLocalizedValue("charName" + characterType);
            levelObj.SetCharacter(characterType, unlockedItemsCount);
            // Past the last requirement, the level widget gets its maxed state with zero counts.
            if (unlockedItemsCount < reqList.Count)
            {
                levelObj.SetCards(vGood.possessionAmount, reqList[unlockedItemsCount], false);
            }
            else
            {
                levelObj.SetCards(0, 0, true);
            }

            upgradeObject.SetActive(canUpgrade && unlockedItemsCount > 0);
            if (canUpgrade && unlockedItemsCount > 0)
            {
                // Counts how many further upgrades the cards cover, stopping when the remaining
                // cards are fewer than the next requirement. Example: 10 cards, requirements 3, 4, 5
                // give 10 to 7 to 3, then stop, so the count is 2.
                int newCardsValue = vGood.possessionAmount;
                int i = unlockedItemsCount;
                while (i < reqList.Count)
                {
                    if (newCardsValue < reqList[i])
                        break;

                    newCardsValue -= reqList[i];
                    i++;
                }

                int delta = i - unlockedItemsCount;
                upgradeText.Text = LocalizationManager.GetFormat("UpgradeTreeSkillPoints", delta);
            }
        }

        /// <summary>
        /// Each show resets both scrollbars, the vertical to 1 and the horizontal to 0.
        /// </summary>
        public override void Show()
        {
            base.Show();
            scrollRect.verticalScrollbar.value = 1;
            scrollRect.horizontalScrollbar.value = 0;
        }

        /// <summary>
        /// Looks the unit up by GameObject name and starts the scroll toward it; a missing name
        /// does nothing. ScrollRect is disabled so that user drags cannot fight the animation.
        /// </summary>
        public void SetSelectedItem(string itemName)
        {
            Transform t = contentRoot.Find(itemName);
            UpgradeScreenUnit unit = null;
            if (t == null)
                return;

            unit = t.GetComponent<UpgradeScreenUnit>();
            if (unit == null)
                return;

            selectAnimEnabled = true;
            selectTargetUnit = unit;
            selectAnimSpeed = 0;
            scrollRect.enabled = false;
        }

        public override void Hide()
        {
            base.Hide();
            selectAnimEnabled = false;
            contentRootTargetCalculated = false;
            ClosePopup();
        }

        /// <summary>
        /// Runs on first popup creation; the avatarName check stops it from fetching the labels
        /// again.
        /// </summary>
        void InitLabels()
        {
            if (avatarName != null)
                return;

            avatarName = avatarNameObject.GetComponent<Client.UI.ITextMeshProUGUIAdapter>();
            upgradeText = upgradeObject.GetComponentInChildren<Client.UI.ITextMeshProUGUIAdapter>();
        }

        /// <summary>
        /// Ignores the scroll value and compares contentRoot with its position when the popup
        /// opened, closing the popup after a move of more than 10 units. The check is skipped
        /// during the select scroll, which moves the content on purpose.
        /// </summary>
        void OnValueChanged(Vector2 val)
        {
            if (selectAnimEnabled == false && isPopupOpen)
            {
                var value = contentRoot.anchoredPosition - scrollVal;
                if (value.magnitude > 10)
                {
                    ClosePopup();
                }
            }
        }

        /// <summary>
        /// The lambda reads characterType when invoked, so it follows later character switches.
        /// </summary>
        private void Awake()
        {
            scrollRect.onValueChanged.AddListener(OnValueChanged);
            levelObj.OnGetCardsClicked += () => OnGetCharCardsClicked?.Invoke(characterType);
        }

        /// <summary>
        /// Moves the popup far outside the view instead of deactivating it, ends any select scroll
        /// and restores user scrolling. It also works before the popup exists.
        /// </summary>
        void ClosePopup()
        {
            if (popup != null)
                popup.SetPosition(-9999, -9999);
            isPopupOpen = false;

            selectAnimEnabled = false;
            contentRootTargetCalculated = false;
            scrollRect.enabled = true;
        }

        /// <summary>
        /// Records the baseline that lets a later drag close the popup.
        /// </summary>
        void OnUnitClicked(UpgradeScreenUnit unit)
        {
            popup.SetTargetPosition(unit.GetComponent<RectTransform>().anchoredPosition);
            popup.SetUnit(unit, characterUpgradeInfo);
            scrollVal = contentRoot.anchoredPosition;
            isPopupOpen = true;
        }

        void OnUnitUpgrade(UpgradeScreenUnit unit)
        {
            OnUpgradeClick?.Invoke(unit.charType, unit.unitName);
        }

        void OnCancelPopup()
        {
            ClosePopup();
        }

        private void Update()
        {
            UpdateSelectAnim();
        }

        /// <summary>
        /// Waits while animInfo.animation is playing. The target offset puts the unit at the view's
        /// xMax and yMin edges, clamped to the scrollable range. Example: xMax 400, unit x 1000,
        /// content 1500 and view 800 wide give -600, inside [-700, 0]. yMin -300, unit y -900,
        /// content 1000 and view 600 high give 600, which is clamped to 400.
        /// </summary>
        void UpdateSelectAnim()
        {
            if (selectAnimEnabled == false || animInfo.animation.isPlaying)
                return;

            if (contentRootTargetCalculated == false)
            {
                if (selectTargetUnit == null)
                {
                    selectAnimEnabled = false;
                    return;
                }

                Vector2 anchoredPosition = selectTargetUnit.transform.GetRectTransform().anchoredPosition;
                Rect scrollRect_Rect = this.scrollRect.transform.GetRectTransform().rect;
                contentRootTargetPosition = new Vector2(scrollRect_Rect.xMax - anchoredPosition.x, scrollRect_Rect.yMin - anchoredPosition.y);
                contentRootTargetPosition.x = Mathf.Clamp(contentRootTargetPosition.x,
                    Mathf.Min(0, -(contentRoot.rect.width - scrollRect_Rect.width)), 0);
                contentRootTargetPosition.y = Mathf.Clamp(contentRootTargetPosition.y,
                    0, Mathf.Max(0, contentRoot.rect.height - scrollRect_Rect.height));
                contentRootTargetCalculated = true;
            }

            selectAnimSpeed += Time.deltaTime * selectAnimAcceleration;
            contentRoot.anchoredPosition = Vector2.Lerp(contentRoot.anchoredPosition, contentRootTargetPosition, Time.deltaTime * selectAnimSpeed);
            // On arrival the content snaps exactly to the target, the popup opens on the unit, and
            // scrolling is handed back to the user.
            if (contentRoot.anchoredPosition.SqrDistance(contentRootTargetPosition) <= selectAnimFinishSensitivity)
            {
                contentRoot.anchoredPosition = contentRootTargetPosition;
                if (selectTargetUnit != null)
                {
                    OnUnitClicked(selectTargetUnit);
                }

                contentRootTargetCalculated = false;
                selectAnimEnabled = false;
                scrollRect.enabled = true;
            }
        }
    }
}
