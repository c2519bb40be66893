/*
 * Highlights one icon in a row of icons. The constructor collects each child's CanvasGroup in
 * child order. Select gives the chosen index the selected alpha and every other icon the
 * not-selected alpha, so an index outside the range, such as -1, dims them all.
 */
using UnityEngine;

namespace Client.MainMenu.UI.Leaderboard
{
    class LeaderboardCanvasGroupSelect : ILeaderboardSelectView
    {
        private CanvasGroup[] icons;

        private float alphaSelected = 1f;
        private float alphaNotSelected = 0.5f;

        /// <summary>
        /// A child without a CanvasGroup leaves a null slot, which Select skips.
        /// </summary>
        public LeaderboardCanvasGroupSelect(Transform iconsParent)
        {
            icons = new CanvasGroup[iconsParent.childCount];
            for (int i = 0; i < icons.Length; ++i)
                icons[i] = iconsParent.GetChild(i).GetComponent<CanvasGroup>();
        }

        public float AlphaSelected
        {
            set { alphaSelected = Mathf.Clamp01(value); }
            get { return alphaSelected; }
        }

        public float AlphaNotSlected
        {
            set { alphaNotSelected = Mathf.Clamp01(value); }
            get { return alphaNotSelected; }
        }

        public void Select(int index)
        {
            for (int i = 0; i < icons.Length; ++i)
            {
                CanvasGroup group = icons[i];
                if (group == null)
                    continue;

                group.alpha = i == index ? alphaSelected : alphaNotSelected;
            }
        }
    }
}
