using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/*
 * Represents a ViewPoint in a scene
 */
public class ViewPoint{ 
    private GameObject camera;
    private List<Cut> cuts;
    private OcclusionGraph occlusionGraph;
    
    public ViewPoint(GameObject camera) {
        cuts = new List<Cut>();
        this.camera = camera;
    }

    public void addCut(Cut cut) {
        cuts.Add(cut);
    }

    public void computeOcclusionGraph(){
        // do it for a static scene
        occlusionGraph = new OcclusionGraph();
        occlusionGraph.computeLayer(camera.GetComponent<Camera>());
        occlusionGraph.computeGraph(camera.GetComponent<Camera>());
    }

    public void precomputeCuts(List<Transform> targets){
        GameObject[] geometries = GameObject.FindGameObjectsWithTag(Main.tagName);
        // Hides all tagged geometries so each cut is precomputed with only its own geometry
        // active.
        for (int i = 0; i < geometries.Length; i++)
        {
            // disable annotation geometries
            geometries[i].SetActive(false);
        }
        for (int i = 0; i < cuts.Count; i++) {
            cuts[i].getTransform().gameObject.SetActive(true);
            cuts[i].precompute(camera.transform, targets);
            cuts[i].getTransform().gameObject.SetActive(false);
        }
        for (int i = 0; i < geometries.Length; i++)
        {
            // enable annotation geometries
            geometries[i].SetActive(true);
        }
    }

    public void performFinalCut(List<Transform> targets){
        GameObject[] geometries = GameObject.FindGameObjectsWithTag(Main.tagName);
        // Tagged geometries are hidden while the occluders of every target are processed, then
        // all are shown again.
        for (int i = 0; i < geometries.Length; i++)
        {
            // disable annotation geometries
            geometries[i].SetActive(false);
        }

            // star at each target in targets here
            foreach (Transform trans in targets)
            {
                int occlusionLevel = 0;
                processOccluder(trans, targets, occlusionLevel);
            }

        for (int i = 0; i < geometries.Length; i++)
        {
            // enable annotation geometries
            geometries[i].SetActive(true);
        }
    }

    public void resetGeometries(){
        foreach (Cut c in cuts) {
            c.resetGeometry();
        }
    }

    public void processOccluder(Transform parentOccluder, List<Transform> targets, int occlusionLevel){
        
        Debug.Log("Process Occluder " + parentOccluder.name);
        List<Transform> occluders = occlusionGraph.getDirectOccluders(parentOccluder.name);

        foreach (Transform occluder in occluders){

            // Throws if no cut wraps the occluder's transform.
            var cut = cuts.First(c => c.getTransform() == occluder);
            // Targets are hidden during precompute and shown again before the final cut.
            foreach (Transform target in targets) target.gameObject.SetActive(false);
            cut.precompute(camera.transform, targets);
            foreach (Transform target in targets) target.gameObject.SetActive(true);
            cut.computeFinalCut(targets, occlusionLevel, camera.GetComponent<Camera>());
            // The occluders of this occluder are one level deeper; siblings share the level.
            processOccluder(occluder, targets, occlusionLevel + 1);
        }
    }

    public void activateCamera(bool doActivate){
        camera.SetActive(doActivate);
    }
}
