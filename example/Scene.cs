using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// What a Unity scene would hold: "Main" with its two targets, two cameras, an outer wall and a
/// smaller inner occluder in front of target A. Build starts the scripts as Unity does.
/// </summary>
public static class Scene {

    // Every geometry that takes part, in the order they are built.
    public static readonly List<GameObject> Geometries = new List<GameObject>();

    static readonly List<GameObject> built = new List<GameObject>();

    /// <summary>
    /// Builds the scene anew for the cut "Window Cut" or "Box Cut", stored in PlayerPrefs as the
    /// editor menu does, and returns Main after every Start has run.
    /// </summary>
    public static Main Build(string cutName) {
        foreach (GameObject o in built) Object.DestroyImmediate(o);
        built.Clear();
        Geometries.Clear();
        Screen.SetResolution(64, 48, false);

        GameObject mainObject = Add(new GameObject("Main"));
        Main main = mainObject.AddComponent<Main>();

        GameObject targetA = Geometry("TargetA", Box(2), new Vector3(0, 0, 6));
        GameObject targetB = Geometry("TargetB", Box(2), new Vector3(4, 0, 6));
        Geometry("Inner", Grid(4, 4), new Vector3(0, 0, 3));
        Geometry("Wall", Grid(10, 10), new Vector3(0, 0, 0));

        AddTarget(mainObject, "A", targetA);
        AddTarget(mainObject, "B", targetB);

        // Camera 0 faces the targets head-on, camera 1 looks at them from the left at an angle.
        main.cameras = new GameObject[] {
            Camera("Camera0", new Vector3(0, 0, -10), Quaternion.identity),
            Camera("Camera1", new Vector3(-6, 0, -8), Quaternion.Euler(0, 30, 0))
        };
        main.cameras[1].SetActive(false);

        int choice = cutName == "Box Cut" ? 1 : 0;
        foreach (GameObject geometry in Geometries) {
            PlayerPrefs.SetInt(geometry.name + "_CM_choincesIndex", choice);
        }

        Start(main);
        foreach (GameObject geometry in Geometries) {
            Start(geometry.GetComponent<CutManager>());
        }
        return main;
    }

    /// <summary>
    /// Calls the behaviour's Start, as Unity does.
    /// </summary>
    public static void Start(MonoBehaviour behaviour) {
        behaviour.GetType().GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
            .Invoke(behaviour, null);
    }

    static GameObject Add(GameObject o) {
        built.Add(o);
        return o;
    }

    static void AddTarget(GameObject mainObject, string name, GameObject geometry) {
        Target target = mainObject.AddComponent<Target>();
        target.TargetName = name;
        target.targetObject = new GameObject[] { geometry };
    }

    static GameObject Camera(string name, Vector3 position, Quaternion rotation) {
        GameObject camera = Add(new GameObject(name));
        camera.transform.position = position;
        camera.transform.rotation = rotation;
        camera.AddComponent<Camera>();
        return camera;
    }

    static GameObject Geometry(string name, Mesh mesh, Vector3 position) {
        GameObject geometry = Add(new GameObject(name));
        geometry.transform.position = position;
        geometry.AddComponent<MeshFilter>().mesh = mesh;
        geometry.AddComponent<MeshCollider>().sharedMesh = mesh;
        geometry.AddComponent<CutManager>();
        Geometries.Add(geometry);
        return geometry;
    }

    // A square of cells × cells quads, two triangles each, facing the cameras in the local xy plane.
    static Mesh Grid(int cells, float size) {
        List<Vector3> vertices = new List<Vector3>();
        List<Vector2> uv = new List<Vector2>();
        List<Vector3> normals = new List<Vector3>();
        List<int> triangles = new List<int>();
        for (int y = 0; y <= cells; y++) {
            for (int x = 0; x <= cells; x++) {
                vertices.Add(new Vector3(size * x / cells - size / 2, size * y / cells - size / 2, 0));
                uv.Add(new Vector2((float)x / cells, (float)y / cells));
                normals.Add(new Vector3(0, 0, -1));
            }
        }
        for (int y = 0; y < cells; y++) {
            for (int x = 0; x < cells; x++) {
                int i = y * (cells + 1) + x;
                triangles.AddRange(new int[] { i, i + cells + 1, i + 1, i + 1, i + cells + 1, i + cells + 2 });
            }
        }
        Mesh mesh = new Mesh();
        mesh.vertices = vertices.ToArray();
        mesh.uv = uv.ToArray();
        mesh.normals = normals.ToArray();
        mesh.triangles = triangles.ToArray();
        return mesh;
    }

    // A cube of the given edge about its local origin.
    static Mesh Box(float size) {
        float h = size / 2;
        Mesh mesh = new Mesh();
        mesh.vertices = new Vector3[] {
            new Vector3(-h, -h, -h), new Vector3(h, -h, -h), new Vector3(h, h, -h), new Vector3(-h, h, -h),
            new Vector3(-h, -h, h), new Vector3(h, -h, h), new Vector3(h, h, h), new Vector3(-h, h, h)
        };
        mesh.triangles = new int[] {
            0, 2, 1, 0, 3, 2, 4, 5, 6, 4, 6, 7, 0, 1, 5, 0, 5, 4,
            3, 6, 2, 3, 7, 6, 0, 4, 7, 0, 7, 3, 1, 2, 6, 1, 6, 5
        };
        return mesh;
    }
}
