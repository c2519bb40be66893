using System.Collections.Generic;
using UnityEngine;

namespace Client.UI
{
    /// <summary>
    /// Keeps the number of place objects asked for, made from the place prefab and spread in a
    /// row centred on this object; cards are then moved to the places.
    /// </summary>
    public class LayoutPlacesPreparer : MonoBehaviour
    {
        [SerializeField] private Transform placePrefab;
        [SerializeField] private float spacing;

        private readonly List<Transform> places = new List<Transform>();

        public int PlacesCount
        {
            set
            {
                while (places.Count < value)
                {
                    places.Add(Instantiate(placePrefab, transform, false));
                }
                for (int i = 0; i < places.Count; i++)
                {
                    places[i].gameObject.SetActive(i < value);
                    places[i].localPosition = new Vector3((i - (value - 1) / 2f) * spacing, 0, 0);
                }
            }
        }

        public Transform this[int index]
        {
            get { return GetPlace(index); }
        }

        public Transform GetPlace(int index)
        {
            return places[index];
        }
    }
}
