/*
 * Shows a HUD bar that fills as a countdown elapses and hides itself once time runs out. The
 * constructor creates it hidden, SetProgress starts a countdown, and Update must run every frame
 * to advance it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{
    class ConsumeProgress
	{
		private readonly GameObject gameObject;
		private readonly Transform progress;
		private readonly Text text;

		private float remainingTime;
		/// <summary>
		/// Starts at 1 so Update never divides by zero before SetProgress is called.
		/// </summary>
		private float totalTime = 1;

		internal ConsumeProgress(HUDView hud)
		{
            Transform transform = UnityEngine.Object.Instantiate(Resources.Load<Transform>("Prefabs/UI/HUD/ConsumeProgress"), hud.canvas.transform);

            gameObject = transform.gameObject;
            text = gameObject.GetComponent<Text>();
            progress = transform.Find("ProgressBar/Progress");
			gameObject.SetActive(false);
		}

        internal void Update()
        {
            remainingTime -= Time.deltaTime;
            // Example: 0.5 remaining of 2 total gives an x scale of 0.75.
            progress.localScale = new Vector3(1 - remainingTime / totalTime, 1, 1);
            // A later SetProgress with positive time shows the bar again on the next Update.
            gameObject.SetActive(remainingTime > 0);
        }

		internal void SetText(string text)
		{
			this.text.text = text;
		}

		internal void SetProgress(float remainingTime, float totalTime)
		{
			this.remainingTime = remainingTime;
			this.totalTime = totalTime;
		}
	}
}
