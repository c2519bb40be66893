/*
 * Defines a region of size corners in local XZ and tests whether world points fall inside it.
 * Awake turns each edge into a world-space half-plane with a horizontal normal. IsInsideBrush
 * accepts a point only on the inner side of every edge, which matches the polygon when it is
 * convex and wound clockwise seen from above. OnDrawGizmos draws the region as a prism up to
 * height and colours it by that winding check.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Client.Game;

namespace Client.MonoBehaviours
{
    [Serializable]
    public class PhyBrush : MonoBehaviour
    {
        public GameZoneType gameZone;

        /// <summary>
        /// Number of corners; Awake and the gizmo read positions 0 to size - 1.
        /// </summary>
        public int size = 4;
        /// <summary>
        /// Only the gizmo uses this; the inside test ignores height.
        /// </summary>
        public float height = 1f;
        [SerializeField] public List<Vector2> positions;

        private static Color goodColor = Color.green;
        private static Color invalidColor = Color.magenta;
        private static Color errorColor = Color.red;
        private static Vector3 BorderSize = new Vector3(.2f, .2f, .2f);


        /// <summary>
        /// Filled in Awake, so IsInsideBrush needs Awake to have run.
        /// </summary>
        [NonSerialized]
        private Plane[] planes;

        private void Awake()
        {
            planes = new Plane[size];
            Vector3[] newPos = new Vector3[size];
            for (int i = 0; i < newPos.Length; ++i)
            {
                int next = i + 1;
                if (next >= size) next -= size;

                newPos[i] = new Vector3(positions[i].x, 0, positions[i].y);
                newPos[next] = new Vector3(positions[next].x, 0, positions[next].y);
                // Corners are rotated and moved by the transform, but not scaled.
                newPos[i] = transform.rotation * newPos[i];
                newPos[next] = transform.rotation * newPos[next];
                newPos[i] = newPos[i] + transform.position;
                newPos[next] = newPos[next] + transform.position;
                // Zeroing y keeps every edge in the XZ plane.
                newPos[i].y = 0;
                newPos[next].y = 0;

                Vector3 between = newPos[next] - newPos[i];

                // Left perpendicular of the edge in XZ. Points on its right pass, so for corners
                // (0,0), (0,1), (1,1), (1,0) the first edge's normal is (-1, 0) and the square
                // lies on +x.
                planes[i].normal = new Vector3(-between.z, 0, between.x);
                planes[i].normal.Normalize();
                planes[i].dist = Vector3.Dot(planes[i].normal, newPos[i]);
            }
        }

        public bool IsInsideBrush(Vector3 point)
        {
            foreach (var plane in planes)
            {
                // A point on an edge counts as inside, and y plays no part because every normal is
                // horizontal.
                if (Vector3.Dot(plane.normal, point) > plane.dist)
                {
                    return false;
                }
            }

            return true;
        }

        private void OnDrawGizmos()
        {
            // Strips pitch and roll from the real transform each time gizmos draw, keeping only
            // rotation about Y.
            Vector3 rot = transform.rotation.eulerAngles;
            rot.x = 0;
            rot.z = 0;
            transform.rotation = Quaternion.Euler(rot);

            if (positions == null) return;
            Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);

            Gizmos.color = goodColor;
            Color validIfDrawn = goodColor;

            for (int i = size - 1; i >= 0; --i)
            {
                int next = i + 1;
                if (next >= size) next -= size;
                int prev = i - 1;
                if (prev < 0) prev += size;

                Vector2 prevSide = positions[i] - positions[prev];
                Vector2 nextSide = positions[next] - positions[i];

                Vector2 normal = prevSide;
                normal.x = -prevSide.y;
                normal.y = prevSide.x;
                // A left turn at corner i breaks the clockwise convex shape the inside test needs,
                // so the whole brush is drawn magenta.
                if (Vector2.Dot(normal, nextSide) > 0)
                {
                    validIfDrawn = invalidColor;
                    break;
                }
            }

            bool errorFound = false;
            for (int i = size - 1; i >= 0; --i)
            {
                int next = i + 1;
                if (next >= size) next -= size;
                int prev = i - 1;
                if (prev < 0) prev += size;

                Vector2 prevSide = positions[i] - positions[prev];
                Vector2 nextSide = positions[next] - positions[i];

                Vector2 normal = prevSide;
                normal.x = -prevSide.y;
                normal.y = prevSide.x;
                // Walking corners downward, the edge from i to next is red when corner i turns
                // left, or when next turned left on the previous step; otherwise it takes the
                // overall colour.
                if (Vector2.Dot(normal, nextSide) > 0)
                {
                    Gizmos.color = errorColor;
                    errorFound = true;
                }
                else
                {
                    Gizmos.color = errorFound ? errorColor : validIfDrawn;
                    errorFound = false;
                }

                Gizmos.DrawLine(new Vector3(positions[i].x, 0, positions[i].y), new Vector3(positions[next].x, 0, positions[next].y));
                Gizmos.DrawLine(new Vector3(positions[i].x, height, positions[i].y), new Vector3(positions[next].x, height, positions[next].y));
                // A vertical post and two cubes mark each corner at the bottom and at height.
                Gizmos.DrawLine(new Vector3(positions[i].x, 0, positions[i].y), new Vector3(positions[i].x, height, positions[i].y));
                Gizmos.DrawCube(new Vector3(positions[i].x, 0, positions[i].y), BorderSize);
                Gizmos.DrawCube(new Vector3(positions[i].x, height, positions[i].y), BorderSize);
            }
        }

        /// <summary>
        /// Half-plane: points with Dot(normal, p) up to dist are inside.
        /// </summary>
        public struct Plane
        {
            public Vector3 normal;
            public float dist;
        }
    }
}
