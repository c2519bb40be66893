/*
 * Renders the world map through a dedicated camera into a shared render texture that other code
 * reads through static members. Outside code sets textureSize and renderEnabled; each Update then
 * turns the camera on or off, recreates the texture when the rounded size changes, and fits an
 * orthographic view to the map's scale. One instance is registered in Awake for point conversion.
 * OnDestroy clears that instance and the static state and releases the texture.
 */
using UnityEngine;

namespace Client.MainMenu.UI.WorldMap
{
    public class WorldMapTextureRenderer : MonoBehaviour
    {
        /// <summary>
        /// Static, so it stays set across scenes until OnDestroy clears it.
        /// </summary>
        internal static bool renderEnabled;
        internal static Vector2 textureSize = Vector2.zero;

        private static WorldMapTextureRenderer instance;
        internal static RenderTexture WorldMapRenderTexture { get; private set; }

        public Camera renderCamera;
        public Transform map;

        /// <summary>
        /// Returns viewport coordinates of the render camera, 0 to 1 across the texture. It needs a
        /// registered instance, so it is usable only between Awake and OnDestroy.
        /// </summary>
        internal static Vector3 WorldMapPointToTexUv(Vector3 worldPoint)
        {
            return instance.renderCamera.WorldToViewportPoint(worldPoint);
        }

        private void CreateTexture()
        {
            // Sizes are rounded here the same way Update compares them, so a fractional size like
            // 300.6 yields a 301 texture that is kept across frames.
            WorldMapRenderTexture = new RenderTexture(Mathf.RoundToInt(textureSize.x), Mathf.RoundToInt(textureSize.y), 16, RenderTextureFormat.ARGB32);
            renderCamera.targetTexture = WorldMapRenderTexture;
        }

        private void Awake()
        {
            // A second instance is not registered, but its own Update still runs on its own
            // camera.
            if (instance != null)
            {
                Debug.LogWarning("Multiple WorldMapTextureRenderer instances!");
            }
            else
            {
                instance = this;
            }
        }

        private void OnDestroy()
        {
            // Static values are reset here so a later instance starts with no size, rendering off
            // and no texture.
            instance = null;
            textureSize = Vector2.zero;
            renderEnabled = false;

            if (WorldMapRenderTexture != null)
            {
                WorldMapRenderTexture.Release();
                WorldMapRenderTexture = null;
            }
        }

        private void Update()
        {
            // A size below one pixel on either axis turns the camera off, whatever renderEnabled
            // says.
            if (textureSize.x < 1.0f || textureSize.y < 1.0f)
            {
                renderCamera.enabled = false;
                return;
            }

            renderCamera.enabled = renderEnabled;

            if (!renderEnabled)
                return;

            if (WorldMapRenderTexture == null)
            {
                CreateTexture();
            }
            else if (WorldMapRenderTexture.width != Mathf.RoundToInt(textureSize.x) ||
                WorldMapRenderTexture.height != Mathf.RoundToInt(textureSize.y))
            {
                // The old texture is released before it is replaced, so its GPU memory is not held
                // until collection.
                WorldMapRenderTexture.Release();
                CreateTexture();
            }

            var mapWidth = map.localScale.x;
            var mapHeight = map.localScale.y;

            var widthToHeightRatio = mapWidth / mapHeight;
            var cameraAspect = renderCamera.aspect;

            // Fit the whole map: a narrower camera than the map is bound by width, otherwise by
            // height. For a 20x10 map and aspect 1.6, size is 20/1.6*0.5 = 6.25.
            if (cameraAspect < widthToHeightRatio)
            {
                renderCamera.orthographicSize = mapWidth / cameraAspect * 0.5f;
            }
            else
            {
                renderCamera.orthographicSize = mapHeight * 0.5f ;
            }

            // With size 6.25 and aspect 1.6 the camera is placed at (10, 10, -6.25); x is half the
            // view width.
            var cameraPos = new Vector3(renderCamera.orthographicSize * cameraAspect, 10, -renderCamera.orthographicSize);
            renderCamera.transform.position = cameraPos;
        }
    }
}
