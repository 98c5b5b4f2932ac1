using System.Collections.Generic;
using UnityEngine;
using System.Linq;

//A box cut modifies the mesh of an assigned geometry.
//to do this the mesh is first precomputed to obtain a 3d parameter space inside the geometry.
//in the second step the mesh is cut to keep the overlap between geometry and viewfrustum minimal.
//
//1) Precompute: for each viewfrsutum a number of ray casts starting from the camera to the bounding box
//of the target geos have to hit the assigned geometry. hits that are closer to the camera than the
//center of the targets span the resulting box.
//
//2) Mesh cut: the box is scaled according to the occlusion value.
//mesh triangles are removed if one of their vertices is inside the scaled box.

public class BoxCut : Cut
{
    private Transform geoTrans;
    /// <summary>
    /// This triangle index list is set in precompute to the triangles from before the first cut and
    /// reused by computeFinalCut, so each final cut filters the whole mesh and not its cut triangles.
    /// </summary>
    private int[] triangles;
    /// <summary>
    /// maxHit holds the per-axis maxima and minHit the per-axis minima of the hit points, in the
    /// occluder's bounds parameter space. Both are null when no hit qualified.
    /// </summary>
    private ParameterSpace maxHit = null, minHit = null;
    private int[] startTriangles = null; //used to reset the modified meshes to its origianl geo

    public BoxCut(Transform geoTrans)
    {
        this.geoTrans = geoTrans;
    }

    public void precompute(Transform camera, List<Transform> targets)
    {
        // The occluder and targets are activated so that the raycasts below can hit their
        // colliders.
        geoTrans.gameObject.SetActive(true);

        //save the original triangles of geoTrans to reset geo afterwards
        if (this.startTriangles == null)
            this.startTriangles = geoTrans.GetComponent<MeshFilter>().mesh.triangles;

        triangles = this.startTriangles;
        foreach (Transform target in targets)
            target.gameObject.SetActive(true);

        // The parameter space of the hits is measured relative to the occluder collider's world
        // bounds.
        Bounds boundsOfShadowCaster = geoTrans.GetComponent<MeshCollider>().bounds;
        List<ParameterSpace> hitParameters = new List<ParameterSpace>();

        // targets must be non-empty, and every target needs a MeshCollider.
        Bounds bounds = targets[0].GetComponent<MeshCollider>().bounds;
        for (int i = 1; i < targets.Count; i++)
        {
            bounds.Encapsulate(targets[i].GetComponent<MeshCollider>().bounds);
        }
        drawBoundingBox(bounds, Color.yellow);
        drawBoundingBox(boundsOfShadowCaster, Color.green);

        // for all possible corners to cast a ray to
        for (int u = -2; u <= 2; u++)
        {
            for (int v = -2; v <= 2; v++)
            {
                for (int w = -2; w <= 2; w++)
                {
                    for (int uu = -2; uu <= 2; uu++)
                    {
                        for (int vv = -2; vv <= 2; vv++)
                        {
                            for (int ww = -2; ww <= 2; ww++)
                            {
                                //no ray from a corner to corner through the center
                                if (u == uu && w == ww && v == vv)
                                {
                                    // Equal endpoints would sample the same point over and over.
                                    continue;
                                }

                                //no 0 in the coordinates, since only the corners are wanted
                                if (u == 0 || v == 0 || w == 0 || uu == 0 || vv == 0 || ww == 0)
                                {
                                    continue;
                                }

                                //interpolate
                                for (float interpolation = 0.01f; interpolation < 1.0f; interpolation += 0.01f)
                                {
                                    Vector3 endpoint = bounds.center;
                                    Vector3 localEndpoint1 = new Vector3(u, v, w);
                                    Vector3 localEndpoint2 = new Vector3(uu, vv, ww);

                                    // Dividing the extents by ±1 or ±2 gives an offset at the full
                                    // or half extent. For example, extents.x 4 with u = -2 gives
                                    // an offset of -2.
                                    localEndpoint1.x = bounds.extents.x / localEndpoint1.x;
                                    localEndpoint1.y = bounds.extents.y / localEndpoint1.y;
                                    localEndpoint1.z = bounds.extents.z / localEndpoint1.z;

                                    localEndpoint2.x = bounds.extents.x / localEndpoint2.x;
                                    localEndpoint2.y = bounds.extents.y / localEndpoint2.y;
                                    localEndpoint2.z = bounds.extents.z / localEndpoint2.z;

                                    // This blends the two endpoints in steps of 0.01 that stay
                                    // below 1, so the pair's exact endpoints are not sampled
                                    // exactly.
                                    localEndpoint1 = localEndpoint1 * interpolation + localEndpoint2 * (1 - interpolation);
                                    endpoint += localEndpoint1;

                                    //compute ray from center of camera-viewfrustum to bounding box corner
                                    Ray ray = new Ray(camera.position, endpoint - camera.position);
                                    //shoot all hits of ray
                                    RaycastHit[] hits = Physics.RaycastAll(ray);

                                    //there still hit candidates
                                    if (hits.Any(target => target.transform.name == geoTrans.name))
                                    {
                                        //take the first hit that is name of object to cut
                                        RaycastHit firstHit = hits.Where(target => target.transform.name == geoTrans.name).First();

                                        // create point in parameter space for this vertex
                                        ParameterSpace hitParameter = new ParameterSpace(firstHit.point, boundsOfShadowCaster);

                                        //compute distance between center of targets & camera center
                                        float minTargetDist = (getCenterOfTarget(targets) - camera.position).magnitude;
                                        //compute distance between firsthit & camera center
                                        float firstHitDistance = (firstHit.point - camera.position).magnitude;

                                        //consider this cut only when hit is closer to camera then target
                                        if (minTargetDist > firstHitDistance)
                                            hitParameters.Add(hitParameter);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // The extremes are taken per axis, so the box corners can combine coordinates from
        // different hits.
        this.maxHit = ParameterSpace.Largest(hitParameters);
        this.minHit = ParameterSpace.Smallest(hitParameters);

        if (maxHit == null || minHit == null)
            return;

        Bounds cutBox = ParameterSpace.CreateNewBounds(maxHit.GetPosition(), minHit.GetPosition());
        drawBoundingBox(cutBox, Color.red);
    }

    public void computeFinalCut(List<Transform> targets, int occlusionLevel, Camera camera)
    {
        geoTrans.gameObject.SetActive(true);

        if (maxHit == null || minHit == null)
            return;

        Bounds cutBox = ParameterSpace.CreateNewBounds(maxHit.GetPosition(), minHit.GetPosition());

        // get vertices from geoTrans and compute world space
        Mesh mesh = geoTrans.GetComponent<MeshFilter>().mesh;
        Vector3[] vertexList = mesh.vertices;
        Vector2[] uvList = mesh.uv;
        Vector3[] normalsList = mesh.normals;

        // Clear drops the triangles. Vertices, uv and normals are reassigned unchanged, so the
        // stored indices stay valid.
        mesh.Clear();

        mesh.vertices = vertexList;
        mesh.uv = uvList;
        mesh.normals = normalsList;

        List<int> keptTriangles = new List<int>();

        //bounding box increases by (occlusionLevel + 4) / 20 of its size
        cutBox = new Bounds(cutBox.center,
                        cutBox.size + (cutBox.size * ((occlusionLevel + 4) / 20f)));
        drawBoundingBox(cutBox, Color.magenta);

        //keep all triangles that are outside of the cutting area defined by the hits of the occlusion algorithm
        //all other triangles are removed by creating a new mesh
        for (int i = 0; i < triangles.Length - 2; i = i + 3)
        {
            Vector3 newVertex1 = geoTrans.TransformPoint(vertexList[triangles[i]]);
            Vector3 newVertex2 = geoTrans.TransformPoint(vertexList[triangles[i + 1]]);
            Vector3 newVertex3 = geoTrans.TransformPoint(vertexList[triangles[i + 2]]);

            List<Vector3> pointsToEvaluate = new List<Vector3>();
            pointsToEvaluate.Add(newVertex1);
            pointsToEvaluate.Add(newVertex2);
            pointsToEvaluate.Add(newVertex3);

            int count = 0;
            foreach (Vector3 p in pointsToEvaluate) {
                if (cutBox.Contains(p))
                    count++;
            }
            // A triangle is removed as soon as any one of its vertices lies inside the scaled box.
            if (count >= 1) { continue;}

            keptTriangles.Add(triangles[i]);
            keptTriangles.Add(triangles[i + 1]);
            keptTriangles.Add(triangles[i + 2]);
        }
                
        mesh.triangles = keptTriangles.ToArray();
        // Assigning the cut mesh to the collider means later raycasts see the cut shape.
        geoTrans.GetComponent<MeshCollider>().sharedMesh = mesh;
    }

    /// <summary>
    /// Gives the mesh and the collider the triangles from before the first cut again.
    /// </summary>
    public void resetGeometry()
    {
        //if geo was cast after it is valid, startTriangles is null, so just return
        if (this.startTriangles == null)
            return;

        Mesh mesh = geoTrans.GetComponent<MeshFilter>().mesh;
        mesh.triangles = this.startTriangles;
        geoTrans.GetComponent<MeshCollider>().sharedMesh = mesh;
    }

    public Transform getTransform()
    {
        return geoTrans;
    }

    #region helper functions
    //for the bounding box, each vertex is a combination of {-1,1}x{-1,1}x{-1,1}
    private void drawBoundingBox(Bounds bounds, Color color)
    {
        List<Vector3> verts = new List<Vector3>();
        for (int i = -1; i <= 1; i += 2)
        {
            for (int j = -1; j <= 1; j += 2)
            {
                for (int k = -1; k <= 1; k += 2)
                {
                    Vector3 localEndpoint = bounds.center;

                    Vector3 v = new Vector3(i, j, k);
                    v.x = v.x * bounds.extents.x;
                    v.y = v.y * bounds.extents.y;
                    v.z = v.z * bounds.extents.z;

                    localEndpoint += v;
                    verts.Add(localEndpoint);
                }
            }
        }

        //visualize the bounding box
        drawDebugLines(verts, color);
    }

    private Vector3 getCenterOfTarget(List<Transform> targets)
    {
        Vector3 p = Vector3.zero;
        foreach (Transform t in targets)
        {
            Mesh mesh = t.GetComponent<MeshFilter>().mesh;
            p += t.TransformPoint(mesh.bounds.center);
        }
        return p / targets.Count;
    }

    private void drawDebugLines(List<Vector3> polygon, Color color)
    {
        foreach (Vector3 v1 in polygon)
        {
            foreach (Vector3 v2 in polygon)
            {
                Debug.DrawLine(v1, v2, color, 10000, false);
            }
        }
    }
    #endregion

    #region helper class
    /// <summary>
    /// A point stored as fractions u, v, w of a Bounds box, with 0 at min and 1 at max.
    /// </summary>
    private class ParameterSpace
    {
        private float u, v, w;
        private Bounds _bounds;

        public ParameterSpace(float u, float v, float w, Bounds bounds)
        {
            this.u = u;
            this.v = v;
            this.w = w;
            this._bounds = bounds;
        }

        public ParameterSpace(Vector3 point, Bounds bounds)
        {
            this._bounds = bounds;
            var p = point - _bounds.min;

            // Points inside the bounds map to values between 0 and 1. Abs folds a point below min
            // to a positive fraction.
            this.u = Mathf.Abs(p.x / this._bounds.size.x);
            this.v = Mathf.Abs(p.y / this._bounds.size.y);
            this.w = Mathf.Abs(p.z / this._bounds.size.z);
        }

        public static ParameterSpace Largest(List<ParameterSpace> parameterSpaces)
        {
            if (parameterSpaces.Count == 0)
                return null;

            // Maxima start at 0 and, in Smallest, minima start at 1, so both results are bounded
            // to 0 and above or 1 and below.
            float maxU = 0f, maxV = 0f, maxW = 0f;

            foreach (ParameterSpace p in parameterSpaces)
            {
                if (p.u > maxU)
                    maxU = p.u;
                if (p.v > maxV)
                    maxV = p.v;
                if (p.w > maxW)
                    maxW = p.w;
            }
            // The bounds of the first entry are used for the result, because all entries are
            // created with the same occluder bounds in one precompute.
            return new ParameterSpace(maxU, maxV, maxW, parameterSpaces.First()._bounds);
        }

        public static ParameterSpace Smallest(List<ParameterSpace> parameterSpaces)
        {
            if (parameterSpaces.Count == 0)
                return null;

            float minU = 1f, minV = 1f, minW = 1f;

            foreach (ParameterSpace p in parameterSpaces)
            {
                if (p.u < minU)
                    minU = p.u;
                if (p.v < minV)
                    minV = p.v;
                if (p.w < minW)
                    minW = p.w;
            }
            return new ParameterSpace(minU, minV, minW, parameterSpaces.First()._bounds);
        }

        /// <summary>
        /// This is the inverse of the point constructor: min + size * (u, v, w). For example, min
        /// 0, size 10 and u 0.3 give 3.
        /// </summary>
        public Vector3 GetPosition()
        {
            Vector3 position = _bounds.min;
            Vector3 s = _bounds.size;
            s.x = s.x * u;
            s.y = s.y * v;
            s.z = s.z * w;

            position += s;
            return position;
        }

        /// <summary>
        /// Builds an axis-aligned box centered midway between the two points.
        /// </summary>
        public static Bounds CreateNewBounds(Vector3 par1, Vector3 par2)
        {
            Vector3 center = (par1 + par2) / 2;
            Vector3 size = center - par1;
            size.x = Mathf.Abs(size.x);
            size.y = Mathf.Abs(size.y);
            size.z = Mathf.Abs(size.z);

            size = size * 2;
            return new Bounds(center, size);
        }

        public override string ToString()
        {
            return "u: " + u + " v: " + v + " w: " + w + " center: " + _bounds.center + " size: " + _bounds.size;
        }
    }
    #endregion
}
