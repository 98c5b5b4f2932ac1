using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

//
//  This class represents a 'window' into an occludor. It precomputes all possible occlusion level geometries that
//  the occluder is able to perform and only returns a mesh to cut in unity scene space.
//
// This algorithm is inspired by:
// https://www.researchgate.net/publication/308262100_Guided_Navigation_in_Complex_3D_Scenes_and_Situations
//
// First the occluder's vertices are projected onto the screen and their contour is taken as the outer 'window'.
// The inner windows are derived by scaling this contour towards the center of the targets.
// A cut removes the triangles of the occluder that lie inside the window and keeps the others.
// Debug lines of the windows are drawn in scene.

public class FreeformWindowCut : Cut {

    //The list of the different occlusion levels mapped to its window boundary points (once for each viewpoint, not for each target)
    private Dictionary<int, List<Vector3>> preWindowBoundaries;

    private Dictionary<int, List<int>> preTriangles;

    //the triangles from before the first cut; every level is cut from them
    private int[] startTriangles;

    /// <summary>
    /// World-space contour of the occluder as seen from the camera. It is empty until precompute
    /// runs, and stays empty if the mesh projects to nothing.
    /// </summary>
    private List<Vector3> border;

    /// <summary>
    /// Mean of the target bounds centres. All inner windows shrink towards this point.
    /// </summary>
    private Vector3 targetCenter;

    //The geometry transform
    private Transform geoTrans;


    public FreeformWindowCut(Transform geoTrans) {
        this.geoTrans = geoTrans;

        border = new List<Vector3>();

    }

    /// <summary>
    /// Initializes the 'window' geometry.
    /// </summary>
    /// <param name="camera">Camera.</param>
    /// <param name="targets">Targets.</param>
	public void precompute(Transform camera, List<Transform> targets) {

        // Reset on every call so cuts from an earlier target or camera are not reused.
        preTriangles = new Dictionary<int, List<int>>();
        if (startTriangles == null)
            startTriangles = geoTrans.GetComponent<MeshFilter>().mesh.triangles;

        border = findBorder(camera.GetComponent<Camera>());

        // With an empty border no windows are built. preWindowBoundaries then keeps its previous
        // value or stays null.
        if(border.Count > 0) {

            targetCenter = getCenterOfTarget(targets);

            //precompute points of outmost level of occlusion. that stands for the corners of the default window
            preWindowBoundaries = computePredefinedBoundaries(border, targetCenter);

            // Level 0 restores the whole mesh, so resetGeometry can undo any cut.
            preTriangles.Add(0, startTriangles.ToList());
            // Level 10 keeps no triangles, which removes the occluder entirely.
            preTriangles.Add(10, new List<int>());
        }
    }

    //takes the outline of the occluder seen from the camera
    //returns the world coordinates of the outline
    private List<Vector3> findBorder(Camera camera) {

        Debug.Log("Start find border of Geoemtry " + geoTrans.name);

        Vector3[] vertexList = geoTrans.GetComponent<MeshFilter>().mesh.vertices;

        List<Vector3> pointsOnJointList = new List<Vector3>();

        //remove duplicate points.
        for (int i = 0; i < vertexList.Length; i++) {
            // Screen x and y are rounded to whole pixels so that vertices which project onto the
            // same pixel compare equal. z keeps the depth for the trip back to world space.
            Vector3 vertexOnScreen = camera.WorldToScreenPoint(geoTrans.transform.TransformPoint(vertexList[i]));
            vertexOnScreen = new Vector3(Mathf.Round(vertexOnScreen.x), Mathf.Round(vertexOnScreen.y), vertexOnScreen.z);

            // Only the first vertex seen at a pixel is kept, so its depth decides where that
            // contour point lands in world space.
            if (!pointsOnJointList.Any(v => v.x == vertexOnScreen.x && v.y == vertexOnScreen.y)) {
                pointsOnJointList.Add(vertexOnScreen);
            }
        }

        List<Vector3> contour = computeContourPoints(pointsOnJointList);

        List<Vector3> contourInWorldSpace = new List<Vector3>();
        for(int i = 0; i < contour.Count; i++) {
            // Converts back using each point's stored screen depth. The contour therefore lies on
            // the occluder's own surface, not on the near plane.
            contourInWorldSpace.Add(camera.ScreenToWorldPoint(contour[i]));
        }

        return contourInWorldSpace;
    }

    public Transform getTransform() {
        return geoTrans;
    }

    //computes the mean of all of the target centers
    private Vector3 getCenterOfTarget(List<Transform> targets) {
        Vector3 centerOfTargets = Vector3.zero;

        foreach (Transform target in targets) {
            Mesh targetM = target.GetComponent<MeshFilter>().mesh;

            centerOfTargets = centerOfTargets + target.transform.TransformPoint(targetM.bounds.center);
        }

        // With an empty target list this divides by zero and gives NaN components.
        return centerOfTargets / targets.Count;
    }


    //returns the central point of a polygon by computing the midpoint of the bounding box
    private Vector3 computeCentroid(List<Vector3> polygonList) {
        float minX = polygonList.Min(v => v.x);
        float maxX = polygonList.Max(v => v.x);
        float minY = polygonList.Min(v => v.y);
        float maxY = polygonList.Max(v => v.y);
        float minZ = polygonList.Min(v => v.z);
        float maxZ = polygonList.Max(v => v.z);

        return new Vector3(minX + (maxX - minX) / 2f, minY + (maxY - minY) / 2f, minZ + (maxZ - minZ) / 2f);
    }

    /**
	 * After finding the outmost border (the contour of the occluder) this function adds percentual boundaries within the outer boundary 
	 * based on the centroid 
	 * @param outerBorder Outermost window border
	 * @param centroid the centroid of the outer boundary. usually the center of the target 
	 * @return The different levels of occlusion mapped to its window boundary points
	 */
    private Dictionary<int, List<Vector3>> computePredefinedBoundaries(List<Vector3> outerBorder, Vector3 centroid) {
        Dictionary<int, List<Vector3>> result = new Dictionary<int, List<Vector3>>();

        //10 occlusion points
        result.Add(10, outerBorder);
        drawDebugLines(result[10], Color.blue);

        //9 occlusion points
        result.Add(9, computeBoundary(outerBorder, centroid, 0.1f));
        drawDebugLines(result[9], Color.blue);

        //8 occlusion points
        result.Add(8, computeBoundary(outerBorder, centroid, 0.20f));
        drawDebugLines(result[8], Color.blue);

        //7 occlusion points
        result.Add(7, computeBoundary(outerBorder, centroid, 0.30f));
        drawDebugLines(result[7], Color.blue);

        //6 occlusion points
        result.Add(6, computeBoundary(outerBorder, centroid, 0.40f));
        drawDebugLines(result[6], Color.blue);

        //5 occlusion points
        result.Add(5, computeBoundary(outerBorder, centroid, 0.50f));
        drawDebugLines(result[5], Color.blue);

        //4 occlusion points
        result.Add(4, computeBoundary(outerBorder, centroid, 0.60f));
        drawDebugLines(result[4], Color.blue);

        //3 occlusion points
        result.Add(3, computeBoundary(outerBorder, centroid, 0.70f));
        drawDebugLines(result[3], Color.blue);

        //2 occlusion points
        result.Add(2, computeBoundary(outerBorder, centroid, 0.80f));
        drawDebugLines(result[2], Color.blue);

        //1 occlusion points
        result.Add(1, computeBoundary(outerBorder, centroid, 0.90f));
        drawDebugLines(result[1], Color.blue);


        // 0 occlusion points (nothing is hidden)
        result.Add(0, new List<Vector3>());

        return result;
    }

    /// <summary>
    /// For levels 0 and 1 this stores the full mesh and the empty list without cutting. Every other
    /// level is cut from its window.
    /// </summary>
    private void computeDefaultCuts(Camera camera) {
        preTriangles = new Dictionary<int, List<int>>();

        List<int> keys = new List<int>(preWindowBoundaries.Keys);

        for (int i = 0; i < keys.Count; i++) {
            if (keys[i] == 0) {
                preTriangles.Add(keys[i], geoTrans.GetComponent<MeshFilter>().mesh.triangles.ToList());
            }
            else if (keys[i] == 1) {
                preTriangles.Add(keys[i], new List<int>());
            }
            else {
                preTriangles.Add(keys[i], computeCut(keys[i], camera));
            }
        }
    }

    /// <summary>
    /// Replaces the occluder's triangles with the precomputed set for level u. Vertices, uvs and
    /// normals are kept.
    /// </summary>
    private void cutMesh(int u) {
        Mesh mesh = geoTrans.GetComponent<MeshFilter>().mesh;

        Vector3[] vertices = mesh.vertices;
        Vector2[] uvs = mesh.uv;
        Vector3[] normals = mesh.normals;

        // Clear drops the triangles. Vertices must be assigned again before triangles, because
        // triangle indices are checked against the current vertex count.
        mesh.Clear();

        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.normals = normals;
        mesh.triangles = preTriangles[u].ToArray();

        Debug.Log("triangles: " + mesh.triangles.Length + " vertices: " + mesh.vertices.Length + " normals: " + mesh.normals.Length);

        geoTrans.GetComponent<MeshCollider>().sharedMesh = mesh;
    }

    /// <summary>
    /// A triangle counts as inside the window when the screen projection of its bounding-box
    /// midpoint lies inside the projected window.
    /// </summary>
    public List<int> computeCut(int occlusionLevel, Camera camera) {

        List<int> triangleList = new List<int>();

        List<Vector3> window = preWindowBoundaries[occlusionLevel];
        List<Vector3> windowOnScreen = new List<Vector3>();

        for(int i = 0; i < window.Count; i++) {
            windowOnScreen.Add(camera.WorldToScreenPoint(window[i]));
        }

        // Windows with three or fewer points return no triangles, so that level hides the whole
        // occluder.
        if (window.Count > 3) {
            Mesh mesh = geoTrans.GetComponent<MeshFilter>().mesh;

            Vector3[] vertexList = mesh.vertices;
            int[] triangleListGeometry = startTriangles;

            for (int i = 0; i < triangleListGeometry.Length - 2; i += 3) {
                int pn1 = triangleListGeometry[i];
                int pn2 = triangleListGeometry[i + 1];
                int pn3 = triangleListGeometry[i + 2];

                Vector3 vn1 = vertexList[pn1];
                Vector3 vn2 = vertexList[pn2];
                Vector3 vn3 = vertexList[pn3];

                //find triangles for window

                Vector3 centroid = computeCentroid(new List<Vector3>() { vn1, vn2, vn3 });
                bool inWindow = pointIsInsidePolygon(camera.WorldToScreenPoint(geoTrans.transform.TransformPoint(centroid)), windowOnScreen);

                // Every level keeps the triangles outside its window.
                if (!inWindow) {
                    triangleList.Add(pn1);
                    triangleList.Add(pn2);
                    triangleList.Add(pn3);
                }
            }
        }

        return triangleList;
    }

    /// <summary>
    /// Steps u from 1 to 10 until every sampled target point is unoccluded, then shifts u by
    /// occlusionLevel and cuts again. For example, visible at u=3 with occlusionLevel 4 gives a
    /// final cut at level 7.
    /// </summary>
    public void computeFinalCut(List<Transform> targets, int occlusionLevel, Camera camera) {
        // The occluder must be active during the search so the raycasts can hit its collider. It
        // is deactivated again at the end.
        geoTrans.gameObject.SetActive(true);

        int u;

        //start with window of highest occlusion and cut with each visibility check
        for (u = 1; u <= 10; u++) {

            Debug.Log("Test with u: " + u);
            
            if (!preTriangles.ContainsKey(u)) {
                preTriangles.Add(u, computeCut(u, camera));
            }

            cutMesh(u);

            if (targetIsFullyVisible(geoTrans, targets, camera)) {
                break;
            }
        }

        // If no level made the target visible, u leaves the loop as 11. The sum is then at least
        // 11 for a non-negative occlusionLevel, and the second cut is skipped.
        u += occlusionLevel;

        //when targets are visible cut geoemtry according to occlusion level

        if (u <= 10) {
            if(!preTriangles.ContainsKey(u))
                preTriangles.Add(u, computeCut(u, camera));

            cutMesh(u);
        }

        geoTrans.gameObject.SetActive(false);
    }

    public void resetGeometry() {
        // Does nothing before precompute has filled preTriangles.
        if (preTriangles != null && preTriangles.Any()) {
            cutMesh(0);

        }
            
    }

    /// <summary>
    /// Merges all target collider bounds and casts a ray from the camera through each of the
    /// box's eight corners. Every target needs a MeshCollider, and targets must not be empty.
    /// </summary>
    private bool targetIsFullyVisible(Transform cutModel, List<Transform> targets, Camera camera) {
        //only test bounding box

        Bounds bounds = targets[0].GetComponent<MeshCollider>().bounds;

        for (int i = 1; i < targets.Count; i++) {
            bounds.Encapsulate(targets[i].GetComponent<MeshCollider>().bounds);
        }

        for (int x = 0; x <= 1; x++) {
            for (int y = 0; y <= 1; y++) {
                for (int z = 0; z <= 1; z++) {
                    Vector3 offset =
                         new Vector3(x, 0, 0) * bounds.size.x +
                         new Vector3(0, y, 0) * bounds.size.y +
                         new Vector3(0, 0, z) * bounds.size.z;

                    Vector3 pos = bounds.min + offset;

                    Ray ray = camera.ViewportPointToRay(camera.WorldToViewportPoint(pos));

                    RaycastHit[] hits = Physics.RaycastAll(ray);

                    foreach(RaycastHit h in hits) {
                        // Any hit whose name matches the occluder counts as blocking, even when
                        // the collider belongs to a different object.
                        if (h.transform.name.Equals(geoTrans.name)) {
                            return false;
                        }
                    }

                }
            }
        }

        return true;        
    }

    //test if given point lies in the polygon.
    private bool pointIsInsidePolygon(Vector3 pointOnScreen, List<Vector3> polygon) {

        //Test triangles
        //first test horrizontal line: a point lies in a convex polygon, if every horrizontal line throuth the point
        //intersects with the lines of the polygon an odd number of times

        Vector2 ps1_2D = new Vector2(pointOnScreen.x, pointOnScreen.y);
        // The test ray runs 100000 pixels to the right of the point. Each edge it crosses strictly
        // between its endpoint y values adds one.
        Vector2 pe1_2D = new Vector2(pointOnScreen.x + 100000, pointOnScreen.y);
        int numIntersections = 0;

        for (int i = 0; i < polygon.Count; i++) {
            Vector2 ps2_2D = new Vector2(polygon[i].x, polygon[i].y);
            Vector2 pe2_2D = new Vector2(polygon[(i + 1) % polygon.Count].x, polygon[(i + 1) % polygon.Count].y);

            Vector2 tmp = Vector2.zero;

            try {
                tmp = lineIntersectionPoint(ps1_2D, pe1_2D, ps2_2D, pe2_2D);

                if (tmp.x > pointOnScreen.x && (tmp.y < ps2_2D.y && tmp.y > pe2_2D.y || tmp.y < pe2_2D.y && tmp.y > ps2_2D.y)) {
                    numIntersections++;
                }
            }
            catch (Exception) {
                // An edge parallel to the test ray, or of zero length, throws in
                // lineIntersectionPoint and crosses nothing.
            }
        }


        if (numIntersections == 0) 
            return false;

        // An odd crossing count means the point is inside.
        if (numIntersections % 2 == 1) 
            return true;

        if (numIntersections % 2 == 0) 
            return false;

        return false;
    }

    //compute contour of object
    public static List<Vector3> computeContourPoints(List<Vector3> pointList) {

        // Fewer than three points are returned unchanged as the contour.
        if (pointList.Count < 3)
            return pointList;

        List<int> visitedPoints = new List<int>();
        List<Vector3> contourPointList = new List<Vector3>();

        float minY = pointList.Min(p => p.y);

        List<Vector3> possibleStartingPointList = pointList.Where(p => p.y == minY).ToList();

        // If there are more than one points satisying the above condition
        if (possibleStartingPointList.Count > 1) {

            // Get the leftmost point out of those points lying
            // on same y-coordinate (expected to be very rare)
            float minX = possibleStartingPointList.Min(p => p.x);
            possibleStartingPointList = possibleStartingPointList.Where(p => p.x == minX).ToList();
        }

        contourPointList.Add(possibleStartingPointList[0]);

        int index = pointList.IndexOf(possibleStartingPointList[0]);

        bool contourCompleted = false;

        while (!contourCompleted) {

            bool nextPointFound = false;

            int nextIndex = 0;

            //the candidate must differ from the most recent hull point
            if (nextIndex == index) nextIndex = 1;

            /*
                * Iterate through all the points in 'pointList'. If we find a point 
                * that does not lie on the hull list, we compare its angle with the most
                * recent hull point.
                * We select a point that has the highest value of the angle comparison
                * and which has not been encountered in the past.
                */
            while (!nextPointFound) {

                // Direction from the last hull point to the current candidate. Later points
                // replace the candidate when they turn counter-clockwise from it.
                Vector3 pointUV = (pointList[nextIndex] - pointList[index]).normalized; // Converting points to UVs with most recent hull point as origin
                bool reinitFlag = false;

                for (int j = nextIndex; j < pointList.Count; j++) {

                    if (j != nextIndex && j != index) {

                        Vector3 pointVW = (pointList[j] - pointList[index]).normalized; // Converting points to UVs with most recent hull point as origin

                        // Getting the angle between both UVs
                        float cross = Mathf.Atan2(pointVW.y, pointVW.x) - Mathf.Atan2(pointUV.y, pointUV.x);

                        // Wraps the angle difference into the range -pi to pi, so the sign gives
                        // the turn direction.
                        if (cross > Mathf.PI)
                            cross -= 2 * Mathf.PI;
                        else if (cross < -Mathf.PI)
                            cross += 2 * Mathf.PI;

                        if (cross >= 0) {
                            // Points already on the hull are skipped, except the start point,
                            // which closes the loop.
                            if (!contourPointList.Contains(pointList[j]) || contourPointList[0] == pointList[j]) {
                                reinitFlag = true;
                                nextIndex = j;
                                break;
                            }
                        }
                    }
                }

                if (!reinitFlag) {
                    nextPointFound = true;

                    if (pointList[nextIndex] == possibleStartingPointList[0]) {
                        contourCompleted = true;
                    }
                    else {

                        // visitedPoints guards against adding the same index twice.
                        if (!visitedPoints.Contains(nextIndex)) {
                            contourPointList.Add(pointList[nextIndex]);
                            visitedPoints.Add(nextIndex);
                            index = nextIndex;
                        }
                    }
                }
            }
        }

        return contourPointList;
    }


    // Gets the intersection point of two lines. Note that this does NOT check fot segment
    // intersections. It only checks for lines colliding instead.
    // ps1 and pe1 are points for the first line
    // ps2 and pe2 are points for the second line
    private Vector2 lineIntersectionPoint(Vector2 ps1, Vector2 pe1, Vector2 ps2, Vector2 pe2) {
        // Line intersection is done via linear algebra. 2 equations, 2 unknowns
        // line eq.1: a1x + b1y = c1
        // line eq.2: a2x + b2y = c2
        // we multiply and add by the cramer's rule so all constants are known.
        // cramer's rule is based on determinant matrices.
        // once we have our values, we divide them by common denominator, det(A).
        // If det(A) is 0, lines are parallels --> exception


        //line1
        float a1, b1, c1;
        a1 = pe1.y - ps1.y;
        b1 = ps1.x - pe1.x;
        c1 = a1 * (ps1.x) + b1 * (ps1.y);
        //line2
        float a2, b2, c2;
        a2 = pe2.y - ps2.y;
        b2 = ps2.x - pe2.x;
        c2 = a2 * (ps2.x) + b2 * (ps2.y);

        // If det is 0 the lines are parallel or identical, and the method throws instead of
        // returning a point.
        double det = a1 * b2 - a2 * b1;
        if (det == 0) {
            throw new System.Exception("Lines are parallel");
        }

        float x, y;
        x = (float)(b2 * c1 - b1 * c2) / (float)det;
        y = (float)(a1 * c2 - a2 * c1) / (float)det;

        return new Vector2(x, y);
    }

    //uses the size of the outmost boundary to create the other window lines
    private List<Vector3> computeBoundary(List<Vector3> outerBoundary, Vector3 centroid, float percentDistance) {
        /**
         * This method computes intermediary percentage boundaries in the given boundary array based on the given centroid
         * These are used as model for modeling the shape of the hole in the 
         * background plates geometry 
         * @param outerBoundary the coordinates of the outer boundary of the gate
         * @param centroid the centroid of the targets
         * @param percentDistance the percental distance of the innerboundary from the outerBoundary towards the centroid
         * @return List of the borderpoints of the innerBoundary
         */
        // A closed copy, so the outer border itself is not extended by each call.
        outerBoundary = new List<Vector3>(outerBoundary) { outerBoundary[0] };

        List<Vector3> innerBoundary = new List<Vector3>();

        for (int i = 0; i < outerBoundary.Count - 1; i++) {
            Vector3 vecFromCentroid = centroid - outerBoundary[i];
            innerBoundary.Add(outerBoundary[i] + vecFromCentroid * percentDistance);
        }

        return innerBoundary;
    }


    private void drawDebugLines(List<Vector3> polygon, Color color) {
        for (int i = 0; i < polygon.Count - 1; i++) {
            // The lines stay visible for 10000 seconds without depth testing, so they show through
            // geometry in the scene view.
            Debug.DrawLine(polygon[i], polygon[i + 1], color, 10000, false);
        }

        // Closes the polygon from the last point back to the first. An empty list throws here.
        Debug.DrawLine(polygon[polygon.Count - 1], polygon[0], color, 10000, false);
    }


}
