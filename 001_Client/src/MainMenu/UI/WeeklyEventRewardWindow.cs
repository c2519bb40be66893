/*
 * Shows a weekly tournament result: the player's place out of all participants and a horizontal
 * row of reward cards. Init clears the old cards and clones the content's first child as a
 * template for each reward; every card it makes is queued in a ShowAnimController. Show fades in
 * the light image and starts that controller, which reveals the cards from the middle outward, one
 * pair per step. Update must be called each frame to move the reveal on, and a click on the window
 * raises OnButtonClick.
 */
using System;
using System.Collections.Generic;
using Client.Lobby;
using Client.UI;
using GameClient.UI.MainMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
    public class WeeklyEventRewardWindow : MenuView
    {
        /// <summary>
        /// имени иконок соответствует name виртуальной валюты
        /// </summary>
        private const string rewardIconsPath = "UI/RewardIcons/";

        private ITextMeshProUGUIAdapter positionLabel;
        private ITextMeshProUGUIAdapter totalCountLabel;
        private ITextMeshProUGUIAdapter buttonLabel;
        private Image lightImage;
        private RectTransform content;
        private ScrollRect scrollRect;
        private HorizontalLayout layout;
        public event Action OnButtonClick;

        private RewardElement rewardElementPrefab;
        private ShowAnimController showAnimator = new ShowAnimController();

        /// <summary>
        /// These pass through to the reveal controller, so changes apply to the next Show.
        /// </summary>
        public float CardShowTime { get => showAnimator.CardShowTime; set => showAnimator.CardShowTime = value; }
        public float TimeBeforeStart { get => showAnimator.TimeBeforeStart; set => showAnimator.TimeBeforeStart = value; }
        public float TimeBetweenAnims { get => showAnimator.TimeBetweenAnims; set => showAnimator.TimeBetweenAnims = value; }

        public WeeklyEventRewardWindow(Transform canvas) : base(canvas, "Prefabs/UI/MainMenu/WeeklyEventRewardWindow")
        {
            positionLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("PositionText");
            totalCountLabel = positionLabel.GameObject.FindChildComponent<ITextMeshProUGUIAdapter>("TotalCountText");
            buttonLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("ButtonImg/Text");
            lightImage = Transform.FindChildComponent<Image>("Light");

            content = Transform.FindChildComponent<RectTransform>("ContentBg/ViewPort/Content");
            // The content's first child is kept as the card template; Clear never destroys it, and
            // every card is a copy of it.
            rewardElementPrefab = new RewardElement(content.GetChild(0));
            layout = content.GetComponent<HorizontalLayout>();
            scrollRect = Transform.FindChildComponent<ScrollRect>("ContentBg/ViewPort");

            ShowAnimName = "ShowMenuAlpha";

            Transform.GetComponent<Button>().onClick.AddListener(() => OnButtonClick?.Invoke());

        }

        public void Init(int place, int participantsCount, TournamentRewardInfo reward)
        {
            Clear();

            positionLabel.Text = place.ToString();
            totalCountLabel.Text = "/" + participantsCount.ToString();
            // Each label's rect is resized to the width of its new text.
            positionLabel.RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, positionLabel.GetSize().x);
            totalCountLabel.RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, totalCountLabel.GetSize().x);

            // Currencies are added first, then other goods, then experience and battle tokens; a
            // null array or a quantity of 0 adds no card. This order is the card order that the
            // reveal works from.
            Action<RewardInfo.VirtualGood[]> fillTabFrom = delegate (RewardInfo.VirtualGood[] vGoods)
            {
                if (vGoods == null) return;

                for (int i = 0; i < vGoods.Length; ++i)
                {
                    RewardInfo.VirtualGood vGood = vGoods[i];

                    if (vGood.quantity == 0) continue;

                    PlaceReward(vGood);
                }
            };

            fillTabFrom(reward.reward.currencies);
            fillTabFrom(reward.reward.VGoods);

            if (reward.reward.experience > 0) PlaceRewardItem("Experience", "ExperienceDescr", reward.reward.experience);
            if (reward.reward.battleTokens > 0) PlaceRewardItem("BattleToken", "BattleTokenDescr", reward.reward.battleTokens);

            layout.Rebuild();
            buttonLabel.Text = LocalizationManager.GetLocalizedValue("goBack");
            // The scroll starts centred, where the reveal begins with the middle card.
            scrollRect.horizontalNormalizedPosition = 0.5f;
        }

        public override void Show()
        {
            base.Show();

            // The first call snaps the light to transparent at once; the second fades it in over
            // TimeBeforeStart, the same delay that comes before the first card is shown.
            lightImage.CrossFadeAlpha(0, 0, false);
            lightImage.CrossFadeAlpha(1, TimeBeforeStart, false);
            showAnimator.PlayShowAnim();
        }

        public void Update() => showAnimator.Update();

        private void PlaceReward(RewardInfo.VirtualGood vGood) => PlaceRewardItem(vGood.name, vGood.name, (int)vGood.quantity);

        private void PlaceRewardItem(string name, string description, int quantity)
        {
            RewardElement newElement = rewardElementPrefab.Clone();
            newElement.transform.gameObject.SetActive(true);

            newElement.countLabel.Text = "x" + quantity;
            // An empty name leaves both labels blank; otherwise the keys are built by prefix, so
            // Experience gives vGoodNameExperience and vGoodDescrExperienceDescr.
            newElement.nameLabel.Text = name.Length == 0 ? "" : LocalizationManager.GetLocalizedValue("vGoodName" + name);
            newElement.descrLabel.Text = name.Length == 0 ? "" : LocalizationManager.GetLocalizedValue("vGoodDescr" + description);
            newElement.image.DownloadIcon(rewardIconsPath + name);

            showAnimator.AddElement(newElement);
        }

        private void Clear()
        {
            // Destroy takes effect at the end of the frame, so childCount and the indices stay
            // valid while this loop runs.
            for (int childId = 0; childId < content.childCount; ++childId)
            {
                var child = content.GetChild(childId);
                if (child != rewardElementPrefab.transform)
                {
                    child.gameObject.SetActive(false);

                    //этого можно было не делать, т.к. мы выключаем этот элемент
                    UnityEngine.Object.Destroy(child.gameObject);
                }
            }

            showAnimator.ClearElements();
        }

        private class RewardElement
        {
            public RectTransform transform;
            public ITextMeshProUGUIAdapter countLabel;
            public ITextMeshProUGUIAdapter nameLabel;
            public ITextMeshProUGUIAdapter descrLabel;
            public DownloadableIcon image;
            private Animation animation;

            public RewardElement(Transform transform)
            {
                this.transform = (RectTransform)transform;
                countLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("CountText");
                nameLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("NameText");
                descrLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("DescrText");
                image = transform.FindChildComponent<DownloadableIcon>("ImageFill/Image");
                animation = transform.GetComponent<Animation>();
                // A speed equal to the clip length makes the clip last one second until
                // PlayShowAnim sets its own duration.
                animation[animation.clip.name].speed = animation.clip.length;
            }

            public RewardElement Clone() => new RewardElement(UnityEngine.Object.Instantiate(this.transform, this.transform.parent));

            public void PlayShowAnim(float time)
            {
                // A speed of length / time makes the clip last time seconds; for example, a 0.25 s
                // clip with time 0.5 gets speed 0.5. A time of 0 uses the largest float, so the
                // clip ends almost at once.
                float speed = (time == 0) ? float.MaxValue : animation.clip.length / time;
                animation[animation.clip.name].speed = speed;
                animation.Play();
            }
        }

        private class ShowAnimController
        {
            public float CardShowTime { get; set; } = 0.5f; //время анимации
            public float TimeBeforeStart { get; set; } = 0.41666666f; //5 кадров при 12 кадров в секунду
            public float TimeBetweenAnims { get; set; } = 0.35f;

            private List<RewardElement> elements = new List<RewardElement>();
            private int iteration;
            private bool isPlaying;
            private int mid;
            private int reminderCorrection;
            private float updatePlayingTime;

            public void AddElement(RewardElement element) => elements.Add(element);

            public void ClearElements() => elements.Clear();

            public void PlayShowAnim()
            {
                // With no cards, isPlaying stays false and nothing is revealed.
                if (elements.Count == 0) return;

                // mid is count / 2 rounded down. An odd count starts at iteration 0 so the centre
                // card shows alone; an even count starts at 1 with a correction of 1 so the first
                // step shows the two centre cards. Example: with 4 cards (mid 2), step 1 shows 1
                // and 2 and step 2 shows 0 and 3. With 5 cards: 2, then 1 and 3, then 0 and 4.
                mid = (int)(elements.Count * 0.5f);
                int remind = elements.Count % 2;
                iteration = (remind == 0) ? 1 : 0;
                this.reminderCorrection = (remind == 0) ? 1 : 0;

                isPlaying = true;
                // The first step waits TimeBeforeStart, and later steps come TimeBetweenAnims
                // apart.
                updatePlayingTime = Time.time + TimeBeforeStart;
            }

            public void Update()
            {
                UpdatePlaying();
            }

            private void UpdatePlaying()
            {
                if (!isPlaying || Time.time < updatePlayingTime) return;

                updatePlayingTime = Time.time + TimeBetweenAnims;

                int minPlayId = mid - iteration;
                elements[minPlayId].PlayShowAnim(CardShowTime);

                //end
                if (minPlayId == 0) isPlaying = false;

                // The right-hand card is skipped only on the first step of an odd count, when the
                // centre card plays alone; playing stops after the step that reaches index 0.
                if (iteration != 0) elements[mid + iteration - reminderCorrection].PlayShowAnim(CardShowTime);
                iteration++;
            }
        }
    }
}
