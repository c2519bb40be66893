using System.Collections.Generic;
using UnityEngine;

namespace Client.UI.Concealers.Builders
{
    /// <summary>
    /// Queues the items picked up in a frame and shows a message line for each.
    /// </summary>
    internal class PickUpIndicator : MonoBehaviour
    {
        [SerializeField] private PickUpMessageObject messagePrefab;

        private readonly Queue<PickUpMessageObject.MessageParams> queue = new Queue<PickUpMessageObject.MessageParams>();

        public void Enqueue(PickUpMessageObject.MessageParams messageParams)
        {
            queue.Enqueue(messageParams);
        }

        public void ShowEnqueuedItems()
        {
            while (queue.Count > 0)
            {
                var message = Instantiate(messagePrefab, transform, false);
                message.gameObject.SetActive(true);
                message.Show(queue.Dequeue());
            }
        }
    }
}
