/*
 * Draws silhouettes as a full-screen effect. It renders shader pass 0 over the camera's own depth
 * into a cleared texture, downsamples that texture with passes 1 and 2, and composites it over the
 * frame with pass 3.
 */
using UnityEngine;

namespace Client.MonoBehaviours
{
	public class Silhouette : MonoBehaviour
	{
		private Material material;

		private void Start()
		{
			material = new Material(Shader.Find("Custom/Silhouette"));
		}

		[ImageEffectOpaque]
		void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
			RenderTexture orgDepth = RenderTexture.GetTemporary(source.width, source.height);
			// The temporary color buffer is paired with the scene's depth buffer, so pass 0 is
			// depth-tested against what the camera already drew. Only the color is cleared; depth
			// is kept.
			Graphics.SetRenderTarget(orgDepth.colorBuffer, source.depthBuffer);
			GL.Clear(false, true, Color.clear);

			Graphics.Blit (null, material, 0);



			// For example, a 1920x1080 source becomes 1920x540 here and then 960x540 below.
			RenderTexture first = RenderTexture.GetTemporary(source.width, source.height / 2);
			Graphics.Blit(orgDepth, first, material, 1);
			RenderTexture.ReleaseTemporary(orgDepth);

			orgDepth = RenderTexture.GetTemporary(source.width / 2, source.height / 2);
			Graphics.Blit(first, orgDepth, material, 2);
			RenderTexture.ReleaseTemporary(first);



			// Each temporary texture is released right after its last read, so only the final
			// half-size result is still held during compositing.
			material.SetTexture("_SilhouetteTex", orgDepth);
			Graphics.Blit(source, destination, material, 3);

			RenderTexture.ReleaseTemporary(orgDepth);
		}
	}
}
