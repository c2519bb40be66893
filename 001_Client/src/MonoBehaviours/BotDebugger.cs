/*
 * Holds a reference to a bot controller on a GameObject and has no behaviour of its own.
 */
using Client.Game;
using UnityEngine;

namespace Client.MonoBehaviours
{
    public class BotDebugger : MonoBehaviour
    {
        public BotManager.BotController controller;
    }
}
