/*
 * Shows one VIP item as a card with name, icon, owned count, duration text, cost, and use and buy
 * buttons, raising BuyClicked or UseClicked on clicks. Initialize can be called repeatedly: the
 * first call looks up the labels and wires the buttons, and each setter rewrites its label only
 * when the value differs from the stored one. The use button slides in or out by animation when
 * the owned count crosses zero, and OnEnable jumps those animations to their ends.
 */
using Client.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.VIPItems
{
    public class VIPItemObject : MonoBehaviour
    {
        [SerializeField] private GameObject nameLabelObj;
        [SerializeField] private GameObject countLabelObj;
        [SerializeField] private GameObject descriptionLabelObj;
        [SerializeField] private GameObject costLabelObj;
        [SerializeField] private VIPItemIconLoader iconLoader;
        [SerializeField] private Button useButton;
        [SerializeField] private Button buyButton;

        [SerializeField] private AnimationInfo useButtonObjAnimInfo;
        [SerializeField] private Animation itemDecreaseAnim;

        public event EventHandler<EventArgs> BuyClicked;
        public event EventHandler<EventArgs> UseClicked;

        /// <summary>
        /// It starts null, so the first SetName always runs even with an empty name.
        /// </summary>
        public string CurrentItemName { get; private set; }

        private ITextMeshProUGUIAdapter nameLabel;
        private ITextMeshProUGUIAdapter countLabel;
        private ITextMeshProUGUIAdapter descriptionLabel;
        private ITextMeshProUGUIAdapter costLabel;

        private bool useButtonEnabled;
        private bool inited;

        private int possessionAmount;
        private TimeSpan itemTime;

        public void Initialize(string name, int cost, int possessionAmount, TimeSpan itemTime)
        {
            // Lookups and listeners are set up only once, so repeated calls do not add duplicate
            // click handlers.
            if (!inited)
            {
                Init();
            }
            SetName(name);
            SetCost(cost);
            SetPossessionAmount(possessionAmount);
            SetItemTime(itemTime);
        }

        public void PlayItemUsed()
        {
            itemDecreaseAnim.Stop();
            // Stopping first restarts the decrease animation from the beginning when uses come in
            // quick succession.
            itemDecreaseAnim.Play();
        }

        private void SetName(string name)
        {
            // An unchanged name skips the localization lookup and the icon reload.
            if (name.Equals(CurrentItemName)) return;
            nameLabel.Text = LocalizationManager.GetLocalizedValue("VIPItemName-" + name);
            iconLoader.LoadIcon(name);
            CurrentItemName = name;
        }

        /// <summary>
        /// It starts at -1 so the first real cost is always written to the label.
        /// </summary>
        private int cost = -1;
        private void SetCost(int cost)
        {
            if (cost == this.cost) return;
            costLabel.Text = cost.ToString();
            this.cost = cost;
        }

        private void SetPossessionAmount(int amount)
        {
            // The stored amount starts at 0, so a first call with 0 leaves the count label and use
            // button unchanged.
            if (possessionAmount == amount) return;
            countLabel.Text = amount.ToString();
            // The use button is shown only when at least one item is owned.
            SetUseButtonEnabled(amount > 0);
            possessionAmount = amount;
        }

        private void SetItemTime(TimeSpan time)
        {
            // The stored duration starts at zero, so a first zero duration leaves the description
            // unchanged.
            if (itemTime == time) return;
            // GetNextWordForm on the day count picks the numbered description key, so the text can
            // vary with the number of days.
            int wordForm = time.Days.GetNextWordForm();
            descriptionLabel.Text = LocalizationManager.GetFormat($"VIPItemsDescForm{wordForm}", time.Days.ToString());
            itemTime = time;
        }

        private void Init()
        {
            nameLabel = nameLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            countLabel = countLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            descriptionLabel = descriptionLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            costLabel = costLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            buyButton.onClick.AddListener(() => BuyClicked?.Invoke(this, new EventArgs()));
            useButton.onClick.AddListener(() => UseClicked?.Invoke(this, new EventArgs()));
            inited = true;
        }

        private void SetUseButtonEnabled(bool enabled)
        {
            // The show or hide animation plays only on a real change; the flag starts false,
            // matching a hidden button.
            if (enabled == useButtonEnabled) return;
            useButtonEnabled = enabled;
            string animName = enabled ? useButtonObjAnimInfo.showAnimName : useButtonObjAnimInfo.hideAnimName;
            useButtonObjAnimInfo.animation.Play(animName);
        }

        /// <summary>
        /// Each clip's time is moved to its end, so an object re-enabled mid-animation shows a
        /// finished state.
        /// </summary>
        private void OnEnable()
        {
            itemDecreaseAnim[itemDecreaseAnim.clip.name].normalizedTime = 1.0f;
            useButtonObjAnimInfo.animation[useButtonObjAnimInfo.showAnimName].normalizedTime = 1.0f;
            useButtonObjAnimInfo.animation[useButtonObjAnimInfo.hideAnimName].normalizedTime = 1.0f;
        }
    }
}
