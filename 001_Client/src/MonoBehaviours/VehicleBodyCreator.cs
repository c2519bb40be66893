/*
 * Keeps a clone of its own GameObject on the VehicleBody layer and copies this object's world
 * position and rotation onto it every frame. The clone is destroyed together with this object.
 */
using UnityEngine;
namespace Client.MonoBehaviours
{
    public class VehicleBodyCreator : MonoBehaviour
    {
        private GameObject body;

        internal void Init()
        {
            // The clone also carries this component, but its body field is still null because the
            // assignment happens after Instantiate returns. Its Update and OnDestroy therefore do
            // nothing.
            body = Instantiate(this.gameObject);
            Utility.SetLayerRecursively(body, LayerMask.NameToLayer("VehicleBody"));}

        /// <summary>
        /// Init must have run first, since body is only set there.
        /// </summary>
        internal void SetActive(bool active)
        {
            body.SetActive(active);
        }

        private void OnDestroy()
        {
            if (body != null) Destroy(body);
        }

        private void Update()
        {
            if (body == null) return;
            body.transform.position = this.transform.position;
            body.transform.rotation = this.transform.rotation;
        }
    }
}
