/*
 * Defines a zone as a 2D center and radius. A snapshot holds the previous, current and next zones,
 * together with the state, remaining time, damage and index.
 */
using UnityEngine;

namespace Client.Game.Zone
{
    internal struct ZoneEntry
    {
        public Vector2 center;
        public float radius;
    }

    internal struct ZoneInfo
    {
        public ZoneEntry prevZone;
        public ZoneEntry curZone;
        public ZoneEntry nextZone;
        public ZoneState state;
        public float remainingTime;
        public int damage;
        public int index;
    }
}
