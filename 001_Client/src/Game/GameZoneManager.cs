/*
 * Finds which game zone a world point lies in, using the PhyBrush components under the GameZones
 * scene object, gathered once at construction. GetZoneType returns the gameZone of the first brush
 * in that array that contains the point, or None when none matches or GameZones was not found.
 */
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
    public class GameZoneManager
    {
        PhyBrush[] brushes;
        GameManager gameManager;

        internal GameZoneManager(GameManager gameManager)
        {
            this.gameManager = gameManager;

            var zonesGroup = GameObject.Find("GameZones");
            brushes = zonesGroup?.transform.GetComponentsInChildren<PhyBrush>();
        }

        public GameZoneType GetZoneType(Vector3 point)
        {
            if (brushes != null)
            {
                foreach (var brush in brushes)
                {
                    if (brush.IsInsideBrush(point))
                    {
                        return brush.gameZone;                        
                    }
                }
            }

            return GameZoneType.None;
        }
    }
}
