/*
 * Groups scene objects into one numbered depth layer so they can be listed, matched by name and
 * switched on or off together. getTransformList hands out the layer's own list, so adding to it
 * changes the layer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/*
 * Represents an information layer
 * Can be filled with different geometries to compute layers from an occlusion point of view
 */
public class Layer {
    private int number;
    private List<Transform> geoList;
    
    public Layer(int number) {
        this.number = number;
        geoList = new List<Transform>();
    }

    public void addTransform(Transform trans) {
        geoList.Add(trans);
    }

    public string toString() {
        string s = "Layer " + number + " contains geos: ";
        for (int i = 0; i < geoList.Count; i ++) {
            s = s + geoList[i].name + "; ";
        }
        return s;
    }

    public bool containsGeo(Transform refTrans) {
        // Matching is by name, not by reference, so two distinct objects with the same name count
        // as the same geometry.
        return geoList.Any(t => t.name.Equals(refTrans.name));
    }

    public void setAllInvisible() {
        geoList.ForEach(t => t.gameObject.SetActive(false));
    }

    public void setAllVisible() {
        geoList.ForEach(t => t.gameObject.SetActive(true));
    }

    public List<Transform> getTransformList() {
        return geoList;
    }

    public int getNumber() {
        return number;
    }
}
