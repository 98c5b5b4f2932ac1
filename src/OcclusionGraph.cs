/*
 * Works out, for one camera view, which tagged objects directly cover which, by casting a ray
 * through every screen pixel. computeLayer sorts the objects into depth layers, hiding each layer
 * once it is built. computeGraph then walks those layers from last to first and records, for each
 * object, the visible objects that cover enough of it. The two share layers and directOccluders
 * and must run in that order. The result is cached as XML, and a loaded cache skips both
 * computations; getDirectOccluders serves the result by object name.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using System.IO;
using System.Xml.Serialization;

public class OcclusionGraph {
    /// <summary>
    /// Index 0 holds the objects seen first; this list stays empty when a cached graph was loaded.
    /// </summary>
    private List<Layer> layers;
    private Dictionary<string, List<Transform>> directOccluders = new Dictionary<string, List<Transform>>();
    
    public OcclusionGraph() {
        layers = new List<Layer>();
    }

    public void computeLayer(Camera camera){
        Debug.Log("--------Compute Layer-----------");
        // Found before any layer hides objects, so this holds every tagged object active at the
        // start, and all of them are switched back on at the end.
        GameObject[] geometries = GameObject.FindGameObjectsWithTag(Main.tagName);

        String fileName = "";
        List<String> occName = new List<String>();
        for(int i = 0; i < geometries.Length; i ++) {
            Transform trans = geometries[i].transform;
            occName.Add(trans.name);
        }
        foreach (string n in occName.OrderBy(q => q).ToList()) {
            fileName = fileName + "_" + n;
        }
        // Hashes of camera position, camera rotation and the sorted object names form the cache
        // name, so another pose or object set gives another file; sorting makes it independent of
        // find order.
        fileName = camera.transform.position.GetHashCode() + "_" + camera.transform.rotation.GetHashCode() + "_" +
            fileName.GetHashCode() + fileEnding;
        directOccluders = loadFile(fileName);

        // A non-empty cache ends the method with no layers built, and computeGraph then returns at
        // once.
        if (directOccluders.Any()){
            Debug.Log("Occlusion Graph from XML loaded. Filename: " + fileName);
            return;
        }
        
        int layerCount = 0;
        GameObject[] activeGeometries = GameObject.FindGameObjectsWithTag(Main.tagName);
        int geoCounter = activeGeometries.Length;
        
        // geoCounter counts unplaced objects; each pass places at least one through the fallback
        // below.
        while (geoCounter > 0)
        {
            // Placed objects are inactive, and Unity finds only active objects by tag, so each
            // pass sees only unplaced ones.
            activeGeometries = GameObject.FindGameObjectsWithTag(Main.tagName);
            Layer currentLayer = new Layer(layerCount);
            List<Transform> activeTransforms = new List<Transform>();
            Dictionary<string, int> geoIndexByName = new Dictionary<string, int>();
            for (int i = 0; i < activeGeometries.Length; i++)
            {
                activeTransforms.Add(activeGeometries[i].transform);
                // Names must be unique, since Add throws on a duplicate, and every ray hit below
                // must be on one of these objects or the name lookup throws.
                geoIndexByName.Add(activeGeometries[i].transform.name, i);
            }
            int[] nrOfRaysFront = new int[activeGeometries.Length];
            int[] nrOfRaysBehind = new int[activeGeometries.Length];
            int hitIndex = -1;
            
            for (int x = 0; x < Screen.width; x++)
            {
                for (int y = 0; y < Screen.height; y++)
                {
                    Ray ray = camera.ScreenPointToRay(new Vector2(x, y));
                    // Each hit first counts as hidden for its object; the nearest hit is then
                    // moved from the hidden count to the seen-first count.
                    RaycastHit[] results = Physics.RaycastAll(ray);

                    float min_dist = float.PositiveInfinity;
                    int min_hit = -1;
                    for (int i = 0; i < results.Length; i++)
                    {
                        hitIndex = geoIndexByName[results[i].transform.name];
                        nrOfRaysBehind[hitIndex]++;

                        // Calculate the distance from camera to hit position
                        var dist = (results[i].point - camera.transform.position).magnitude;
                        if (dist < min_dist)
                        {
                            min_dist = dist;
                            min_hit = i;
                        }
                    }

                    if (min_hit == -1) {
                        continue;
                    }

                    hitIndex = geoIndexByName[results[min_hit].transform.name];
                    nrOfRaysBehind[hitIndex]--;
                    nrOfRaysFront[hitIndex]++;
                }
            }

            float layerMax = 0.0f;
            int layerMaxIndex = 0;

            for (int i = 0; i < activeTransforms.Count; i++)
            {
                // Example: 95 nearest hits and 5 hidden ones give 95 / 100 = 0.95, at least
                // layerVisibilityRATIO, so the object joins this layer. An object no ray hit gives
                // 0 / 0 = NaN, which fails both comparisons.
                float frontRatio = (float)nrOfRaysFront[i] / (nrOfRaysFront[i] + nrOfRaysBehind[i]);
                if (frontRatio >= layerMax)
                {
                    layerMax = frontRatio;
                    layerMaxIndex = i;
                }
                if (frontRatio >= layerVisibilityRATIO)
                {
                    currentLayer.addTransform(activeTransforms[i]);
                    activeTransforms[i].gameObject.SetActive(false);
                    geoCounter--;
                }
            }

            // Make sure to even get something from the current Layer
            if (currentLayer.getTransformList().Count == 0)
            {
                currentLayer.addTransform(activeTransforms[layerMaxIndex]);
                activeTransforms[layerMaxIndex].gameObject.SetActive(false);
                geoCounter--;
            }
            layers.Add(currentLayer);

            layerCount++;
        }

        for (int i = 0; i < geometries.Length; i++) {
            geometries[i].SetActive(true);
        }
    }

    public void computeGraph(Camera camera){
        if (directOccluders.Any()) return;
        GameObject[] geometries = GameObject.FindGameObjectsWithTag(Main.tagName);
        List<Transform> geoList = new List<Transform>();

        String fileName = "";
        List<String> occName = new List<String>();
        for(int i = 0; i < geometries.Length; i ++) {
            Transform trans = geometries[i].transform;
            geoList.Add(trans);
            occName.Add(trans.name);
        }
        foreach (string n in occName.OrderBy(q => q).ToList()) {
            fileName = fileName + "_" + n;
        }
        fileName = camera.transform.position.GetHashCode() + "_" + camera.transform.rotation.GetHashCode() + "_" +
            fileName.GetHashCode() + fileEnding;

        Debug.Log("-----Compute Occlusion Graph------");
        
        // Each object is hidden after it is measured, so while layer i runs, every later layer is
        // already off and only lower-numbered layers plus the current object are visible.
        for (int i = layers.Count() - 1; i >= 0; i--) {
            Layer layer = layers[i];
            List<Transform> transformList= layer.getTransformList();
            foreach (Transform trans in transformList) {
                // Hiding the rest of the layer keeps objects of the same layer from counting as
                // each other's occluders.
                layer.setAllInvisible();
                trans.gameObject.SetActive(true);
               
                int counterFrontTarget = 0;
                int[] geoCounters = new int[geometries.Length];
                for (int x = 0; x < Screen.width; x++)
                {
                    for (int y = 0; y < Screen.height; y++)
                    {
                        Ray ray = camera.ScreenPointToRay(new Vector2(x, y));
                        RaycastHit[] results = Physics.RaycastAll(ray);
                        bool frontHit = false;
                        float max_dist = -1;
                        Transform maxOccluder = null;

                        // Among hits on other objects, only the farthest along the ray is charged
                        // for this pixel.
                        for (int j = 0; j < results.Length; j++)
                        {
                            var dist = (results[j].point - camera.transform.position).magnitude;
                            if (results[j].transform.name.Equals(trans.name)) {
                                frontHit = true;
                            }
                            else if (dist > max_dist){
                                max_dist = dist;
                                maxOccluder = results[j].transform;
                            }
                        }
                        if (frontHit)
                        {
                            counterFrontTarget++;
                            if (maxOccluder != null){
                                // IndexOf compares references, so the occluder must be one of the
                                // tagged objects collected above.
                                var occIndex = geoList.IndexOf(maxOccluder);
                                geoCounters[occIndex]++;
                            }
                        }
                    }
                }

                List<Transform> parents = new List<Transform>();
                for (int j = 0; j < geoList.Count; j++){
                    // Example: the object is hit on 1000 pixels and another object is the farthest
                    // other hit on 300 of them; 300 / 1000 = 0.3 is at least graphOcclusionRATIO,
                    // so it becomes a parent. With no pixel on the object every ratio is 0 / 0 =
                    // NaN and no parent is kept.
                    float geoSizeRatio = (float)geoCounters[j] / counterFrontTarget;
                    if (geoSizeRatio >= graphOcclusionRATIO) {
                        parents.Add(geoList[j]);
                    }
                }
                
                directOccluders.Add(trans.name, parents);
                trans.gameObject.SetActive(false);
            }
        }
        
        // The loop left every measured object hidden, so all are shown again before saving.
        geoList.ForEach(o => o.gameObject.SetActive(true));
        
        saveFile(directOccluders, fileName);
    }
    
    private bool doesFileExist(string fileName){
        return File.Exists(fileName);
    }

    private Dictionary<string, List<Transform>> loadFile(string fileName){
        // No file yields an empty map, which computeLayer reads as nothing cached.
        if (!doesFileExist(fileName)){ return new Dictionary<string, List<Transform>>(); }
        Debug.Log("--------Load XML file-----------");

        XmlSerializer x = new XmlSerializer(typeof(List<KeyValuePair<string, string>>));
        FileStream myFileStream = new FileStream(fileName, FileMode.Open);
        List<KeyValuePair<string, string>> readList = x.Deserialize(myFileStream) as List<KeyValuePair<string, string>>;
        myFileStream.Close();

        Dictionary<string, List<Transform>> directOccluders = new Dictionary<string, List<Transform>>();
        List<string> occlusionKeys = new List<string>();

        // Pairs sharing a key are gathered into one list, and a null value yields an empty list.
        // GameObject.Find resolves each name, so those objects must be active when loading.
        foreach (KeyValuePair<string, string> pair in readList){
            String key = pair.Key;

            if (occlusionKeys.Contains(key) == true){
                List<Transform> transforms = directOccluders[key];
                occlusionKeys.Add(key);
                transforms.Add(GameObject.Find(pair.Value).transform);
                directOccluders[key] = transforms;
            }
            else{
                List<Transform> transformsList = new List<Transform>();
                occlusionKeys.Add(key);
                String value = pair.Value;
                if (value != null) transformsList.Add(GameObject.Find(value).transform);
                directOccluders.Add(key, transformsList);
            }
        }
        
        return directOccluders;
    }

    private void saveFile(Dictionary<string, List<Transform>> directOccluders, String fileName){
        Debug.Log("--------Save XML file-----------");
        List<KeyValuePair<string, string>> pairList = new List<KeyValuePair<string, string>>();
        // Each occluder becomes one pair; an object with none is written as one pair with a null
        // value so its key survives reloading.
        foreach (string s in directOccluders.Keys){
            List<Transform> parents = directOccluders[s];
            foreach (Transform parent in parents){
                KeyValuePair<string, string> entry = new KeyValuePair<string, string>(s, parent.name);
                pairList.Add(entry);
            }
            if (parents.Count() == 0){
                KeyValuePair<string, string> entry = new KeyValuePair<string, string>(s, null);
                pairList.Add(entry);
            }
        }
        
        XmlSerializer x = new XmlSerializer(typeof(List<KeyValuePair<string, string>>));
        FileStream file = new FileStream(fileName, FileMode.Create);
        x.Serialize(file, pairList);
        file.Close();
    }

    public List<Transform> getDirectOccluders(string name){
        return directOccluders[name];
    }

    /// <summary>
    /// An entry of the cache file. XmlSerializer writes public fields and settable properties only,
    /// which System.Collections.Generic.KeyValuePair lacks, so within this class the name stands
    /// for this pair.
    /// </summary>
    public struct KeyValuePair<TKey, TValue> {
        public TKey Key;
        public TValue Value;

        public KeyValuePair(TKey key, TValue value) {
            Key = key;
            Value = value;
        }
    }

    /// <summary>
    /// Minimum share of an object's ray hits that must be nearest the camera for it to join the
    /// current layer.
    /// </summary>
    static float layerVisibilityRATIO = 0.9f;
    /// <summary>
    /// Minimum share of a target's visible pixels another object must cover to be recorded as its
    /// direct occluder.
    /// </summary>
    static float graphOcclusionRATIO = 0.2f;
    public static string fileEnding = ".xml";
}
