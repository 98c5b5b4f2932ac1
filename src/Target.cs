using UnityEngine;

/*
 * Represents a target annotaion
 * Needs a TargetName and a list of GameObjects (geometries of the annotation)
 */
public class Target : MonoBehaviour {
    //Name of the target annotation
    public string TargetName;
    public GameObject[] targetObject = new GameObject[2];
}
