using UnityEngine;
using Xunit;

// Camera navigation (M14) and HUD lines / measure labels (M25) on the loaded guideline 3939 (a wall shelf, node 1, its
// front face at z = -0.2, with two bottles), driven by the mouse as Config/InputConfig.xml maps it.
[Collection("api")]
public class CameraJobTests : SceneTest
{
    public CameraJobTests(ApiFixture fixture) : base(fixture) { }

    static readonly Vector3 Center = new Vector3(960, 540, 0);   // the screen's centre, over the shelf once framed

    Transform LoadFramed()
    {
        OpenGuideline(Fixture.V5Session());
        CameraController.Main.FocusOnScene(CameraController.ViewOrientation.Front, false);   // looks along +z at the shelf
        Host.MoveMouse(Center);   // the pointer hovers the shelf: the pick the modes start from
        return Camera.main.transform;
    }


    [Fact]
    public void M14_TheWheelZoomsToThePickTheMiddleButtonPansTheRightButtonOrbitsAndTheZoomModeDragZooms()
    {
        var camera = LoadFramed();
        var start = camera.position;
        var pick = new Vector3(start.x, start.y, -0.2f);
        Host.ScrollMouse(Center, 0.1f);   // a tenth of the way to the pick
        Near(start + 0.1f * (pick - start), camera.position);

        start = camera.position;   // the picked point stays under the pointer: the camera moves by the pixels at its depth
        // World size of one pixel at the pick's depth: the height the vertical field of view spans
        // there, divided by Screen.height. For example, depth 2 and 60° give 2·2·tan 30°/1080 ≈
        // 0.00214.
        float worldPerPixel = 2f * (pick.z - start.z) * Mathf.Tan(0.5f * Camera.main.fieldOfView * Mathf.Deg2Rad) / Screen.height;
        Host.DragMouse(2, Center, Center + new Vector3(192, 108, 0));
        // Dragging right and up moves the camera left and down by that world distance, so the
        // picked point stays under the pointer.
        Near(start - worldPerPixel * new Vector3(192, 108, 0), camera.position);

        Host.MoveMouse(Center);   // "Mouse X"/"Mouse Y" are 0.1 per pixel: 200 px right and 100 px up turn by 20° yaw and 10° pitch
        start = camera.position;
        pick = new Vector3(start.x, start.y, -0.2f);
        Host.DragMouse(1, Center, Center + new Vector3(200, 100, 0));
        // This is compared with camera.rotation itself, which holds only because the front framing
        // leaves the camera unrotated: 10° pitch about x, 20° yaw about y.
        var turn = Quaternion.Euler(10, 20, 0);
        Assert.True(Quaternion.Angle(turn, camera.rotation) < 0.01f, camera.rotation.eulerAngles.ToString());
        // The orbit turns the camera's offset from the pick about the pick.
        Near(pick + turn * (start - pick), camera.position);

        Host.PressKeys(KeyCode.Z);   // the zoom mode: each 1 px step of a 10 px upward drag goes 10% of the way to the pick
        Host.MoveMouse(Center);
        start = camera.position;
        Host.DragMouse(0, Center, Center + new Vector3(0, 10, 0));   // the orbit kept the pick under the centre
        // Ten steps of 10% each leave 0.9^10 ≈ 0.349 of the distance to the pick.
        Near(pick + Mathf.Pow(0.9f, 10) * (start - pick), camera.position);
    }

    [Fact]
    public void M14_AMiddleDragOverEmptySpaceLeavesTheCameraInPlace()
    {
        var camera = LoadFramed();
        var corner = new Vector3(5, Screen.height - 5, 0);   // above the shelf: nothing to pick
        Host.MoveMouse(corner);
        var start = camera.position;
        Host.DragMouse(2, corner, corner + new Vector3(50, -20, 0));
        Near(start, camera.position);
    }

    [Fact]
    public void M14_TheAnimModeTravelsTheWayPointsInTurn()
    {
        var camera = LoadFramed();
        var commands = CommandManager.GetInstance();
        commands.SetCommand("AddCameraWayPoint( 0, front, Vector3(0,1,-3), Vector3(10,0,0), 60, 0.1 )");
        commands.SetCommand("AddCameraWayPoint( 1, side, Vector3(3,1,0), Vector3(10,-90,0), 50, 0.1 )");
        Host.Frame();
        var controller = (Guideline3d.GuidelineCameraController)CameraController.Main;
        controller.AnimCameraEnabled = true;   // the camera panel's play button
        // Tolerances: 1e-4 in position, 0.01° in rotation, 1e-3 in horizontal field of view.
        bool At(Vector3 position, Vector3 euler, float fov) => (camera.position - position).magnitude < 1e-4f
            && Quaternion.Angle(camera.rotation, Quaternion.Euler(euler)) < 0.01f && Mathf.Abs(controller.HorizontalFov - fov) < 1e-3f;
        Host.Frame();
        Assert.False(At(new Vector3(0, 1, -3), new Vector3(10, 0, 0), 60));   // on its way, not there at once
        Assert.True(RunUntil(() => At(new Vector3(0, 1, -3), new Vector3(10, 0, 0), 60), 30));
        Assert.True(RunUntil(() => At(new Vector3(3, 1, 0), new Vector3(10, -90, 0), 50), 30));
        // After the last way point the camera heads back to way point 0.
        Assert.True(RunUntil(() => At(new Vector3(0, 1, -3), new Vector3(10, 0, 0), 60), 30));   // and round again
    }

    [Fact]
    public void M25_TheRotateGizmoDrawsA150PixelDiscAndItsAngleLabelAtTheBottle()
    {
        var camera = LoadFramed();
        CommandManager.GetInstance().SetCommand("Select( 2 )");
        GuidelineUIManager.GetInstance().SetManipMode(ManipMode.Rotate);
        Host.Frame();
        var bottle = SceneManager.GetInstance().GetNode(2).transform.position;
        // 150 px at the bottle's distance, the vertical field of view spanning the screen's 1080 px
        float radius = 150f * 2f * Mathf.Tan(0.5f * Camera.main.fieldOfView * Mathf.Deg2Rad) * (bottle - camera.position).magnitude / Screen.height;
        Assert.Equal(radius, RotateGizmo.GetInstance().GetComponentInChildren<HUDDiscRenderer>().m_radius, 4);
        var label = Object.FindObjectOfType<LORREDOR.UI.MeasureLabel>();   // made by MeasureLabelController.Create
        Assert.Equal("0.0°", label.label.text);
        Near(bottle + 0.5f * new Vector3(radius, 0.015f, 0), label.transform.position);   // half way to the disc's edge
    }

    [Fact]
    public void M25_TheFloorPlanOutlineIsDrawnAsAQuadStripPerSideAndAScreenSizedSpherePerCorner()
    {
        OpenGuideline(Fixture.V5Session("GuidelineId=3940"));
        var (pos, outline) = DrawFloorPlan();
        var corners = new[] { new Vector3(-2, 0, -1), new Vector3(2, 0, -1), new Vector3(2, 0, 1), new Vector3(-2, 0, 1) };
        var line = pos.GetComponentInChildren<HUDLineRenderer>();
        var mesh = line.Mesh;   // per side: 8 vertices at its start, their normals at its end (the shader widens them on screen)
        // 4 sides × 8 vertices = 32 vertices, and 18 indices (6 triangles) per side.
        Assert.Equal((32, 4 * 18), (mesh.vertexCount, mesh.triangles.Length));
        for (int i = 0; i < 4; i++)
        {
            // Side i's last vertex is its start corner and its first normal is its end. Side 3
            // wraps round to corner 0.
            Near(corners[i], line.transform.TransformPoint(mesh.vertices[8 * i + 7]));
            Near(corners[(i + 1) % 4], line.transform.TransformPoint(mesh.normals[8 * i]));
        }
        var camera = Camera.main;   // and each corner is a sphere 6 px in radius at its depth
        foreach (var sphere in pos.GetComponentsInChildren<HUDSphereRenderer>())
        {
            float depth = Mathf.Abs(Vector3.Dot(sphere.transform.position - camera.transform.position, camera.transform.forward));
            // For example, at depth 4 with a 60° field: 6·2·4·tan 30°/1080 ≈ 0.0257.
            Assert.Equal(6f * 2f * depth * Mathf.Tan(0.5f * camera.fieldOfView * Mathf.Deg2Rad) / Screen.height, sphere.transform.localScale.x, 5);
            Assert.NotNull(sphere.GetComponent<MeshFilter>().sharedMesh);
        }
        // Exactly one sphere per corner, no more.
        Assert.Equal(4, pos.GetComponentsInChildren<HUDSphereRenderer>().Length);
    }
}
