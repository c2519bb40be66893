/*
 * Flashes a full-screen damage overlay by raising a CanvasGroup's alpha in proportion to health
 * lost, then fades it out. Update(AvatarController) compares health with the previous call and
 * adds alpha. The parameterless Update lowers alpha by fadingSpeed per second, so both are meant
 * to run each frame.
 */
using Client.UI;
using UnityEngine;

namespace Client.Game.HUD
{
    class PlayerDamagedIndicator
    {
        public float maxAlpha = 0.35f;
        public float fadingSpeed = 1.0f;
        public float alphaPointsPerHpOnHit = 0.125f;

        readonly CanvasGroup effectCanvasGroup;
        /// <summary>
        /// Starts at 0, so the first call only records health and never flashes.
        /// </summary>
        int lastHealthAmount;
        
        public PlayerDamagedIndicator(HUDView hud)
        {
            CanvasGroup prefab = Resources.Load<CanvasGroup>(ResourcesInfo.playerDamagedImgPrefabPath);
            effectCanvasGroup = GameObject.Instantiate(prefab, hud.canvas.transform, false);
            effectCanvasGroup.name = prefab.name;
        }

        public void Update(AvatarController localAvatar)
        {
            int currentHp = localAvatar.Health;

            if (lastHealthAmount > currentHp)
            {
                int diff = lastHealthAmount - localAvatar.Health;
                
                // Each lost point adds alphaPointsPerHpOnHit, capped at maxAlpha. From 0, losing 2
                // HP gives 0.25; losing 2 more gives 0.5, which is clamped to 0.35.
                float a = effectCanvasGroup.alpha + diff * alphaPointsPerHpOnHit;
                if (a > maxAlpha)
                    a = maxAlpha;

                effectCanvasGroup.alpha = a;
            }

            lastHealthAmount = currentHp;
        }

        public void Update()
        {
            if (effectCanvasGroup.alpha > 0.0f)
                effectCanvasGroup.alpha -= Time.deltaTime * fadingSpeed;
        }
    }
}
