using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//
//Entry class for freeform approach, called by ursine to dive into scene and
//have freeform window approach. Define targets and launch cameras.
//

public class Main : MonoBehaviour {

    //if you change the tagname also change it in CutManager.cs
    public static string tagName = "CutObject";

    //the viewpoints (virtual cameras) that should be used
    //the position in this array correspond to the viewpoint you call

    public GameObject[] cameras = new GameObject[3];


    //The target gameobject. this should be set each time beginning from Ursine via cinderscript
    public static GameObject[] currentTarget;

    //the viewpoints built from the cameras
	private List<ViewPoint> viewPointList = new List<ViewPoint>();

    //index for current camera
    private int activeVPIndex = 0;

    void Start () {
        
    }


    /// <summary>
    /// Rebuilds the viewpoints in cameras order. The array index of a camera becomes its viewpoint
    /// index, and the cut index passed to getCut.
    /// </summary>
    public void computeViewPoints() {

        Debug.Log("Compute Viewpoints. Count: " + cameras.Length);

        viewPointList = new List<ViewPoint>();

        for (int i = 0; i < cameras.Length; i++) {
            viewPointList.Add(new ViewPoint(cameras[i]));
        }

        addCutsToViewpoints();
    }


    ////
    /// Occlusion Graph
    /// 
    /// for each viewpoint. This method computes the occlusion graph
    public void computeOcclusionGraph() {
        for (int i = 0; i < viewPointList.Count; i++) {
            viewPointList[i].computeOcclusionGraph();
        }
    }


    //for the given target name it determines the gameobjects and calls the 
    //cuts if its set.
    public void setCurrentTarget(string targetName) {
        // Searches only the Target components on this object. If several match, the last one wins.
        Target[] targets = GetComponents<Target>();
        bool found = false;

        for (int i = 0; i < targets.Length; i++) {
            if (targetName.Equals(targets[i].TargetName)) {
                found = true;

                currentTarget = targets[i].targetObject;
            }
        }

        if (!found) {
            Debug.LogError("Kein Target mit Name " + targetName + " definiert.");
        }
    }


    /// <summary>
    /// Precomputes the cuts.
    /// </summary>
	public void precomputeCuts() {

        List<Transform> targets = new List<Transform>();

        for (int i = 0; i < currentTarget.Length; i++) {
            targets.Add(currentTarget[i].transform);
        }

        for (int i = 0; i < viewPointList.Count; i++) {
            viewPointList[i].precomputeCuts(targets);
        }
    }

    /// <summary>
    /// Performs the final cut.
    /// </summary>
    public void performFinalCut() {

        Debug.Log(activeVPIndex);

        List<Transform> targets = new List<Transform>();

        for (int i = 0; i < currentTarget.Length; i++) {
            targets.Add(currentTarget[i].transform);
        }

        // Cuts only for the active viewpoint. Its cuts must have been precomputed for the same
        // targets.
        viewPointList[activeVPIndex].performFinalCut(targets);

    }

    

    /// <summary>
    /// Sets the camera position.
    /// </summary>
    /// <param name="i"> position.</param>
    public void setActiveViewpoint(int i) {

        // Rejects the index before the current camera is switched off, so a bad call leaves the
        // active camera on.
        if(i < 0 || i >= viewPointList.Count || viewPointList[i] == null) {
            Debug.LogError("Es gibt zu keine Kamera an Position " + i);
            return;
        }

        Debug.Log("Set active Viewpoint nr. " + i);

        // The old camera is deactivated before the index changes, so at most one camera is active.
        viewPointList[activeVPIndex].activateCamera(false);
        activeVPIndex = i;

        viewPointList[activeVPIndex].activateCamera(true);
    }

    /// <summary>
    /// Saves a screenshot.
    /// </summary>
    /// <param name="name">Name of picture.</param>
    public void makeScreenshot(string name) {

        // An empty name falls back to Screenshot.png, which overwrites the previous default shot.
        if (name.Equals("")) {
            Application.CaptureScreenshot("Screenshot.png");
        } else {
            // Appends .png when the name lacks it, so "shot" becomes "shot.png".
            if (!name.EndsWith(".png"))
                name += ".png";

            Application.CaptureScreenshot(name);
        }
    }


    /// <summary>
    /// Adds the cuts to the viewpoints
    /// </summary>
    private void addCutsToViewpoints() {

        GameObject[] cutList = GameObject.FindGameObjectsWithTag(tagName);
        
        for(int i = 0; i < cutList.Length; i++) {
            for(int n = 0; n <viewPointList.Count; n++) {
                // Every tagged object must have a CutManager. Cut n of each object goes to
                // viewpoint n, so it needs at least as many cuts as there are viewpoints.
                viewPointList[n].addCut(cutList[i].GetComponent<CutManager>().getCut(n));
            }
        }
    }

    public int getCameraCount() {
        return cameras.Length;
    }


    public void resetGeometry() {
        foreach(ViewPoint vp in viewPointList) {
            vp.resetGeometries();
        }
    }

}
