/*
 * Loops a UI airdrop marker: the ellipse grows from 0.3 to 0.5 scale every half second, while the
 * marker rises to 9 units and falls back to 0.
 */
using UnityEngine;

namespace Client.MonoBehaviours
{
    public class AirdropMarkerAnimation : MonoBehaviour
    {
        private static readonly Vector3 MinEllipseScale = new Vector3(0.3f, 0.3f, 0.3f);
        private static readonly Vector3 MaxEllipseScale = new Vector3(0.5f, 0.5f, 0.5f);
        private const float MarkerMaxHeight = 9f;
        private const float Speed = 2f;
        
        public RectTransform markerRectTransform;
        public RectTransform ellipseRectTransform;
        
        private float t;
        
        private void Update()
        {
            t += Time.deltaTime * Speed;
            ellipseRectTransform.localScale = Vector3.Lerp(MinEllipseScale, MaxEllipseScale, t % 1f);
            
            // An even integer part of t rises and an odd one falls, so one bounce takes a second;
            // e.g. t = 1.25 is odd and gives Lerp(9, 0, 0.25) = 6.75.
            float position = (int) t % 2 == 0 ? Mathf.Lerp(0f, MarkerMaxHeight, t % 1f) : Mathf.Lerp(MarkerMaxHeight, 0f, t % 1f);
            markerRectTransform.anchoredPosition = new Vector2(0f, position);
        }
    }
}
