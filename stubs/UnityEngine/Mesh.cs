// Stand-in for the Unity engine (not Unity's code): meshes, mesh colliders and the raycasts against them.
// The raycast is real: every active MeshCollider's triangles are intersected in its own space.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] ownVertices = new Vector3[0];
        int[] ownTriangles = new int[0];
        Vector2[] ownUv = new Vector2[0];
        Vector3[] ownNormals = new Vector3[0];

        // Every array is copied in and out, so a caller's array never aliases the mesh.
        public Vector3[] vertices { get { return (Vector3[])ownVertices.Clone(); } set { ownVertices = (Vector3[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])ownUv.Clone(); } set { ownUv = (Vector2[])value.Clone(); } }
        public Vector3[] normals { get { return (Vector3[])ownNormals.Clone(); } set { ownNormals = (Vector3[])value.Clone(); } }

        public int[] triangles
        {
            get { return (int[])ownTriangles.Clone(); }
            set
            {
                if (value.Length % 3 != 0 || value.Any(i => i < 0 || i >= ownVertices.Length))
                    throw new ArgumentException("Triangles reference vertices out of bounds.");
                ownTriangles = (int[])value.Clone();
            }
        }

        public void Clear()
        {
            ownVertices = new Vector3[0];
            ownTriangles = new int[0];
            ownUv = new Vector2[0];
            ownNormals = new Vector3[0];
        }

        // Local bounds of the vertices.
        public Bounds bounds
        {
            get
            {
                if (ownVertices.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
                Bounds b = new Bounds(ownVertices[0], Vector3.zero);
                foreach (Vector3 v in ownVertices) b.Encapsulate(v);
                return b;
            }
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class MeshCollider : Component
    {
        Mesh shared;
        Vector3[] vertices = new Vector3[0];
        // Each triangle as a corner and its two edges from that corner, 9 floats a triangle.
        float[] corners = new float[0];
        Bounds localBounds;

        // The shape is taken when the mesh is assigned: a later change to the mesh reaches the
        // collider only when it is assigned again.
        public Mesh sharedMesh
        {
            get { return shared; }
            set
            {
                shared = value;
                vertices = value == null ? new Vector3[0] : value.vertices;
                int[] triangles = value == null ? new int[0] : value.triangles;
                localBounds = value == null ? new Bounds() : value.bounds;
                corners = new float[triangles.Length * 3];
                for (int i = 0; i + 2 < triangles.Length; i += 3)
                {
                    Vector3 a = vertices[triangles[i]], e1 = vertices[triangles[i + 1]] - a, e2 = vertices[triangles[i + 2]] - a;
                    new float[] { a.x, a.y, a.z, e1.x, e1.y, e1.z, e2.x, e2.y, e2.z }.CopyTo(corners, i * 3);
                }
            }
        }

        // World-space bounds of the collider's vertices.
        public Bounds bounds
        {
            get
            {
                if (vertices.Length == 0) return new Bounds(transform.position, Vector3.zero);
                Bounds b = new Bounds(transform.TransformPoint(vertices[0]), Vector3.zero);
                foreach (Vector3 v in vertices) b.Encapsulate(transform.TransformPoint(v));
                return b;
            }
        }

        // The nearest hit of the ray on this collider, if any: Moeller-Trumbore on every triangle,
        // in the collider's own space.
        internal bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = new RaycastHit();
            Vector3 o = transform.InverseTransformPoint(ray.origin);
            Vector3 d = transform.InverseTransformVector(ray.direction);
            if (corners.Length == 0 || !HitsBox(o, d)) return false;

            float nearest = float.PositiveInfinity, nearestU = 0, nearestV = 0;
            int nearestIndex = -1;
            float[] c = corners;
            for (int i = 0; i < c.Length; i += 9)
            {
                float e1x = c[i + 3], e1y = c[i + 4], e1z = c[i + 5], e2x = c[i + 6], e2y = c[i + 7], e2z = c[i + 8];
                float px = d.y * e2z - d.z * e2y, py = d.z * e2x - d.x * e2z, pz = d.x * e2y - d.y * e2x;
                float det = e1x * px + e1y * py + e1z * pz;
                if (det > -1e-12f && det < 1e-12f) continue;
                float inv = 1 / det;
                float sx = o.x - c[i], sy = o.y - c[i + 1], sz = o.z - c[i + 2];
                float u = (sx * px + sy * py + sz * pz) * inv;
                if (u < 0 || u > 1) continue;
                float qx = sy * e1z - sz * e1y, qy = sz * e1x - sx * e1z, qz = sx * e1y - sy * e1x;
                float v = (d.x * qx + d.y * qy + d.z * qz) * inv;
                if (v < 0 || u + v > 1) continue;
                float t = (e2x * qx + e2y * qy + e2z * qz) * inv;
                if (t < 0 || t >= nearest) continue;
                nearest = t;
                nearestU = u;
                nearestV = v;
                nearestIndex = i;
            }
            if (nearestIndex < 0) return false;

            // Taken on the triangle itself, so a point on a flat face has that face's coordinate exactly.
            int n = nearestIndex;
            Vector3 point = new Vector3(c[n], c[n + 1], c[n + 2])
                + new Vector3(c[n + 3], c[n + 4], c[n + 5]) * nearestU + new Vector3(c[n + 6], c[n + 7], c[n + 8]) * nearestV;
            hit.point = transform.TransformPoint(point);
            hit.distance = (hit.point - ray.origin).magnitude;
            hit.transform = transform;
            return true;
        }

        // Slab test against the local bounds, a little widened so that rays along the edges still count.
        bool HitsBox(Vector3 o, Vector3 d)
        {
            Vector3 lo = localBounds.min, hi = localBounds.max;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            return Slab(o.x, d.x, lo.x, hi.x, ref enter, ref exit) && Slab(o.y, d.y, lo.y, hi.y, ref enter, ref exit)
                && Slab(o.z, d.z, lo.z, hi.z, ref enter, ref exit) && exit >= 0;
        }

        static bool Slab(float o, float d, float lo, float hi, ref float enter, ref float exit)
        {
            lo -= 1e-4f;
            hi += 1e-4f;
            if (d == 0) return o >= lo && o <= hi;
            float t1 = (lo - o) / d, t2 = (hi - o) / d;
            enter = Math.Max(enter, Math.Min(t1, t2));
            exit = Math.Min(exit, Math.Max(t1, t2));
            return enter <= exit;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Transform transform;
    }

    public static class Physics
    {
        // One hit for each active collider that the ray meets: its nearest.
        public static RaycastHit[] RaycastAll(Ray ray)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (GameObject o in GameObject.scene)
            {
                MeshCollider collider = o.activeSelf ? o.GetComponent<MeshCollider>() : null;
                RaycastHit hit;
                if (collider != null && collider.Raycast(ray, out hit)) hits.Add(hit);
            }
            return hits.ToArray();
        }
    }
}
