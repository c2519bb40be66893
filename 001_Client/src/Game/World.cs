using UnityEngine;

namespace Client.Game
{
	/// <summary>
	/// The map's bounds in world units and its picture, as the "World" object of the match scene
	/// holds them.
	/// </summary>
	public class World : MonoBehaviour
	{
		public float left;
		public float right;
		public float bottom;
		public float top;
		public Texture map;

		/// <summary>
		/// How many world units across the minimap shows around the player.
		/// </summary>
		[SerializeField] private float minimapRange = 100f;

		internal float ModifiedMinimapRange => minimapRange;
	}
}
