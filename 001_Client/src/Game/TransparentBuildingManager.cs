using System.Collections.Generic;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
	/// <summary>
	/// Fades out the building standing between the camera and what it looks at (the local
	/// avatar), so the avatar stays in sight, and brings it back once it no longer hides it.
	/// </summary>
	internal class TransparentBuildingManager
	{
		private const float Opacity = 0.3f;

		private static readonly int buildingLayerMask = LayerMask.GetMask("Building");

		private Renderer transparentRenderer;

		internal void Update()
		{
			Transform cameraTransform = Camera.main.transform;
			float distance = Settings.Instance.cameraSettings.mainCamOffset.magnitude;
			RaycastHit hit;
			Renderer hidingRenderer = null;
			if (Physics.Raycast(cameraTransform.position, cameraTransform.forward, out hit, distance, buildingLayerMask))
			{
				hidingRenderer = hit.collider.GetComponent<Renderer>();
			}
			if (hidingRenderer == transparentRenderer)
			{
				return;
			}
			if (transparentRenderer != null)
			{
				TransparencyManager.MakeOpaque(transparentRenderer.materials);
			}
			if (hidingRenderer != null)
			{
				TransparencyManager.MakeTransparent(hidingRenderer.materials);
				TransparencyManager.SetOpacity(hidingRenderer.materials, Opacity);
			}
			transparentRenderer = hidingRenderer;
		}
	}
}
