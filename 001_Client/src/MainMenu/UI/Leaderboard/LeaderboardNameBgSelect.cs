/*
 * Moves a single highlight marker to the vertical position of a chosen name row. The last child of
 * the markup parent is the marker, and each earlier child gives one row's anchored y.
 */
using UnityEngine;

namespace Client.MainMenu.UI.Leaderboard
{
    class LeaderboardNameBgSelect : ILeaderboardSelectView
    {
        private RectTransform selectObjTransform;
        private float[] nicknamePositions;

        public LeaderboardNameBgSelect(Transform markupParent)
        {
            nicknamePositions = new float[markupParent.childCount - 1];
            for(int i = 0; i < nicknamePositions.Length; ++i)
            {
                RectTransform firstObjTransform = (RectTransform)markupParent.GetChild(i);
                nicknamePositions[i] = firstObjTransform.anchoredPosition.y;
            }
            selectObjTransform = (RectTransform)markupParent.GetChild(markupParent.childCount - 1);
        }

        public void Select(int index)
        {
            // Hiding first means an index outside 0..rows-1, such as -1 when there is no local
            // player, leaves the marker hidden.
            selectObjTransform.gameObject.SetActive(false);
            if (index < 0 || index >= nicknamePositions.Length)
                return;

            selectObjTransform.anchoredPosition = new Vector2(selectObjTransform.anchoredPosition.x, nicknamePositions[index]);
            selectObjTransform.gameObject.SetActive(true);
        }
    }
}
