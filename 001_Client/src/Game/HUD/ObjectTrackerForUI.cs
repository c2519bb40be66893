/*
 * Keeps a UI element on the HUD canvas over a world object and can place a marker prefab under
 * that object. Callers set the UI element with SetUITarget and the world object with Target, then
 * call Update each frame to move the element to the object's screen point plus Offset.
 */
using UnityEngine;
using Client.UI;

namespace Client.Game.HUD
{
    class ObjectTrackerForUI
    {

		private Canvas canvas;
        private Camera camera;
        private GameObject round;
        private Transform roundPrefab;

		RectTransform uiObjTransform;
        public Vector2 Offset { get; set; }
        private Transform target; // Object to track

        public ObjectTrackerForUI(Canvas canvas, Camera camera)
        {
			this.canvas = canvas;
			this.camera = camera;

			roundPrefab = Resources.Load<Transform>(ResourcesInfo.roundPrefabPath);
        }

        

        public void Update()
        {
            if (uiObjTransform == null || target == null) 
                return;

			SetTargetWorldPoint(target.position);
        }

		public void SetTargetWorldPoint(Vector3 point)
		{
			// Screen pixels are divided by the canvas scale factor to get canvas units: with scale
			// 2, screen point (800, 600) becomes (400, 300) before Offset is added. This uses
			// Camera.main, not the camera passed to the constructor.
			Vector3 screenPos = Camera.main.WorldToScreenPoint(point) / canvas.scaleFactor;
			uiObjTransform.anchoredPosition = new Vector2(screenPos.x, screenPos.y) + Offset;
		}

        public void  SetUITarget(RectTransform uiObjectTransform)
        {
			uiObjTransform = uiObjectTransform;
            uiObjectTransform.SetParent(canvas.transform, false);

			// Zero anchors make anchoredPosition measure from the canvas's bottom-left corner,
			// which matches screen coordinates.
			uiObjectTransform.anchorMin = uiObjectTransform.anchorMax = Vector2.zero;
        }

        public Transform Target 
		{
			get
			{
				return target;
			}
			set
			{
				// The check reads the previous target, so the marker is hidden only when no target
				// was held before the new one is stored.
				if(target == null)
					HideRound();

				target = value;
			}
		}

        public void ShowRound()
        {
			if (target == null)
				return;
			
            if(round == null)
            {
				round = GameObject.Instantiate(roundPrefab).gameObject;
            }

            round.gameObject.SetActive(false);

            // Parenting to the target makes the marker follow it. It is then placed 0.05 units
            // above the target's position.
            round.transform.SetParent(target);

            
            round.transform.position = target.transform.position + new Vector3(0, 0.05f, 0);
            round.SetActive(true);
        }

        public void HideRound()
        {
            if (round == null) 
				return;

            round.SetActive(false);
        }
    }
}
