using System.Text;
using UnityEngine;

namespace Client
{
    /// <summary>
    /// Small helpers the game shares: ground-plane distance, layers of a whole hierarchy and
    /// random text.
    /// </summary>
    internal static class Utility
    {
        private const string RandomStringCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>
        /// The distance between two points on the ground plane; height is ignored.
        /// </summary>
        internal static float DistanceXZ(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x;
            float dz = a.z - b.z;
            return Mathf.Sqrt(dx * dx + dz * dz);
        }

        internal static void SetLayerRecursively(GameObject gameObject, int layer)
        {
            gameObject.layer = layer;
            foreach (Transform child in gameObject.transform)
            {
                SetLayerRecursively(child.gameObject, layer);
            }
        }

        /// <summary>
        /// Letters and digits picked at random.
        /// </summary>
        internal static string RandomString(int length)
        {
            var builder = new StringBuilder(length);
            for (int i = 0; i < length; i++)
            {
                builder.Append(RandomStringCharacters[Random.Range(0, RandomStringCharacters.Length)]);
            }
            return builder.ToString();
        }
    }
}
