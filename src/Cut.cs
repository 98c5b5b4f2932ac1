using System.Collections.Generic;
using UnityEngine;

/*
 * Interface to represent a Cut
 * A Cut has geometry which then will get altered in order to avoid occlusion
 */
public interface Cut{
   void precompute(Transform camera, List<Transform> targets);
   Transform getTransform();
   void computeFinalCut(List<Transform> targets, int occlusionLevel, Camera camera);
   void resetGeometry();
}
