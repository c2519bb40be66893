/*
 * Animates a UI object in and out by driving its CanvasGroup alpha and its uniform scale from one
 * progress value. Show and Hide only set the goal. The movement happens in Update, which the
 * observable given to SetUpdater calls, so nothing animates until SetUpdater has been called. Each
 * event fires once, when progress settles at its goal.
 */
using Client.UI.Concealers;
using UnityEngine;
using UnityEngine.UI;

namespace Client.UI
{
    /// <summary>
    /// Shows and hides an object by fading its alpha and scale between 0 and 1 at Speed per
    /// second; the object is switched off once hidden. Its updater drives the animation.
    /// </summary>
    internal class AlphaScaleConcealer : IObjectConcealer, IUpdatable
    {
        private readonly GameObject target;
        private readonly CanvasGroup canvasGroup;
        private float progress;
        private IObservable<IUpdatable> updater;

        public float Speed { get; set; } = 5.0f;

        public bool IsVisible { get; private set; }

        public Button.ButtonClickedEvent OnShownUp { get; } = new Button.ButtonClickedEvent();
        public Button.ButtonClickedEvent OnHiddenDown { get; } = new Button.ButtonClickedEvent();

        public AlphaScaleConcealer(GameObject target, bool isVisibleAtStart)
        {
            this.target = target;
            canvasGroup = target.GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = target.AddComponent<CanvasGroup>();
            }
            IsVisible = isVisibleAtStart;
            // The start state is applied at once, with no animation and no event, because Update
            // returns early while progress already equals the goal.
            progress = isVisibleAtStart ? 1.0f : 0.0f;
            Apply();
            target.SetActive(isVisibleAtStart);
        }

        public void SetUpdater(IObservable<IUpdatable> updater)
        {
            if (this.updater != null)
            {
                // Leaving the old updater keeps Update from running twice a frame.
                this.updater.RemoveObserver(this);
            }
            this.updater = updater;
            updater.AddObserver(this);
        }

        public void Show()
        {
            IsVisible = true;
            // The object is switched on before the fade so it is drawn while it grows; Hide leaves
            // it on until progress reaches 0.
            target.SetActive(true);
        }

        public void Hide()
        {
            IsVisible = false;
        }

        public void Update()
        {
            float goal = IsVisible ? 1.0f : 0.0f;
            if (progress == goal)
            {
                return;
            }

            // MoveTowards lands exactly on the goal, so the equality checks below hold. At Speed 5
            // with 0.02 s frames each step is 0.1, so a full fade takes 10 frames, and unscaled
            // time keeps it running while Time.timeScale is 0.
            progress = Mathf.MoveTowards(progress, goal, Speed * Time.unscaledDeltaTime);
            Apply();
            if (progress == goal)
            {
                if (IsVisible)
                {
                    OnShownUp.Invoke();
                }
                else
                {
                    target.SetActive(false);
                    OnHiddenDown.Invoke();
                }
            }
        }

        private void Apply()
        {
            canvasGroup.alpha = progress;
            target.transform.localScale = new Vector3(progress, progress, progress);
        }
    }
}
