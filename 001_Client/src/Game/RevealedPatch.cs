/*
 * Holds a patch index, an expiry time and an opacity value.
 */
using UnityEngine;

namespace Client.Game
{
    class RevealedPatch
    {
        public int patchIndex;
        public float endTime;
        public float opacity;
    }
}
