/*
 * Shows a stealth icon next to the local player's state bars. The icon fades in while the avatar
 * is inside an invisibility zone, nearly still and has at least 5 stealth points, and fades out
 * otherwise. A radial fill shows the current stealth points against the configured maximum. Two
 * child images swap depending on whether the avatar is in stealth mode.
 */
using Client.MonoBehaviours;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{
    internal class StealthImage
    {
        private readonly HUDView hud;

        private readonly GameObject gameObject;
        private readonly CanvasGroup canvasGroup;
        private readonly GameObject visibleImageObj, invisibleImageObj;

        private readonly Image progressImage;

        internal StealthImage(HUDView hud)
        {
            this.hud = hud;

            var prefab = Resources.Load<GameObject>("Prefabs/UI/HUD/StealthImage");
            this.gameObject = Object.Instantiate(prefab, hud.localPlayerStateBars.transform, false);
            this.canvasGroup = gameObject.GetComponent<CanvasGroup>();
            this.visibleImageObj = gameObject.transform.Find("Visible").gameObject;
            this.invisibleImageObj = gameObject.transform.Find("Invisible").gameObject;

            this.progressImage = gameObject.transform.Find("Progress").GetComponent<Image>();

            // Puts the icon right after the state bars in sibling order, so it draws just after
            // them.
            this.gameObject.transform.SetSiblingIndex(hud.localPlayerStateBars.transform.GetSiblingIndex() + 1);
        }

        internal void Update()
        {
            var avatar = this.hud.gameManager.AvatarManager.LocalAvatar;
            // With no local avatar, the icon keeps its last state.
            if (avatar == null)
                return;

            float alpha;

            // Comparing squared speed against 0.3 squared avoids a square root, and any one of
            // these three conditions triggers a fade-out.
            if (avatar.stealthAvatarZoneInvisibleIds.Count == 0 ||
                avatar.Velocity.sqrMagnitude > 0.3f * 0.3f ||
                avatar.StealthPoints < 5)
            {
                alpha = this.canvasGroup.alpha;
                // Fades out at 1.5 per second (about 0.67 s from full) and fades in faster at 2
                // per second (0.5 s).
                alpha -= Time.deltaTime * 1.5f;
                if (alpha < 0)
                {
                    this.canvasGroup.alpha = 0;
                    // Once fully hidden, the fill and images are not updated and keep their last
                    // values.
                    return;
                }
            }
            else
            {
                alpha = this.canvasGroup.alpha;
                alpha += Time.deltaTime * 2f;
                if (alpha > 1)
                    alpha = 1;
            }

            this.canvasGroup.alpha = alpha;

            // The fill shows the share of the maximum, e.g. 50 points of 100 gives 0.5.
            this.progressImage.fillAmount = avatar.StealthPoints / Settings.Instance.stealthSettings.maxStealthPoints;

            this.visibleImageObj.SetActive(!avatar.InStealthMode);
            this.invisibleImageObj.SetActive(avatar.InStealthMode);
        }
    } 
}
