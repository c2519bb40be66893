/*
 * Drives the full-screen map panel: it shows the world map texture, places the local player's
 * marker and a pooled set of airdrop markers, and hands off to the minimap when clicked. The
 * constructor works out once a linear mapping from world X/Z to anchored UI positions, from the
 * world bounds and the map rect size, and Update reuses it each frame while the panel is active.
 * Enabled raises OnEnabled only when the panel goes from hidden to shown.
 */
using System;
using System.Collections.Generic;
using Client.Game.HUD;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.Map
{
    class Map
    {
        readonly GameManager gameManager;
        readonly GameObject map;
        readonly RectTransform marker;
        readonly List<RectTransform> airdropMarkers = new List<RectTransform>();
        Vector2 scale;
        Vector2 offset;

        public event Action OnEnabled;

        internal Map(HUDView hud)
        {
            gameManager = hud.gameManager;

            // The outer Map object carries the click button; its inner Map child is the image
            // whose rect defines the mapping.
            map = hud.canvas.transform.Find("Map").gameObject;
            RectTransform root = map.transform.Find("Map") as RectTransform;
            root.GetComponent<RawImage>().texture = hud.gameManager.World.map;
            marker = root.Find("Marker") as RectTransform;
            // The scene's LootMarker is the pool's template and first entry; further airdrop
            // markers are cloned from it.
            airdropMarkers.Add(root.Find("LootMarker") as RectTransform);

            Vector2 mapSize = new Vector2(
                gameManager.World.right - gameManager.World.left,
                gameManager.World.top - gameManager.World.bottom);
            Vector2 mapOrigin = new Vector2(gameManager.World.left, gameManager.World.bottom);
            Vector2 mapRect = root.rect.size;
            // Scale is UI units per world unit and offset moves the world's left/bottom edge to
            // the rect's corner relative to its centre: with bounds 0 to 1000 and a 500-wide rect,
            // scale is 0.5, offset is -250, and world x 600 maps to 50.
            scale.x = mapRect.x / mapSize.x;
            scale.y = mapRect.y / mapSize.y;
            offset.x = -mapOrigin.x * scale.x - 0.5f * mapRect.x;
            offset.y = -mapOrigin.y * scale.y - 0.5f * mapRect.y;

            map.GetComponent<Button>().onClick.AddListener(() =>
            {
                Enabled = false;
                hud.minimap.Enable();
            });
            // Moving the panel to the end of its siblings draws it above the rest of the canvas.
            map.transform.SetAsLastSibling();
        }

        internal bool Enabled
        {
            get => map.activeSelf;
            set
            {
                if (map.activeSelf != value)
                {
                    map.SetActive(value);
                    if (value && OnEnabled != null)
                    {
                        OnEnabled();
                    }
                }
            }
        }

        internal void Update()
        {
            if (!map.activeSelf)
            {
                return;
            }
            UpdatePlayerMarker();
            UpdateAirdropMarkers();
        }

        void UpdatePlayerMarker()
        {
            if (gameManager.AvatarManager.LocalAvatar != null)
            {
                Transform t = gameManager.AvatarManager.LocalAvatar.character.transform;
                Vector3 position = t.position;
                marker.anchoredPosition = WorldToMapPoint(position);
                Quaternion rotation = t.rotation;
                // Swapping y and z and negating w turns a yaw of θ about the world up axis into a
                // rotation of -θ about the screen axis, the same turn the minimap gives its
                // marker.
                marker.rotation = new Quaternion(rotation.x, rotation.z, rotation.y, -rotation.w);
            }
        }

        void UpdateAirdropMarkers()
        {
            int count = 0;
            foreach (var airdrop in gameManager.AirdropManager.Airdrops)
            {
                // Moving each airdrop marker to first sibling draws it beneath the player marker
                // and the other children.
                SetMarker(airdropMarkers, airdrop.airdropBox.transform.position, count).SetAsFirstSibling();
                count += 1;
            }
            ClearMarkers(airdropMarkers, count);
        }

        RectTransform SetMarker(List<RectTransform> markers, Vector3 worldPosition, int count)
        {
            Vector2 position = WorldToMapPoint(worldPosition);
            RectTransform marker;
            // When the index equals the list size the pool is exhausted, so a clone of the first
            // marker is added; it is already active because the first marker was reused earlier in
            // the same pass.
            if (markers.Count == count)
            {
                marker = UnityEngine.Object.Instantiate(markers[0], markers[0].parent);
                markers.Add(marker);
            }
            else
            {
                marker = markers[count];
                marker.gameObject.SetActive(true);
            }
            marker.anchoredPosition = position;
            return marker;
        }

        void ClearMarkers(List<RectTransform> markers, int count)
        {
            // Hides every pooled marker from count onward, including the template when there are
            // no airdrops.
            for (int i = count; i < markers.Count; i += 1)
            {
                markers[i].gameObject.SetActive(false);
            }
        }

        Vector2 WorldToMapPoint(Vector3 p)
        {
            Vector2 point;
            point.x = p.x * scale.x + offset.x;
            point.y = p.z * scale.y + offset.y;
            return point;
        }
    }
}
