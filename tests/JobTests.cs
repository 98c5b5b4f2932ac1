/*
 * Tests for the example scene: each test rebuilds the scene with Scene.Build, drives Main through
 * its public methods in the order the application uses (computeViewPoints, then
 * computeOcclusionGraph, then setCurrentTarget and performFinalCut), and checks geometries by tag,
 * activity and triangle count. The scene list, PlayerPrefs and Main.currentTarget are static and
 * so are shared across tests. Occlusion graphs and screenshots are files in the working folder,
 * and the file counts asserted here assume that each test starts with none there.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Scene.Build stores 0 ("Window Cut") or 1 ("Box Cut") under each geometry's name plus
/// "_CM_choincesIndex" before any Start runs, so each CutManager must build that cut type once for
/// each of the two cameras.
/// </summary>
public class CutChoiceTests : SceneTest {

    [Theory]
    [InlineData("Window Cut", typeof(FreeformWindowCut))]
    [InlineData("Box Cut", typeof(BoxCut))]
    public void StartBuildsTheStoredCutForEveryCamera(string cutName, System.Type cutType) {
        Scene.Build(cutName);

        foreach (GameObject geometry in Scene.Geometries) {
            CutManager manager = geometry.GetComponent<CutManager>();
            Assert.Equal("CutObject", geometry.tag);
            Assert.Equal(geometry.name, manager.getNameOfGeo());
            Assert.True(manager.hasCuts());
            Assert.Equal(2, manager.cutPerViewpoint.Count);
            Assert.IsType(cutType, manager.getCut(1));
            Assert.Same(geometry.transform, manager.getCut(1).getTransform());
        }
    }

    [Fact]
    public void WithoutAStoredChoiceOnlyASetNameGivesCuts() {
        Scene.Build("Window Cut");
        // Neither name has a key in PlayerPrefs, because Build writes keys only for
        // Scene.Geometries, so only the cut name set on "Named" can lead to a cut.
        CutManager unchosen = new GameObject("Unchosen").AddComponent<CutManager>();
        CutManager named = new GameObject("Named").AddComponent<CutManager>();
        named.setCutName("Box Cut");

        try {
            Scene.Start(unchosen);
            Scene.Start(named);

            Assert.False(unchosen.hasCuts());
            Assert.IsType<BoxCut>(named.getCut(0));
        } finally {
            // Both objects joined the static scene list when they were constructed, and Build
            // destroys only what it built itself, so without this they would stay in later tests'
            // raycasts and lookups.
            Object.DestroyImmediate(unchosen.gameObject);
            Object.DestroyImmediate(named.gameObject);
        }
    }
}

public class ViewPointTests : SceneTest {

    [Fact]
    public void ComputeViewPointsGivesViewpointNTheNthCutOfEveryObject() {
        Main main = Scene.Build("Window Cut");
        main.computeViewPoints();
        // The second call checks that viewpoints are rebuilt rather than appended, so the count
        // stays at two, one per camera.
        main.computeViewPoints();

        FieldInfo cutsField = typeof(ViewPoint).GetField("cuts", BindingFlags.Instance | BindingFlags.NonPublic);
        List<ViewPoint> viewPoints = (List<ViewPoint>)typeof(Main)
            .GetField("viewPointList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(main);
        Assert.Equal(2, viewPoints.Count);
        for (int n = 0; n < 2; n++) {
            // Viewpoint n must hold the n-th cut of every geometry, in the order Scene.Geometries
            // was built.
            Assert.Equal(Scene.Geometries.Select(g => g.GetComponent<CutManager>().getCut(n)),
                (List<Cut>)cutsField.GetValue(viewPoints[n]));
        }
    }

    [Fact]
    public void SetActiveViewpointSwitchesCamerasAndRejectsABadIndex() {
        Main main = Scene.Build("Window Cut");
        main.computeViewPoints();

        main.setActiveViewpoint(1);
        // With two cameras, 2 and -1 are both out of range: each must be reported and must leave
        // camera 1 as the active one.
        main.setActiveViewpoint(2);
        main.setActiveViewpoint(-1);

        Assert.False(main.cameras[0].activeSelf);
        Assert.True(main.cameras[1].activeSelf);
        Assert.Contains("Position 2", Errors.ToString());
        Assert.Contains("Position -1", Errors.ToString());
    }
}

public class OcclusionGraphTests : SceneTest {

    static string CacheFile(Main main, int camera) {
        Transform pose = main.cameras[camera].transform;
        // Single throws on zero or several matches, so the bare call below asserts that camera 1
        // has exactly one file. The name comes from the stub's pose hashes, which are the same in
        // every run.
        return Directory.GetFiles(".", pose.position.GetHashCode() + "_" + pose.rotation.GetHashCode() + "_*.xml").Single();
    }

    [Fact]
    public void ComputeOcclusionGraphSavesEachGeometrysDirectOccluders() {
        Main main = Scene.Build("Window Cut");
        main.computeViewPoints();
        main.computeOcclusionGraph();

        IEnumerable<string> entries = XDocument.Load(CacheFile(main, 0)).Root.Elements()
            .Select(e => (string)e.Element("Key") + ">" + (string)e.Element("Value"));
        // From camera 0, TargetA at z 6 lies behind Inner at z 3, which spans x from -2 to 2.
        // TargetB, at x 4 with edges at 3 and 5, misses Inner and is hidden only by the wall (x
        // from -5 to 5). The wall has no occluder, so its value is empty.
        Assert.Equal(new[] { "Inner>Wall", "TargetA>Inner", "TargetB>Wall", "Wall>" }, entries.OrderBy(e => e));
        CacheFile(main, 1);
    }

    [Fact]
    public void AReloadedGraphCutsAsTheComputedOne() {
        Main main = Prepared("Window Cut", "A");
        main.performFinalCut();
        int[] computed = Scene.Geometries.Select(g => Triangles(g.name)).ToArray();

        // The same poses and names, as in a later run in the same folder: the cache is loaded.
        main = Prepared("Window Cut", "A");
        main.computeOcclusionGraph();
        main.performFinalCut();

        // Two files, one per camera, show that the second run loaded the cache instead of writing
        // new files.
        Assert.Equal(2, Directory.GetFiles(".", "*.xml").Length);
        Assert.Equal(computed, Scene.Geometries.Select(g => Triangles(g.name)).ToArray());
        Assert.Equal("", Errors.ToString());
    }

    [Fact]
    public void AMovedCameraGetsAGraphOfItsOwn() {
        Main main = Prepared("Window Cut", "A");
        main.cameras[0].transform.position = new Vector3(0, 1, -10);
        main.computeViewPoints();
        main.computeOcclusionGraph();

        // Raising camera 0 to y 1 changes its position hash, so a third file is written next to
        // the two earlier ones.
        Assert.Equal(3, Directory.GetFiles(".", "*.xml").Length);
    }
}

public class TargetTests : SceneTest {

    [Fact]
    public void SetCurrentTargetPicksTheTargetByNameAndLogsAnUnknownOne() {
        Main main = Scene.Build("Window Cut");
        main.setCurrentTarget("B");
        main.setCurrentTarget("C");

        Assert.Equal(new[] { Geometry("TargetB") }, Main.currentTarget);
        // The unknown name must leave B as the current target.
        Assert.Contains("Name C ", Errors.ToString());
    }
}

public class CutTests : SceneTest {

    [Fact]
    public void PrecomputeCutsGivesEveryCutOfEveryViewpointItsWindows() {
        Main main = Prepared("Window Cut", "A");
        main.precomputeCuts();

        Assert.All(Scene.Geometries, g => Assert.True(g.activeSelf));
        // The 10 by 10 wall has 200 triangles, and precomputing must leave the mesh whole.
        Assert.Equal(200, Triangles("Wall"));
        for (int n = 0; n < 2; n++) {
            FreeformWindowCut cut = (FreeformWindowCut)Geometry("Wall").GetComponent<CutManager>().getCut(n);
            // For both viewpoints, level 9 must keep some but not all of the wall's 200 triangles.
            int kept = cut.computeCut(9, Camera(main, n)).Count / 3;
            Assert.InRange(kept, 1, 199);
        }
    }

    [Fact]
    public void WindowCutOpensHolesThatShowTheTarget() {
        Main main = Prepared("Window Cut", "A");
        main.precomputeCuts();
        main.performFinalCut();

        Assert.Equal(new[] { "TargetA" }, HitsTowardsCorners(Camera(main, 0), "TargetA"));
        // The inner occluder loses 8 of its 32 triangles and the wall 8 of its 200.
        Assert.Equal(24, Triangles("Inner"));
        Assert.Equal(192, Triangles("Wall"));
    }

    [Fact]
    public void WindowCutFromAnAngleCutsTheOuterOccluderOneLevelFurther() {
        Main main = Prepared("Window Cut", "A");
        main.setActiveViewpoint(1);
        main.performFinalCut();

        // The wall occludes the inner occluder, so its hole is one level larger (160 at the same level).
        Assert.Equal(new[] { "TargetA" }, HitsTowardsCorners(Camera(main, 1), "TargetA"));
        Assert.Equal(24, Triangles("Inner"));
        // From this angle the wall loses 72 triangles, against 8 when seen head-on.
        Assert.Equal(128, Triangles("Wall"));
    }

    [Fact]
    public void FinalCutForATargetWithoutGeometriesLeavesEveryGeometryShown() {
        Main main = Prepared("Window Cut", "A");
        Target none = main.gameObject.AddComponent<Target>();
        none.TargetName = "None";
        none.targetObject = new GameObject[0];
        main.setCurrentTarget("None");
        main.performFinalCut();

        // A target with no geometries leaves nothing to uncover, so no geometry may be hidden.
        Assert.All(Scene.Geometries, g => Assert.True(g.activeSelf));
    }

    [Fact]
    public void BoxCutRemovesTheTrianglesInFrontOfTheTarget() {
        Main main = Prepared("Box Cut", "A");
        main.performFinalCut();

        // Both occluders lose some triangles but not all: Inner has 32 and Wall 200.
        Assert.InRange(Triangles("Inner"), 1, 31);
        Assert.InRange(Triangles("Wall"), 1, 199);
        int wall = Triangles("Wall");

        // After a cut from the other camera, the wall is cut from its whole mesh again.
        main.setActiveViewpoint(1);
        main.performFinalCut();
        main.setActiveViewpoint(0);
        main.performFinalCut();
        // Cutting again from camera 0 after a cut from camera 1 gives the same count, which shows
        // the cut starts from the whole mesh and not from the last result.
        Assert.Equal(wall, Triangles("Wall"));
    }

    [Fact]
    public void BoxCutOfATiltedOccluderIsAsDeepAsItsHits() {
        Main main = Scene.Build("Box Cut");
        // Tilted so that it spans far more in z than in y; the box in front of the target takes all of it.
        Geometry("Inner").transform.rotation = Quaternion.Euler(75, 0, 0);
        main.computeViewPoints();
        main.computeOcclusionGraph();
        main.setCurrentTarget("A");
        main.performFinalCut();

        // All 32 of Inner's triangles lie in the box, so none are left.
        Assert.Equal(0, Triangles("Inner"));
    }

    [Theory]
    [InlineData("Window Cut")]
    [InlineData("Box Cut")]
    public void ResetGeometryRestoresMeshAndCollider(string cutName) {
        Main main = Prepared(cutName, "A");
        // The second final cut precomputes on the cut mesh.
        main.performFinalCut();
        main.performFinalCut();
        main.resetGeometry();

        // Box(2) has 12 triangles (6 faces of 2), the 4 by 4 Inner has 32 and the 10 by 10 Wall
        // has 200, listed in build order.
        Assert.Equal(new[] { 12, 12, 32, 200 }, Scene.Geometries.Select(g => Triangles(g.name)));
        // The stub MeshCollider keeps the shape it had when its mesh was assigned, so both
        // occluders can be hit again only if the reset also reassigns their collider meshes.
        Assert.Equal(new[] { "Inner", "TargetA", "Wall" }, HitsTowardsCorners(Camera(main, 0), "TargetA").OrderBy(n => n));
    }
}

public class ScreenshotTests : SceneTest {

    [Fact]
    public void MakeScreenshotNamesItsPng() {
        Main main = Scene.Build("Window Cut");
        // An empty name gives "Screenshot.png", a bare name gains ".png", and a name that already
        // ends in ".png" is kept. The assert lists the whole folder, so it also requires that no
        // other files are there.
        main.makeScreenshot("");
        main.makeScreenshot("shot");
        main.makeScreenshot("view.png");

        Assert.Equal(new[] { "Screenshot.png", "shot.png", "view.png" },
            Directory.GetFiles(".").Select(Path.GetFileName).OrderBy(f => f));
    }
}
