/*
 * Each frame, takes the first two vertices of the attached mesh and moves them into world space
 * using the object's transform. It then publishes their X and Z coordinates as one global shader
 * vector. In the editor, the property id and vertex array are read again every frame, so mesh or
 * component changes show up without a new Awake.
 */
using UnityEngine;

namespace Client.MainMenu.UI.WorldMap
{
	[ExecuteInEditMode]
	public sealed class WorldMapCloudMask : MonoBehaviour
	{
		private int propertyId;

		private Vector3[] vertices;

		private void Awake()
		{
			propertyId = Shader.PropertyToID("_WorldMapCloudMaskTransform");
			vertices = ((Component)this).GetComponent<MeshFilter>().sharedMesh.vertices;
		}

		private void Update()
		{
			if (Application.isEditor)
			{
				propertyId = Shader.PropertyToID("_WorldMapCloudMaskTransform");
				vertices = ((Component)this).GetComponent<MeshFilter>().sharedMesh.vertices;
			}
			Matrix4x4 localToWorldMatrix = ((Component)this).transform.localToWorldMatrix;
			Vector3 worldVertex0 = localToWorldMatrix.MultiplyPoint3x4(vertices[0]);
			Vector3 worldVertex1 = localToWorldMatrix.MultiplyPoint3x4(vertices[1]);
			// Packed as (x0, x1, z0, z1); Y is dropped, so shaders get only a horizontal extent.
			Shader.SetGlobalVector(propertyId, new Vector4(worldVertex0.x, worldVertex1.x, worldVertex0.z, worldVertex1.z));
		}
	}
}
