using System.Collections.Generic;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game.Zone
{
    /// <summary>
    /// Works out the shrinking zone at any moment of the match from the map's zone steps and the
    /// centers the server chose. After the freeze time each step stays put for its static time
    /// (its next circle already shown) and then moves from the previous circle to the next one
    /// over its dynamic time. Centers are relative to the map offset.
    /// </summary>
    internal class ZoneInfoProcessor
    {
        private readonly GameManager gameManager;
        private readonly Vector3 mapOffset;
        private readonly Settings.ZoneSettings zoneSettings;
        private readonly ZoneEntry wholeMap;
        private List<Vector2> centers;
        private float startTime;
        private ZoneState lastState = ZoneState.WaitPlayers;

        internal ZoneInfoProcessor(GameManager gameManager, Vector3 mapOffset)
        {
            this.gameManager = gameManager;
            this.mapOffset = mapOffset;
            zoneSettings = gameManager.zoneSettings;
            Vector2 size = new Vector2(gameManager.World.right - gameManager.World.left, gameManager.World.top - gameManager.World.bottom);
            wholeMap = new ZoneEntry { center = size * 0.5f, radius = size.magnitude * 0.5f };
        }

        /// <summary>
        /// Starts the zone now, with one center for each step.
        /// </summary>
        internal void SetupZone(List<Vector2> zoneCenters)
        {
            centers = zoneCenters;
            startTime = gameManager.GameTime;
        }

        /// <summary>
        /// The zone as it will be the given number of seconds from now.
        /// </summary>
        internal ZoneInfo GetZoneInfo(float timeAhead)
        {
            var info = new ZoneInfo { state = ZoneState.WaitPlayers, prevZone = wholeMap, curZone = wholeMap, nextZone = wholeMap };
            if (centers == null)
            {
                return info;
            }
            float time = gameManager.GameTime + timeAhead - startTime;
            if (time < zoneSettings.zoneFreezeTime)
            {
                info.state = ZoneState.Blue;
                info.remainingTime = zoneSettings.zoneFreezeTime - time;
                return info;
            }
            time -= zoneSettings.zoneFreezeTime;

            ZoneEntry prev = wholeMap;
            for (int i = 0; i < zoneSettings.zoneSteps.Length; i++)
            {
                Settings.ZoneStepInfo step = zoneSettings.zoneSteps[i];
                var next = new ZoneEntry { center = centers[i], radius = step.radius };
                info.index = i;
                info.damage = step.damage;
                info.prevZone = prev;
                info.nextZone = next;
                if (time < step.staticTime)
                {
                    info.state = ZoneState.BlueRedStatic;
                    info.curZone = prev;
                    info.remainingTime = step.staticTime - time;
                    return info;
                }
                time -= step.staticTime;
                if (time < step.dynamicTime)
                {
                    float t = time / step.dynamicTime;
                    info.state = ZoneState.BlueRedDynamic;
                    info.curZone = new ZoneEntry
                    {
                        center = Vector2.Lerp(prev.center, next.center, t),
                        radius = Mathf.Lerp(prev.radius, next.radius, t)
                    };
                    info.remainingTime = step.dynamicTime - time;
                    return info;
                }
                time -= step.dynamicTime;
                prev = next;
            }
            info.state = ZoneState.ZoneLimited;
            info.prevZone = prev;
            info.curZone = prev;
            info.nextZone = prev;
            info.remainingTime = 0;
            return info;
        }

        /// <summary>
        /// Tells whether the point lies in the circle the zone is closing to; before the zone
        /// starts every point does.
        /// </summary>
        internal bool IsPointInGreenZone(Vector3 point)
        {
            ZoneInfo info = GetZoneInfo(0f);
            if (info.state == ZoneState.WaitPlayers)
            {
                return true;
            }
            Vector2 offset = new Vector2(point.x - mapOffset.x, point.z - mapOffset.z) - info.nextZone.center;
            return offset.magnitude <= info.nextZone.radius;
        }

        /// <summary>
        /// Hands the current circle to the shaders (center x and z in world units, then the
        /// radius) and tells the hints when a new circle is shown, starts to move and arrives.
        /// </summary>
        internal void Update()
        {
            ZoneInfo info = GetZoneInfo(0f);
            if (info.state != ZoneState.WaitPlayers)
            {
                Shader.SetGlobalVector("_Zone", new Vector4(mapOffset.x + info.curZone.center.x, mapOffset.z + info.curZone.center.y,
                    info.curZone.radius, info.curZone.radius));
            }
            if (info.state == lastState)
            {
                return;
            }
            if (info.state == ZoneState.BlueRedStatic && lastState != ZoneState.BlueRedDynamic)
            {
                gameManager.NotificationManager.ZoneDetected();
            }
            else if (info.state == ZoneState.BlueRedDynamic)
            {
                gameManager.NotificationManager.ZoneMoved();
            }
            else if (lastState == ZoneState.BlueRedDynamic)
            {
                gameManager.NotificationManager.ZoneMoveComplete();
            }
            lastState = info.state;
        }
    }
}
