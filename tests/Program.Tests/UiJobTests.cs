using System;
using System.IO;
using System.Linq;
using LORREDOR.UI;
using LORREDOR.UI.Interface;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zenject;

// The user interface (U01 actions, U02/U20 shortcuts, U03 modes, U04 camera UI, U05 library, U06 inspector, U07 binding,
// U08 popups, U09 notifications, U10 tooltips, U11 action buttons and text-field focus, U12 loading wheel, U13 rights,
// U14 warnings, U15 settings, U16 help, U17 styles, U18 cursor), driven in the Display scene the way a click (or a key) drives it.
[Collection("api")]
public class UiJobTests : SceneTest
{
    public UiJobTests(ApiFixture fixture) : base(fixture) { }

    // The Display scene loaded with a guideline.
    SceneContext LoadDisplay(string element = "GuidelineId=3939", bool waitReady = true)
    {
        var context = Player.LoadDisplayScene();
        GuidelineManager.GetInstance().SetClientSessionInfo(Fixture.V5Session(element));
        if (waitReady) Assert.True(RunUntil(Player.IsSceneReady, 60));
        return context;
    }

    static T Shown<T>() where T : Component => UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault();

    [Fact]
    public void U09_AFailedGuidelineRequestShowsANotification()
    {
        LoadDisplay("GuidelineId=999999", waitReady: false);
        Assert.True(RunUntil(() => Shows("Error retrieving guideline!"), 30));
    }

    [Fact]
    public void U08_PopupOkAndCancelRunTheirCallbacks()
    {
        LoadDisplay();
        int ok = 0, cancel = 0;
        var context = new PopupContext("title", "question", PopupContext.Mode.OkCancel, true, null, () => ok++, () => cancel++);
        var popup = UIMainController.Instance.DisplayPopup(context).GetComponent<PopupWindow>();
        Assert.Null(UIMainController.Instance.DisplayPopup(context));   // one popup of a skin at a time
        Assert.Equal("question", popup.content.text);
        popup.okButton.onClick.Invoke();
        Host.Frame();
        Assert.True(popup == null);
        popup = UIMainController.Instance.DisplayPopup(context).GetComponent<PopupWindow>();
        popup.cancelButton.onClick.Invoke();
        Host.Frame();
        Assert.Equal((1, 1), (ok, cancel));
    }

    [Fact]
    public void U15_SettingsDialogStoresASettingThatTheNextStartReads()
    {
        LoadDisplay();
        Assert.True(Shown<PostProcessingSwitch>().imageFxActivated);
        Press("Settings");
        var settings = Shown<UserUISettings>();
        Host.Frame();
        settings.GetComponentsInChildren<Toggle>().First(t => t.name == "PostFx").isOn = false;
        settings._cancel.onClick.Invoke();
        Application.Quit();
        Assert.Contains("\"useAO\": 0", File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json")));
        try
        {
            NewPlay();
            LoadDisplay();
            Assert.False(Shown<PostProcessingSwitch>().imageFxActivated);
        }
        finally
        {
            PlayerPrefs.DeleteKey("useAO");
            PlayerPrefs.Save();
        }
    }

    [Fact]
    public void U16_HelpDialogToggleBindsTheCaptionLabelsProperty()
    {
        LoadDisplay();
        Press("Help");
        var help = Shown<UIHelp>();
        Host.Frame();
        Assert.StartsWith("LORREDOR Display 3D v. ", help.version.text);
        help.displayCaptionLabelsToggle.isOn = true;
        Assert.True(UIMainController.Instance.displayCaptionLabels.Value);
        help.displayCaptionLabelsToggle.isOn = false;
        Assert.False(UIMainController.Instance.displayCaptionLabels.Value);
    }

    [Fact]
    public void U06_InspectorShowsTheSelectedItemsPropertyAndItsButtonRunsTheCommand()
    {
        LoadDisplay();
        var commandManager = CommandManager.GetInstance();
        Console($"CreateItem(1008, Vector3(0,0,0), Quaternion(0,0,0,1), {SceneManager.GetInstance().GetRootNode().m_id}, Default, false, null)\n");
        MultiShapeItem scarf = null;   // several variants: selecting it shows the next-variant inspector
        Assert.True(RunUntil(() => (scarf = UnityEngine.Object.FindObjectOfType<MultiShapeItem>()) != null && scarf.IsLoaded, 10));
        Console($"Select({scarf.m_id})\n");
        var binder = Shown<ButtonBinder>();
        Assert.Equal("NextVariant", binder.fieldName);
        int before = commandManager.GetUndoStack().Count;
        binder.GetComponent<Button>().onClick.Invoke();
        Host.Frame();
        Assert.Equal(before + 1, commandManager.GetUndoStack().Count);
    }

    [Fact]
    public void U19_LosingTheFocusPausesTheCamerasUntilItComesBack()
    {
        var focus = LoadDisplay().Container.Resolve<IApplicationFocusController>();
        var camera = Camera.main;
        Host.SetFocus(false);
        Assert.True(focus.IsInSleepMode);
        Assert.False(camera.enabled);
        Host.SetFocus(true);
        Assert.True(camera.enabled);
    }

    // The view buttons frame the scene (a view pressed while the last one's 0.5 s transition runs is ignored, by
    // CameraController.FocusOnScene); the walk radio switches the camera and shows the field-of-view slider, which sets the
    // camera's fov as the nearby-objects slider (shown by its toggle) sets its near plane.
    [Fact]
    public void U01_U04_ViewButtonsAndCameraModeRadiosFrameAndSwitchTheCamera()
    {
        LoadDisplay();
        var camera = (Guideline3d.GuidelineCameraController)CameraController.Main;
        var topBar = Shown<TopBar>().transform;
        Press("ViewTop");
        RunUntil(() => false, 1);
        Near(Vector3.down, camera.transform.forward);
        Press("ViewFront");
        RunUntil(() => false, 1);
        Near(Vector3.forward, camera.transform.forward);
        topBar.Find("Walk").GetComponent<Toggle>().isOn = true;
        Assert.True(camera.WalkCameraEnabled);
        Assert.Equal("cameraWalk", ((CustomMouseCursor)UIMainController.Instance.Cursor).MainCursor.name);
        Shown<CameraFov>().GetComponent<Slider>().value = 0.5f;
        Assert.Equal(90f, camera.HorizontalFov, 3);
        topBar.Find("HideNearbyObjects").GetComponent<Toggle>().isOn = true;
        Shown<NearbyObjects>().GetComponent<Slider>().value = 0.3f;
        Assert.Equal(0.3f, camera.Camera.nearClipPlane, 3);
    }

    // U14: the panel opened as the Warnings action opens it (the toolbar's Warnings button triggers that action).
    [Fact]
    public void U14_WarningsPanelCountsTheArchivedItemsAndSelectsThem()
    {
        LoadDisplay();
        var state = Fixture.Api.Store.Item("1006")["state"].AsObject();
        lock (Fixture.Api.Store.Sync) state["enabled"] = "true";   // an archived item still enabled: the scene loads it
        try
        {
            CommandManager.GetInstance().SetCommand("CreateItem(1006, Vector3(0,0.3,0), Quaternion(0,0,0,1), 1, Default, false, null)");
            CommandManager.GetInstance().SetCommand("CreateItem(1006, Vector3(0.3,0.3,0), Quaternion(0,0,0,1), 1, Default, false, null)");
            Assert.True(RunUntil(() => new[] { 4, 5 }.All(n => SceneManager.GetInstance().GetNode(n)?.GetComponentInChildren<Renderer>() != null), 20));
        }
        finally
        {
            lock (Fixture.Api.Store.Sync) state["enabled"] = "false";
        }
        Press("Warnings");
        Host.Frame();
        var panel = Shown<WarningPanel>();
        Assert.True(Shows("2 archived items"));
        panel.transform.Find("Archived/Select").GetComponent<Button>().onClick.Invoke();
        Host.Frame();
        Assert.Equal(new[] { "1006", "1006" }, ManipulationsManager.GetInstance().SelectedNodes.Select(n => ((Item)n).Model.GetExternalId()));
    }

    [Fact]
    public void U13_U17_StyledTopBarShowsTheGuidelineAndHidesWidgetsTheRightsDoNotAllow()
    {
        LoadDisplay();
        var topBar = Shown<TopBar>();
        Assert.Equal("Spring window", topBar.sceneName.text);
        Assert.Equal(new Color(0.2f, 0.4f, 0.6f, 1f), topBar.GetComponent<Image>().color);   // U17: its style
        Assert.True(topBar.transform.Find("Save").gameObject.activeSelf);
        Assert.False(topBar.transform.Find("V4Turnover").gameObject.activeSelf);
    }

    // U12: a library folder's wheel stands in its content's grid and goes with the content's arrival; the import's wheel
    // shows until the guideline is placed.
    [Fact]
    public void U12_ImportingAGuidelineShowsALoadingWheelUntilItIsPlaced()
    {
        LoadDisplay();
        OpenFolder("Acme Beauty");
        OpenFolder("Skincare");
        Assert.True(RunUntil(() => Shows("Serum 30ml"), 10));
        Assert.Null(Shown<LoadingWheel>());
        CommandManager.GetInstance().SetCommand("Import3dGuideline(3939, Vector3(1,0,0), null)");
        Assert.NotNull(Shown<LoadingWheel>());
        Assert.True(RunUntil(() => Shown<LoadingWheel>() == null, 20));
    }

    // The toolbar's grid toggle (U03) and the "toggleGrid"/undo shortcuts (U02, U20: another combo is another event) drive
    // the grid and the undo stack, which the undo button follows; keys typed into a text field (the new note's comment) are
    // no shortcuts until it is deselected (U11).
    [Fact]
    public void U02_U03_U11_U20_ToggleAndShortcutsDriveTheGridAndUndoButNotWhileTyping()
    {
        LoadDisplay();
        var ui = UIMainController.Instance;
        var graphics = GraphicsManager.GetInstance();
        bool grid = graphics.ShowGrid;
        ui.TriggerToggle(ToggleName.ShowGrid, !grid);
        Assert.Equal(!grid, graphics.ShowGrid);
        Host.PressKeys(KeyCode.G);
        Assert.Equal(grid, graphics.ShowGrid);
        Host.PressKeys(KeyCode.LeftShift, KeyCode.G);
        Assert.Equal(grid, graphics.ShowGrid);
        Assert.False(ui.CheckActivation(ActionName.Undo));
        CommandManager.GetInstance().SetCommand("Select( 1 )");
        Host.Frame();
        Assert.True(ui.CheckActivation(ActionName.Undo));
        Host.PressKeys(KeyCode.LeftControl, KeyCode.Z);
        Assert.Empty(CommandManager.GetInstance().GetUndoStack());
        CommandManager.GetInstance().SetCommand("AddNoteV2( 2, Vector3(0,0.3,0) )");
        Host.Frame();
        var events = UnityEngine.EventSystems.EventSystem.current;
        events.SetSelectedGameObject(UnityEngine.Object.FindObjectOfType<PanelNoteController>().inputComment.gameObject);
        Host.Frame();
        Host.PressKeys(KeyCode.G);
        Assert.Equal(grid, graphics.ShowGrid);
        events.SetSelectedGameObject(null);
        Host.Frame();
        Host.PressKeys(KeyCode.G);
        Assert.Equal(!grid, graphics.ShowGrid);
    }

    // U05: a library item's Select, then a left click on the floor (3939's scene hides it: B shows it) creates the item there.
    [Fact]
    public void U05_LibraryFoldersOpenOnClickAndListTheirItemsAndAClickDropsOne()
    {
        LoadDisplay();
        Host.PressKeys(KeyCode.B);
        OpenFolder("Acme Beauty");
        OpenFolder("Skincare");
        Assert.True(RunUntil(() => Shows("Serum 30ml"), 10));
        var item = UnityEngine.Object.FindObjectsOfType<TreeViewItemDrawer>().Single(i => i.label.text == "Serum 30ml");
        Assert.Equal("2", item.count.text);   // two of them in the scene
        item.select.onClick.Invoke();
        Assert.Equal("itemCreation", InputController.Main.GetActiveInputModeName());
        Assert.Equal("createItem", ((CustomMouseCursor)UIMainController.Instance.Cursor).MainCursor.name);
        var camera = Camera.main;
        camera.transform.position = new Vector3(0, 1.5f, -4);
        camera.transform.rotation = Quaternion.Euler(20, 0, 0);
        var floor = camera.WorldToScreenPoint(new Vector3(1.5f, 0, -1.5f));
        Host.MoveMouse(floor);
        Host.ClickMouse(0, floor);
        Item dropped = null;
        Assert.True(RunUntil(() => (dropped = SceneManager.GetInstance().GetNode(4) as Item) != null, 12));
        Assert.Equal("1001", dropped.Model.GetExternalId());
        Near(new Vector3(1.5f, 0.001f, -1.5f), dropped.Transform.position);   // lifted 1 mm off the floor
    }

    [Fact]
    public void U10_HoveringAButtonShowsItsTooltipUntilThePointerLeaves()
    {
        LoadDisplay();
        var save = Shown<TopBar>().transform.Find("Save").GetComponent<Tooltip>();
        var tooltip = (TooltipController)UIMainController.Instance.TooltipController;
        var pointer = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
        save.OnPointerEnter(pointer);
        Assert.True(tooltip.Visible);
        Assert.Equal("Save the guideline", tooltip.GetComponentInChildren<Text>().text);
        save.OnPointerExit(pointer);
        Assert.False(tooltip.Visible);
    }
}
