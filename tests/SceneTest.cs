using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The scene, PlayerPrefs and the working directory are the process's: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs each test on the example's scene in a folder of its own, with what is logged as an error
/// kept in Errors.
/// </summary>
public abstract class SceneTest : IDisposable {
    readonly string previousFolder = Directory.GetCurrentDirectory();
    readonly TextWriter previousOut = Console.Out, previousError = Console.Error;
    protected readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    protected readonly StringWriter Errors = new StringWriter();

    protected SceneTest() {
        Directory.CreateDirectory(Folder);
        Directory.SetCurrentDirectory(Folder);
        Console.SetOut(TextWriter.Null);
        Console.SetError(Errors);
    }

    public void Dispose() {
        Console.SetOut(previousOut);
        Console.SetError(previousError);
        Directory.SetCurrentDirectory(previousFolder);
        Directory.Delete(Folder, true);
    }

    /// <summary>
    /// The scene with its viewpoints and occlusion graph computed and the target set.
    /// </summary>
    protected static Main Prepared(string cutName, string target) {
        Main main = Scene.Build(cutName);
        main.computeViewPoints();
        main.computeOcclusionGraph();
        main.setCurrentTarget(target);
        return main;
    }

    protected static GameObject Geometry(string name) {
        return Scene.Geometries.First(g => g.name == name);
    }

    protected static int Triangles(string name) {
        return Geometry(name).GetComponent<MeshFilter>().mesh.triangles.Length / 3;
    }

    protected static Camera Camera(Main main, int i) {
        return main.cameras[i].GetComponent<Camera>();
    }

    /// <summary>
    /// The names of what the rays from the camera through the eight corners of the geometry's
    /// bounds hit.
    /// </summary>
    protected static string[] HitsTowardsCorners(Camera camera, string name) {
        Bounds bounds = Geometry(name).GetComponent<MeshCollider>().bounds;
        return Enumerable.Range(0, 8)
            .Select(i => bounds.min + Vector3.Scale(bounds.size, new Vector3(i & 1, (i >> 1) & 1, (i >> 2) & 1)))
            .SelectMany(corner => Physics.RaycastAll(new Ray(camera.transform.position, corner - camera.transform.position)))
            .Select(hit => hit.transform.name)
            .Distinct()
            .ToArray();
    }
}
