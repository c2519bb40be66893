using UnityEngine;

namespace Client.Game
{
	/// <summary>
	/// Switches the game's materials between their opaque and transparent modes and sets their
	/// opacity, for stealth fades and hidden chests.
	/// </summary>
	internal static class TransparencyManager
	{
		private const string TransparentProperty = "_Transparent";
		private const string OpacityProperty = "_Opacity";

		internal static void MakeTransparent(Material material)
		{
			material.SetFloat(TransparentProperty, 1f);
		}

		/// <summary>
		/// An opaque material is drawn at full opacity.
		/// </summary>
		internal static void MakeOpaque(Material material)
		{
			material.SetFloat(TransparentProperty, 0f);
			material.SetFloat(OpacityProperty, 1f);
		}

		internal static void SetOpacity(Material material, float opacity)
		{
			material.SetFloat(OpacityProperty, opacity);
		}

		internal static void MakeTransparent(Material[] materials)
		{
			foreach (Material material in materials)
			{
				MakeTransparent(material);
			}
		}

		internal static void MakeOpaque(Material[] materials)
		{
			foreach (Material material in materials)
			{
				MakeOpaque(material);
			}
		}

		internal static void SetOpacity(Material[] materials, float opacity)
		{
			foreach (Material material in materials)
			{
				SetOpacity(material, opacity);
			}
		}
	}
}
