/*
 * Shows a short-lived floating number above an avatar. Enable places it, picks its scale and
 * colour, and starts its lifetime; Update then moves it, fades it, and deactivates it when the
 * lifetime ends. IsActive tells callers whether the label is still showing.
 */
using TMPro;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// A number that pops up over an avatar (damage, healing or damage over time), drifts away
    /// from its source and upwards, and fades out.
    /// </summary>
    public class EffectLabel : MonoBehaviour
    {
        public enum Type
        {
            WeaponDamage,
            Heal,
            DOT
        }

        [SerializeField] private TMP_Text label;
        [SerializeField] private float lifetime = 1f;
        [SerializeField] private float speed = 2f;
        [SerializeField] private float criticalScale = 1.5f;
        [SerializeField] private Color weaponDamageColor = Color.white;
        [SerializeField] private Color criticalColor = Color.red;
        [SerializeField] private Color healColor = Color.green;
        [SerializeField] private Color dotColor = Color.yellow;

        private float endTime;
        private Vector3 velocity;

        internal bool IsActive { get; private set; }

        internal void Enable(Vector3 position, Vector3 sourcePosition, string text, bool isCritical, Type type)
        {
            // Only the horizontal direction from the source is kept. When the two positions differ
            // only in height, the normalized vector is zero and the label rises straight up.
            Vector3 away = position - sourcePosition;
            away.y = 0;
            // Horizontal and vertical parts have equal weight, so with speed 2 the label climbs 2
            // units per second while drifting up to 2 away.
            velocity = (away.normalized + Vector3.up) * speed;
            transform.position = position;
            transform.localScale = Vector3.one * (isCritical ? criticalScale : 1f);
            label.text = text;
            // Heal and DOT colours take priority over the critical colour, which only applies to
            // weapon damage; the critical scale applies to every type.
            label.color = type == Type.Heal ? healColor : type == Type.DOT ? dotColor : isCritical ? criticalColor : weaponDamageColor;
            endTime = Time.time + lifetime;
            IsActive = true;
            gameObject.SetActive(true);
        }

        private void Update()
        {
            if (!IsActive)
            {
                return;
            }
            if (Time.time >= endTime)
            {
                IsActive = false;
                gameObject.SetActive(false);
                return;
            }
            transform.position += velocity * Time.deltaTime;
            Color color = label.color;
            // Alpha falls linearly from 1 to 0 over the lifetime: with lifetime 1, at 0.25 seconds
            // left the alpha is 0.25.
            color.a = (endTime - Time.time) / lifetime;
            label.color = color;
        }
    }
}
