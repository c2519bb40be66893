/*
 * Reads mask textures at normalized points on a location's map. The green channel of landingMask
 * tells whether landing is allowed, and the red channel of zoneMask encodes a zone id. SetPos
 * keeps the last nonzero zone in the static ZoneId and passes the raw red value to shaders as
 * _MapButtonId. Start resets ZoneId to 0, and GetPixel needs readable textures.
 */
using System;
using UnityEngine;

namespace Client.MonoBehaviours
{
    public class MapButton : MonoBehaviour
    {
        public LocationData[] locationData;
        public static int ZoneId { get; private set; }

        void Start()
        {
            ZoneId = 0;
        }

        public void SetMapIcon(int locationId)
        {
            GetComponent<UnityEngine.UI.Image>().sprite = locationData[locationId].map;
        }

        public bool IsInZone(int locationId, Vector2 normalizedPoint)
        {
            // E.g. point (0.5, 0.25) on a 512 by 512 mask samples pixel (256, 128); any green
            // above zero counts as inside.
            return locationData[locationId].landingMask.GetPixel((int) (normalizedPoint.x *
                locationData[locationId].landingMask.width),
                (int) (normalizedPoint.y * locationData[locationId].landingMask.height)).g > 0;
        }

        int GetZoneIdByPos(int locationId, Vector2 normalizedPoint, out float channel)
        {
            Color color = locationData[locationId].zoneMask.GetPixel((int)(normalizedPoint.x * locationData[locationId].zoneMask.width),
                (int)(normalizedPoint.y * locationData[locationId].zoneMask.height));

            channel = color.r;
            // Red is coded in steps of 10 out of 255; e.g. red 35/255 gives 3.5, which truncates
            // to zone 3.
            return (int)((channel) * 255 / 10f);
        }

        public void SetPos(int locationId, Vector2 normalizedPoint)
        {
            int zoneId = GetZoneIdByPos(locationId, normalizedPoint, out float channel);

            // Zone 0 leaves the previous ZoneId and shader value unchanged.
            if (zoneId > 0)
            {
                ZoneId = zoneId;
                Shader.SetGlobalFloat("_MapButtonId", channel);
            }
        }

        [Serializable]
        public class LocationData
        {
            public Sprite map;
            public Texture2D landingMask;
            public Texture2D zoneMask;
        }
    }
}
