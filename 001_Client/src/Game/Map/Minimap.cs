/*
 * Runs the corner minimap: a window of the world map centred on the local player, passed to the
 * image's shader as a scale and offset, with the player's heading marker, in-range airdrop
 * markers, a marker turned toward the next safe zone centre and a count of nearby living avatars.
 * Update does nothing while the panel is hidden or no local avatar exists. Clicking the minimap
 * hides it and shows the full map, and Map's own click does the reverse.
 */
using System;
using System.Collections.Generic;
using Client.Game.HUD;
using Client.Game.Zone;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.Map
{
    class Minimap
    {
        readonly GameManager gameManager;
        readonly GameObject root;
        readonly RawImage mapImage;
        readonly List<RectTransform> airdropMarkers = new List<RectTransform>();
        readonly RectTransform marker;
        readonly Transform zoneCenterMarker;
        Vector3 cameraRight;
        Vector3 worldSize;
        Vector3 worldOrigin;
        /// <summary>
        /// Recount period in seconds for the nearby-avatar radar.
        /// </summary>
        const float enemiesUpdateInterval = 1.0f;
        float lastEnemiesUpdateTime;
        /// <summary>
        /// Scan radius of 50 units stored squared so it can be compared with squared distances.
        /// </summary>
        const float enemiesScanSqrDst = 50 * 50;
        Radar radar;
        ZoneInfo safeZoneInfo;

        internal Minimap(HUDView hud)
        {
            gameManager = hud.gameManager;
            worldSize = new Vector3(gameManager.World.right - gameManager.World.left, 8.0f,
                gameManager.World.top - gameManager.World.bottom);
            worldOrigin = new Vector3(gameManager.World.left, 0, gameManager.World.bottom);
            var root = hud.canvas.transform.Find("Minimap");
            this.root = root.gameObject;
            mapImage = root.Find<RawImage>("RawImage");
            mapImage.texture = gameManager.World.map;
            marker = root.Find("Marker") as RectTransform;
            airdropMarkers.Add(root.Find("LootMarker") as RectTransform);
            zoneCenterMarker = root.Find("ZoneCenterMarker");
            radar = new Radar(root.Find("NearEnemiesBg"));

            // The zone marker starts hidden; UpdateZoneCenterMarker shows it once the player is
            // outside the next zone.
            zoneCenterMarker.gameObject.SetActive(false);

            root.GetComponent<Button>().onClick.AddListener(() =>
            {
                Disable();
                gameManager.HUD.map.Enabled = true;
            });
            root.SetAsLastSibling();
        }

        internal void SetFogTexture(RenderTexture texture)
        {
            mapImage.material.SetTexture("_Area", texture);
        }

        internal void Enable()
        {
            root.SetActive(true);
        }

        internal void Disable()
        {
            root.SetActive(false);
        }

        internal void Update()
        {
            if (root.activeSelf == false)
                return;
            // The steps below all read the local avatar's transform, so they are skipped together
            // when it is missing.
            if (gameManager.AvatarManager.LocalAvatar == null) return;
            UpdateMinimap();

            SetMarkerRotation(marker, gameManager.AvatarManager.LocalAvatar.character.transform);

            UpdateAirdropMarkers();
            UpdateZoneCenterMarker();
            UpdateNearEnemiesAmountLabel();
        }

        public bool ZoneCenterMarkerEnabled
        {
            get => zoneCenterMarker.gameObject.activeSelf;
            // UpdateZoneCenterMarker sets this visibility again on each update with a local
            // avatar, so a value written here lasts only until then.
            set => zoneCenterMarker.gameObject.SetActive(value);
        }

        public void SetSafeZoneInfo(ZoneInfo safeZoneInfo)
        {
            this.safeZoneInfo = safeZoneInfo;
        }

        /// <summary>
        /// Reads the zone data supplied through SetSafeZoneInfo, so that call must come before the
        /// first update with a local avatar.
        /// </summary>
        void UpdateZoneCenterMarker()
        {
            AvatarController localPlayerAvatar = gameManager.AvatarManager.LocalAvatar;

            if (localPlayerAvatar != null)
            {
                Vector3 playerPos = localPlayerAvatar.character.transform.position;
                playerPos.y = 0;

                // Zone centres are relative to worldOrigin, so adding it gives a world position,
                // and subtracting the flattened player position gives the player-to-centre vector
                // on the ground plane.
                Vector3 markerPos = new Vector3(safeZoneInfo.nextZone.center.x, 0, safeZoneInfo.nextZone.center.y) + worldOrigin - playerPos;
                // Inside the next zone's radius the marker is hidden; SetActive is called only
                // when the state actually changes.
                if (markerPos.sqrMagnitude < safeZoneInfo.nextZone.radius * safeZoneInfo.nextZone.radius)
                {
                    if (zoneCenterMarker.gameObject.activeSelf)
                    {
                        zoneCenterMarker.gameObject.SetActive(false);
                    }

                    return;
                }
                else
                {
                    if (!zoneCenterMarker.gameObject.activeSelf)
                    {
                        zoneCenterMarker.gameObject.SetActive(true);
                    }
                }

                // SignedAngle about the up axis measures from that vector to world right, and the
                // result becomes the marker's screen-plane rotation.
                float angle = Vector3.SignedAngle(markerPos, Vector3.right, Vector3.up);
                zoneCenterMarker.transform.rotation = Quaternion.Euler(0, 0, angle);
            }
        }

        void UpdateMinimap()
        {
            if (gameManager.AvatarManager.LocalAvatar == null) return;

            // ModifiedMinimapRange is the width of world shown across the minimap, in world units.
            float worldRange = gameManager.World.ModifiedMinimapRange;

            Vector2 scale;
            // _ScaleOffset gives the shader a UV window: scale is the shown fraction of the world
            // and offset its lower-left corner, centred on the player. With a 1000-unit world,
            // range 100 and the player 500 units from the origin, scale is 0.1 and offset 0.45,
            // covering UVs 0.45 to 0.55.
            scale.x = worldRange / worldSize.x;
            scale.y = worldRange / worldSize.z;

            var position = gameManager.AvatarManager.LocalAvatar.character.transform.position;

            Vector2 offset;
            offset.x = (position.x - worldOrigin.x - worldRange * 0.5f) / worldSize.x;
            offset.y = (position.z - worldOrigin.z - worldRange * 0.5f) / worldSize.z;

            cameraRight = gameManager.CameraController.transform.right;
            mapImage.material.SetVector("_ScaleOffset", new Vector4(scale.x, scale.y, offset.x, offset.y));
        }

        void UpdateAirdropMarkers()
        {
            var amount = 0;
            foreach (var airdrops in gameManager.AirdropManager.Airdrops)
            {
                // Airdrops outside the visible window get no marker and don't advance the index,
                // so shown markers fill the pool from the start.
                if (SetMarker(airdropMarkers, airdrops.airdropBox.transform.position, amount, out var tr) == false)
                    continue;
                // Moving it to last sibling draws the marker above the map image and the other
                // children.
                tr.SetAsLastSibling();
                amount += 1;
            }
            ClearMarkers(airdropMarkers, amount);
        }

        bool SetMarker(List<RectTransform> markers, Vector3 worldPosition, int count, out RectTransform marker)
        {
            if (GetMarkerPosition(worldPosition, out Vector2 position))
            {
                // The pool grows as on the full map: when the index reaches the list size the
                // first marker is cloned.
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
                return true;
            }

            marker = null;
            return false;
        }

        void ClearMarkers(List<RectTransform> markers, int count)
        {
            for (int i = count; i < markers.Count; i += 1)
            {
                markers[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Maps a world position to image coordinates relative to the player, with the shown range
        /// spanning the image width: range 100, width 200 and an airdrop 30 units east give x = 60.
        /// Positions beyond half the width or height return false, which hides that marker.
        /// </summary>
        bool GetMarkerPosition(Vector3 worldPosition, out Vector2 position)
        {
            float r = gameManager.World.ModifiedMinimapRange;
            var playerPos = gameManager.AvatarManager.LocalAvatar.character.transform.position;
            Vector3 offset = worldPosition - playerPos;
            float width = mapImage.rectTransform.rect.width;
            float height = mapImage.rectTransform.rect.height;
            position.x = offset.x / r * width;
            position.y = offset.z / r * height;
            if (Math.Abs(position.x) > width * 0.5f || Math.Abs(position.y) > height * 0.5f)
            {
                return false;
            }

            return true;
        }

        void SetMarkerRotation(Transform marker, Transform player)
        {
            // Pitch and roll of the character are ignored; only its yaw turns the marker.
            float yRotation = player.rotation.eulerAngles.y;
            marker.rotation = Quaternion.Euler(0f, 0f, -yRotation);
        }

        void UpdateNearEnemiesAmountLabel()
        {
            var playerAvatar = gameManager.AvatarManager.LocalAvatar;
            // The timer only advances while Update reaches this call, that is while the minimap is
            // shown and a local avatar exists.
            lastEnemiesUpdateTime += Time.deltaTime;
            if (lastEnemiesUpdateTime < enemiesUpdateInterval)
            {
                return;
            }

            lastEnemiesUpdateTime = 0;
            if (playerAvatar != null)
            {
                var amount = 0;
                for (var index = 0; index < gameManager.AvatarManager.avatars.Count; index++)
                {
                    var avatar = gameManager.AvatarManager.avatars[index];
                    // Counts every other avatar not in Dead state and closer than 50 units, with
                    // no further filter.
                    if (avatar.isLocalAvatar || avatar.CurrentState == AvatarController.State.Dead ||
                        playerAvatar.character.transform.position.SqrDistance(avatar.character.transform.position) >=
                        enemiesScanSqrDst) continue;
                    amount++;
                }

                radar.SetEnemiesAmount(amount);
            }
            else
            {
                radar.SetEnemiesAmount(0);
            }
        }

        /// <summary>
        /// Shows the nearby count; zero hides the figure image and blanks the label instead of
        /// showing 0.
        /// </summary>
        class Radar
        {
            private Image humanImage;
            private ITextMeshProUGUIAdapter label;

            public Radar(Transform transform)
            {
                humanImage = transform.FindChildComponent<Image>("HumanImg");
                label = transform.FindChildComponent<ITextMeshProUGUIAdapter>("NearEnemiesCountText");
            }

            public void SetEnemiesAmount(int amount)
            {
                humanImage.enabled = amount != 0;
                label.Text = amount == 0 ? String.Empty : amount.ToString();
            }
        }
    }
}
