/*
 * Builds two HUD elements on the HUD canvas, a corner countdown for an airdrop in progress and an
 * on-screen marker pointing toward the nearest airdrop, and refreshes both from the game manager's
 * airdrop data in Update. The countdown fades in while a drop is in progress and fades out
 * afterwards. The marker is placed on an ellipse around the screen centre from the box's
 * horizontal bearing relative to the camera, and shows the distance and an icon for the airdrop's
 * state. Animations play when an airdrop is first seen and when its state changes to Dropped.
 * Fades step by Time.deltaTime, so Update is meant to run once per frame.
 */
using Client.Game.Airdrop;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{
    internal class AirdropView
    {
        private readonly HUDView hud;
        private readonly Transform transform;
        private readonly CanvasGroup airdropTimerCanvasGroup;
        private readonly ITextMeshProUGUIAdapter airdropTimerText;

        private readonly GameObject markerObject;
        private readonly GameObject markerImage1;
        private readonly GameObject markerImage2;
        private readonly RectTransform markerRectTransform;
        private readonly RectTransform markerImageRectTransform;
        private readonly Animation animation;
        private readonly Image timerImage;
        private readonly GameObject timerObject;
        private readonly Text distanceText;

        /// <summary>
        /// Starts at Dropped, so the landing animation plays only on a later change into Dropped,
        /// not for a box that is already down when first tracked.
        /// </summary>
        private Airdrop.Airdrop.State lastState = Airdrop.Airdrop.State.Dropped;

        internal AirdropView(HUDView hud)
        {   
            this.hud = hud;

            this.transform = Object.Instantiate(Resources.Load<Transform>("Prefabs/UI/HUD/AirdropTimer"), hud.canvas.transform, false);
            this.airdropTimerCanvasGroup = this.transform.GetComponent<CanvasGroup>();
            this.airdropTimerText = this.transform.transform.Find<ITextMeshProUGUIAdapter>("Time");

            // The countdown starts fully transparent, and Update fades it in.
            this.airdropTimerCanvasGroup.alpha = 0;

            this.markerObject = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/HUD/AirdropWorldMarker"), hud.canvas.transform, false);
            this.markerRectTransform = this.markerObject.GetComponent<RectTransform>();
            this.markerImageRectTransform = this.markerObject.transform.Find<RectTransform>("Image");
            this.distanceText = this.markerObject.transform.Find<Text>("Distance");
            this.markerImage1 = this.markerObject.transform.Find("Image1").gameObject;
            this.markerImage2 = this.markerObject.transform.Find("Image2").gameObject;
            this.animation = this.markerObject.GetComponent<Animation>();
            this.timerObject = this.markerObject.transform.Find("Timer").gameObject;
            this.timerImage = this.timerObject.GetComponent<Image>();

            // The marker stays hidden until Update finds an airdrop to point at.
            this.markerObject.SetActive(false);
        }

        internal void Update()
        {
            // Airdrop timer in the top corner.
            if (this.hud.gameManager.AirdropManager.DropInProgress)
            {
                // Fades in at one alpha unit per second, so it goes from hidden to full in one
                // second.
                this.airdropTimerCanvasGroup.alpha = Mathf.MoveTowards(this.airdropTimerCanvasGroup.alpha, 1, Time.deltaTime);

                // The cast drops fractional seconds, e.g. 75.8 becomes 75 and shows as "1:15".
                var timeLeft = System.TimeSpan.FromSeconds((int)this.hud.gameManager.AirdropManager.DropTimeLeft);
                this.airdropTimerText.Text = string.Format("{0:D}:{1:D2}", timeLeft.Minutes, timeLeft.Seconds);

                // The fill shows the elapsed fraction, e.g. 30 of 120 seconds left gives 1 - 0.25
                // = 0.75, and the clamp keeps it within 0..1.
                this.timerImage.fillAmount = 1 - Mathf.Clamp01(this.hud.gameManager.AirdropManager.DropTimeLeft / this.hud.gameManager.AirdropManager.DropTimeTotal);
            }
            else
            { 
                // Fades out at half the fade-in speed, so it takes two seconds from full.
                var alpha = Mathf.MoveTowards(this.airdropTimerCanvasGroup.alpha, 0, Time.deltaTime * .5f);
                this.airdropTimerCanvasGroup.alpha = alpha;
                // While the countdown is still visible during fade-out, it reads "0:00" instead of
                // the last countdown value.
                if (alpha > 0)
                {
                    this.airdropTimerText.Text = "0:00";
                }
            }

            var avatar = this.hud.gameManager.AvatarManager.LocalAvatar;

            // World airdrop icons.
            var airdrop = this.hud.gameManager.AirdropManager.NearestAirdrop;
            // This early return also skips the finishing-state check on the corner countdown
            // further down.
            if (avatar == null || airdrop == null || airdrop.IsVisible)
            {
                this.markerObject.SetActive(false);
                return;
            }

            Vector3 directionToBox = airdrop.airdropBox.transform.position - avatar.character.transform.position;
            // Flattening to the ground plane keeps height out of both the bearing and the distance
            // shown.
            directionToBox.y = 0;
            Vector3 normalToBox = directionToBox.normalized;

            // Player screen icon angle.
            float angle = Mathf.Atan2(normalToBox.x, normalToBox.z);
            // Atan2(x, z) measures clockwise from +Z and is mapped to 0..2π, e.g. a box due +X
            // gives π/2.
            if (angle < 0)
                angle += 2 * Mathf.PI;

            // Subtracting the camera yaw makes 0 mean straight ahead of the camera, which maps to
            // the top of the screen.
            angle -= this.hud.gameManager.CameraController.CameraRotationRad;

            // UI z rotation is counterclockwise, so the angle is negated to turn the image
            // clockwise toward the box.
            this.markerImageRectTransform.localRotation = Quaternion.Euler(new Vector3(0, 0, -angle * Mathf.Rad2Deg));
            // Places the marker on an ellipse 500 wide and 340 tall (half-axes) centred 120 up,
            // e.g. angle 0 gives (0, 460) and π/2 gives (500, 120).
            this.markerRectTransform.anchoredPosition = new Vector2(Mathf.Sin(angle) * 500, Mathf.Cos(angle) * 340 + 120);

            if (!this.markerObject.activeSelf)
                this.markerObject.SetActive(true);

            // first time we see it - execute blink
            if (!airdrop.wasSeen)
            {
                // The flag lives on the airdrop, so the blink plays once per airdrop even if the
                // marker hides and reappears.
                airdrop.wasSeen = true;
                animation.Play("AirdropBlink");
            }

            // Exactly one of the two icons is shown, and the second one is used only once the box
            // has dropped.
            this.markerImage1.SetActive(airdrop.CurrentState != Airdrop.Airdrop.State.Dropped);
            this.markerImage2.SetActive(airdrop.CurrentState == Airdrop.Airdrop.State.Dropped);

            // Floors the horizontal distance, e.g. 42.9 shows as "42".
            this.distanceText.text = ((int)Mathf.Floor(directionToBox.magnitude)).ToString();
            // Resets the world rotation so the distance text stays upright.
            this.distanceText.rectTransform.rotation = Quaternion.identity;

            this.transform.gameObject.SetActive(avatar.CurrentState != AvatarController.State.Finishing);

            // The marker's timer ring is shown only in the Prepare state.
            this.timerObject.SetActive(airdrop.CurrentState == Airdrop.Airdrop.State.Prepare);

            // lastState belongs to this view, not to an airdrop, so switching to another nearest
            // airdrop also counts as a change.
            if (this.lastState != airdrop.CurrentState)
            {
                if (airdrop.CurrentState == Airdrop.Airdrop.State.Dropped)
                {
                    this.animation.Play("AirdropLand");
                }

                this.lastState = airdrop.CurrentState;
            }
        }
    }
}
