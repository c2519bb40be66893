using System;
using Client.Analytics;
using UnityEngine;
using UnityEngine.UI;
using Client.MonoBehaviours;
using Client.UI;

namespace Client.Game.HUD
{
    /// <summary>
    /// Plane-flight screen. The plane crosses the landing zone on the map along a random spawn
    /// direction, and the player drops at any point while the plane is inside the zone. Reaching
    /// the end of the path drops automatically.
    /// </summary>
    sealed class LandingScreen
    {
        #region SETTINGS

        /// <summary>
        /// Fraction of the path covered per second, so a full crossing takes 20 seconds at most.
        /// Frames are capped at 0.1 s, so slow frames lengthen that time.
        /// </summary>
        private const float PlaneSpeed = 0.05f;
        /// <summary>
        /// The camera starts 0.3 along the path and advances 0.008 per second, so it runs ahead of
        /// the plane, which starts at 0.
        /// </summary>
        private const float CamSpeed = 0.008f;

        #endregion

        #region Private Fields

        private readonly MultiplayerGameManager multiplayerGameManager;
        private bool spawned;
        private GameObject landingCanvasObj;
        private Canvas canvas;
        private RectTransform planeIcon;
        private MapButton mapButton;
        private RectTransform mapButtonRectTransform;
        private Button dropButton;
        private Image dropButtonImage;
        private ITextMeshProUGUIAdapter dropButtonText;
        private RectTransform trajectoryLine1;
        private RectTransform trajectoryLine2;
        private Material trajectory2Material;
        private float camMove = 0.3f;
        private bool spawnPointInitialized;
        private Vector2 cross1;
        private Vector2 cross2;
        private float moveProgress;
        private readonly Vector3[] cornersBuffer = new Vector3[4];
        private bool lastInZone = false;

        #endregion

        internal LandingScreen(MultiplayerGameManager multiplayerGameManager)
        {
            this.multiplayerGameManager = multiplayerGameManager;
            landingCanvasObj = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/HUD/LandingCanvas"));
            canvas = landingCanvasObj.GetComponent<Canvas>();
            mapButton = landingCanvasObj.GetComponentInChildren<MapButton>();
            mapButton.SetMapIcon(this.multiplayerGameManager.locationId);
            mapButtonRectTransform = (RectTransform)mapButton.transform;

            dropButton = landingCanvasObj.transform.Find<Button>("LandingScreen/DropButton/Button");
            dropButton.interactable = false;
            dropButton.onClick.AddListener(Drop);
            dropButtonImage = dropButton.GetComponent<Image>();
            dropButtonText = dropButton.transform.Find<ITextMeshProUGUIAdapter>("Text");

            trajectoryLine1 = (RectTransform)landingCanvasObj.transform.Find("LandingScreen/MapButton/Trajectory1");
            trajectoryLine1.gameObject.SetActive(false);
            trajectoryLine2 = (RectTransform)trajectoryLine1.transform.Find("Trajectory2");
            trajectory2Material = trajectoryLine2.GetComponent<Image>().material;
            // The landing mask texture drives both the shader mask here and the pixel sampling in
            // GetLastDropPoint.
            trajectory2Material.SetTexture("_MaskTex", mapButton.locationData[multiplayerGameManager.locationId].landingMask);
            
            planeIcon = (RectTransform)trajectoryLine1.transform.Find("PlaneIcon");
            UpdateDropButton();

            // Shows only the label set for the current location. The loop stops at the first
            // missing index, so the numbering must have no gaps.
            for (var child = 0;; child++)
            {
                var go = mapButton.transform.Find("LabelsLocation" + child);
                if (go == null)
                    break;
                
                go.gameObject.SetActive(child == multiplayerGameManager.locationId);
            }
        }

        internal void Update()
        {
            // Nothing happens until the game manager is ready, and nothing at all after the drop.
            if (spawned || !multiplayerGameManager.IsReady)
                return;

            if (!spawnPointInitialized)
            {
                spawnPointInitialized = true;

                planeIcon.gameObject.SetActive(true);
                var spawnPoints = (RectTransform)landingCanvasObj.transform.Find("LandingScreen/MapButton/SpawnPointsLocation" + multiplayerGameManager.locationId);
                // The spawn point comes from the shared game random generator, so it depends on
                // that generator's state.
                var spawnPoint = (RectTransform)spawnPoints.GetChild(multiplayerGameManager.random.NextInt(0, spawnPoints.childCount));
                var angle = spawnPoint.localRotation.eulerAngles.z * Mathf.Deg2Rad;
                GetLastDropPoint(spawnPoint.anchorMin, new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)));

                planeIcon.anchorMin = spawnPoint.anchorMin;
                planeIcon.anchorMax = spawnPoint.anchorMax;
                planeIcon.anchoredPosition = Vector3.zero;
                
                var dir = (cross2 - cross1).normalized;
                var trajectoryAngle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                var trajectoryRotation = Quaternion.Euler(0, 0, trajectoryAngle);
                
                trajectoryLine1.gameObject.SetActive(true);
                trajectoryLine1.anchorMin = cross1;
                trajectoryLine1.anchorMax = trajectoryLine1.anchorMin;
                trajectoryLine1.anchoredPosition = Vector3.zero;
                trajectoryLine1.localRotation = trajectoryRotation;

                Main.SendAnalyticsEventGlobal(new AnalyticsData("PlaneFlewOut"));
            }

            var deltatime = Time.deltaTime;
            // Capping the frame time keeps a single hitch from moving the plane and the camera
            // more than 0.1 s worth.
            if (deltatime > 0.1f)
            {
                deltatime = 0.1f;
            }

            moveProgress += PlaneSpeed * deltatime;
            if (moveProgress > 1f)
            {
                moveProgress = 1f;
            }

            camMove += CamSpeed * deltatime;
            if (camMove > 1f)
            {
                camMove = 1f;
            }
            var mapPos = Vector2.LerpUnclamped(cross1, cross2, moveProgress);

            mapButton.SetPos(multiplayerGameManager.locationId, mapPos);
            planeIcon.anchorMin = new Vector2(moveProgress, 0.5f);
            planeIcon.anchorMax = planeIcon.anchorMin;
            planeIcon.anchoredPosition = (Vector2) Vector3.zero;
            
            trajectoryLine2.anchorMin = new Vector2(moveProgress, 0f);
            trajectoryLine2.anchoredPosition = (Vector2) Vector3.zero;
            
            var inZone = mapButton.IsInZone(multiplayerGameManager.locationId, mapPos);
            if (inZone != lastInZone)
            {
                lastInZone = inZone;
                UpdateDropButton();
            }
            
            mapButtonRectTransform.GetWorldCorners( cornersBuffer);
            // Sets the line length to the map's on-screen width times the normalised path length.
            // Dividing by the canvas scale factor converts that length into canvas units.
            trajectoryLine1.sizeDelta = new Vector2( (cornersBuffer[2].x - cornersBuffer[0].x) * (cross2 - cross1).magnitude / canvas.scaleFactor, trajectoryLine1.sizeDelta.y);

            var s0 = RectTransformUtility.WorldToScreenPoint(null, cornersBuffer[0]);
            var s1 = RectTransformUtility.WorldToScreenPoint(null, cornersBuffer[2]);
            trajectory2Material.SetVector("_MaskWorldBorders", new Vector4(s0.x, s0.y, s1.x, s1.y));
            // Yaw is derived from the line's screen rotation, offset by 90° and negated, to line
            // up the 3D camera with the 2D path.
            multiplayerGameManager.CameraController.SetPlaneCameraTransform(GetWorldByPlanePos(camMove), Quaternion.Euler(0, (trajectoryLine1.rotation.eulerAngles.z - 90f) * -1f, 0f));

            if (moveProgress >= 1f)
            {
                Drop();
            }
        }

        private void UpdateDropButton()
        {
            dropButton.interactable = lastInZone;
            // Out of the zone, the button is disabled and tinted red, (255,100,100).
            dropButtonImage.color = lastInZone ? (Color32)Color.white : new Color32(255, 100, 100, 255);
            dropButtonText.Color = lastInZone ? (Color32)Color.white : new Color32(255, 100, 100, 255);
            dropButtonText.Text = LocalizationManager.GetLocalizedValue(lastInZone ? "dropButton" : "dropButtonUnavailable");
        }

        /// <summary>
        /// Walks from the start pixel along dir in 2-pixel steps. cross1 is the first mask pixel
        /// with red above 0.05 and cross2 the next one with red below 0.05, both normalised to
        /// 0..1. If the zone is never found, cross1 and cross2 stay at (0,0) and (1,1).
        /// </summary>
        private void GetLastDropPoint(Vector2 start, Vector2 dir)
        {
            cross1 = new Vector2(0f, 0f);
            cross2 = new Vector2(1f, 1f);
            var startPixel = new Vector2(start.x * mapButton.locationData[multiplayerGameManager.locationId].landingMask.width, start.y * mapButton.locationData[multiplayerGameManager.locationId].landingMask.height);
            int step = 2;
            bool enteredZone = false;
            while (true)
            {
                Vector2 probe = startPixel + dir * step;
                step += 2;
                // Leaving the texture through an edge that the walk moves away from ends it; a
                // start beyond a lower edge walks in first.
                if (probe.x < 0f && dir.x <= 0f || probe.y < 0f && dir.y <= 0f || probe.x >= mapButton.locationData[multiplayerGameManager.locationId].landingMask.width || probe.y >= mapButton.locationData[multiplayerGameManager.locationId].landingMask.height)
                {
                    break;
                }
                if (enteredZone)
                {
                    if (mapButton.locationData[multiplayerGameManager.locationId].landingMask.GetPixel((int)probe.x, (int)probe.y).r < 0.05f)
                    {
                        cross2 = new Vector2(probe.x / mapButton.locationData[multiplayerGameManager.locationId].landingMask.width, probe.y / mapButton.locationData[multiplayerGameManager.locationId].landingMask.height);
                        break;
                    }
                }
                else if (mapButton.locationData[multiplayerGameManager.locationId].landingMask.GetPixel((int)probe.x, (int)probe.y).r > 0.05f)
                {
                    enteredZone = true;
                    cross1 = new Vector2(probe.x / mapButton.locationData[multiplayerGameManager.locationId].landingMask.width, probe.y / mapButton.locationData[multiplayerGameManager.locationId].landingMask.height);
                }
            }
        }

        /// <summary>
        /// Maps a fraction along the path to world XZ using the World bounds. Values outside 0..1
        /// extrapolate past the path ends.
        /// </summary>
        private Vector3 GetWorldByPlanePos(float move)
        {
            Vector2 cross = Vector2.LerpUnclamped(cross1, cross2, move);
            return new Vector3(Mathf.LerpUnclamped(multiplayerGameManager.World.left, multiplayerGameManager.World.right, cross.x), 0, Mathf.LerpUnclamped(multiplayerGameManager.World.bottom, multiplayerGameManager.World.top, cross.y));
        }

        private void Drop()
        {
            // The analytics event is sent on every call, including the automatic drop and any
            // repeat call after spawning.
            Main.SendAnalyticsEventGlobal(new AnalyticsData("LandButtonPressed"));
            if (spawned)
                return;
            spawned = true;

            var position = GetWorldByPlanePos(moveProgress);
            multiplayerGameManager.SpawnLocalAvatar(position, trajectoryLine1.rotation.eulerAngles.z);

            // Once the canvas is destroyed, every UI reference is cleared. Update must not reach
            // them afterwards, and the spawned flag keeps it from doing so.
            UnityEngine.Object.Destroy(landingCanvasObj);
            landingCanvasObj = null;
            canvas = null;
            planeIcon = null;
            mapButton = null;
            mapButtonRectTransform = null;
            dropButton = null;
            trajectoryLine1 = null;
            trajectoryLine2 = null;
            trajectory2Material = null;
            dropButtonImage = null;
            dropButtonText = null;
        }

    }
}
