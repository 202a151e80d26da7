using System;
using System.Linq;
using LORREDOR.UI;
using LORREDOR.UI.Interface;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Windows and widgets (U11), the turnover import dialog (M21) and the note edit panel (M19), driven in the Display
// scene the way a click drives them (the widget's onClick/onValueChanged).
[Collection("api")]
public class UiWidgetJobTests : SceneTest
{
    public UiWidgetJobTests(ApiFixture fixture) : base(fixture) { }

    void LoadDisplay(bool v4 = false, string element = "GuidelineId=3939")
    {
        OpenGuideline(v4 ? Fixture.V4Session(element) : Fixture.V5Session(element));
    }

    [Fact]
    public void M21_TheImportDialogHandsTheChosenDatasetMarketStoreAndDatesToTheTurnover()
    {
        LoadDisplay(v4: true);
        var dialog = UIMainController.Instance.DisplayPopup(new PopupContext { mode = PopupContext.Mode.OkCancel }, PopupSkin.TurnoverImport)
            .GetComponent<TurnoverImportBuilder>();
        // A Dropdown clamps value to its option count, so setting it before the options arrive
        // would leave it at 0.
        Assert.True(RunUntil(() => dialog.dataFieldDD.options.Count == 2, 10));
        dialog.dataFieldDD.value = 1;   // "Sales 2026", segmented by market and store
        // The market and store lists fill only after a segmented dataset is chosen. Wait for them
        // for the same clamping reason.
        Assert.True(RunUntil(() => dialog.marketFieldDD.interactable && dialog.storeFieldDD.interactable, 10));
        dialog.marketFieldDD.value = 1;   // "France"
        dialog.storeFieldDD.value = 2;    // "Lyon Part-Dieu"
        Assert.Equal(("France", "Lyon Part-Dieu"), (dialog.marketListContent.GetComponentInChildren<ItemController>().name.text,
            dialog.storeListContent.GetComponentInChildren<ItemController>().name.text));
        Assert.True(RunUntil(() => dialog.generate.gameObject.activeSelf, 10));   // the filtered periods arrived: Lyon sold in February and March
        Assert.Equal(2, dialog.toDayMonthDD.options.Count);
        dialog.toDayMonthDD.value = 1;   // to the second period's end
        int before;
        // Snapshot the request count under the store's lock so GradientRequest only looks at
        // requests sent after the click, not ones from loading the guideline.
        lock (Fixture.Api.Store.Sync) before = Fixture.Api.Store.Requests.Count;
        dialog.generate.onClick.Invoke();
        Assert.True(RunUntil(() => GradientRequest(before) != null, 10));
        // The body is form-encoded, so '+' becomes a space before unescaping. Doing it after would
        // also turn any '+' that arrived as %2B into a space.
        var filter = Uri.UnescapeDataString(GradientRequest(before).Body.Replace('+', ' '));
        Assert.Contains("<dateStart>1769904000</dateStart><dateEnd>1775001600</dateEnd>", filter);   // 2026-02-01 to the second period's end, 2026-04-01
        Assert.Contains("<segmentation><item key=\"market\"><item type=\"string\" key=\"0\">France</item></item><item key=\"pos_name\"><item type=\"string\" key=\"0\">Lyon Part-Dieu</item></item></segmentation>", filter);
    }

    // AddNoteV2 opens the note edit panel (ToggleWindowController, on the note's EditNote) on the new note.
    PanelNoteController AddNote()
    {
        LoadDisplay();
        Run("AddNoteV2( 2, Vector3(0,0.3,0) )");
        return UnityEngine.Object.FindObjectOfType<PanelNoteController>();
    }

    [Fact]
    public void M19_TheEditPanelOpenedOnANewNoteSetsItsColourAndCommentAndDeletesIt()
    {
        var panel = AddNote();
        var note = (NoteWindow)HUDNoteV2Manager.Instance.GetAllNotes().Single();
        Assert.True(RunUntil(() => note.ReadyForShooting, 10));   // sized, though its prefab has no side resizer
        Assert.Same(note.Controller, panel.NoteController);
        var palette = panel.t_noteColor.transform.parent;   // NoteConfig's four note colours
        Assert.Equal(4, palette.childCount);
        // The setter raises onValueChanged synchronously, as a click would.
        palette.GetChild(1).GetComponent<Toggle>().isOn = true;
        Assert.Equal("81D4FA", ColorUtility.ToHtmlStringRGB(note.minimized.GetComponent<Image>().color));
        panel.t_comment.isOn = true;
        panel.inputComment.onEndEdit.Invoke("Restock on Monday");
        Assert.Equal("Restock on Monday", note.comment.text);
        panel.RemoveNote();   // its delete button
        // One frame lets the removal and the window closing take effect before the checks.
        Host.Frame();
        Assert.True(note.IsDeleted);   // undoably: RemoveNoteV2
        Assert.False(panel.gameObject.activeSelf);   // the window closed with its note
    }

    [Fact]
    public void U11_AWindowDraggedByItsTitleFollowsThePointerAndIsPutBackInsideTheScreen()
    {
        var window = AddNote().GetComponent<LORREDORWindow>();   // 100 x 100, centred on its position
        var start = window.transform.localPosition;
        var pointer = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
        pointer.pointerPressRaycast = new UnityEngine.EventSystems.RaycastResult { screenPosition = (Vector2)window.transform.position + new Vector2(0, -5) };
        window.OnBeginDrag(pointer);   // 5 px under its top: the title bar
        pointer.position = pointer.pressPosition + new Vector2(300, -200);
        window.OnDrag(pointer);
        Assert.Equal(start + new Vector3(300, -200, 0), window.transform.localPosition);
        pointer.position = pointer.pressPosition + new Vector2(3000, 0);
        window.OnDrag(pointer);
        window.OnEndDrag(pointer);
        // The drag of 3000 px is clamped on OnEndDrag. With a half-width of 960 and a 100-wide
        // window, the centre stops at 910. y is untouched because the last drag had no vertical
        // offset.
        Assert.Equal(new Vector3(960 - 50, start.y, 0), window.transform.localPosition);   // its right edge on the screen's
    }

    [Fact]
    public void U11_TheColourPickerOpenedFromTheFloorPlansInspectorColoursItsFloor()
    {
        LoadDisplay(element: "GuidelineId=3940");
        var (pos, _) = DrawFloorPlan();
        Host.ClickMouse(0, new Vector2(960, 540));   // selects the outline: the inspector shows its look
        Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<ColorBinder>() != null, 1));
        UnityEngine.Object.FindObjectOfType<ColorBinder>().GetComponent<Button>().onClick.Invoke();
        Host.Frame();
        var picker = UnityEngine.Object.FindObjectOfType<LORREDORColorPicker>();
        picker.template.transform.parent.GetChild(2).GetComponent<Button>().onClick.Invoke();   // the third colour: 0.8, 0.2, 0.2
        Host.Frame();
        var outline = ((LORREDOR.Displayer.Modifier.ModeledPointOfSaleModifier)((LORREDOR.Displayer.Items.Model.ModifiableItemModel)pos.Model).Modifiers[0]).ControlOutlines.Single();
        Assert.Equal("CC3333", ColorUtility.ToHtmlStringRGB(outline.FloorColor));
        // Unity's == reports a destroyed object as null. Assert.Null would fail here because the
        // C# reference is still set.
        Assert.True(picker == null);   // closed on the choice
    }

    [Fact]
    public void U11_ATabsToggleShowsAndHidesItsToolbar()
    {
        LoadDisplay();
        var tab = UnityEngine.Object.FindObjectOfType<LibraryContentDrawer>().inspectorTab;
        Assert.True(tab.IsSelected && tab.toolbar.activeSelf);
        // Setting isOn fires onValueChanged at once, so the toolbar changes without a frame.
        tab.GetComponent<Toggle>().isOn = false;
        Assert.False(tab.toolbar.activeSelf);
        tab.GetComponent<Toggle>().isOn = true;
        Assert.True(tab.toolbar.activeSelf);
    }

    static void Run(string command)
    {
        CommandManager.GetInstance().SetCommand(command);
        // Gives the queued command a frame to run before callers look for its result.
        Host.Frame();
    }

    LorredorApi.RequestRecord GradientRequest(int from)
    {
        // Null until a matching request arrives after index from, which lets RunUntil poll it.
        lock (Fixture.Api.Store.Sync) return Fixture.Api.Store.Requests.Skip(from).FirstOrDefault(r => r.Path == "/data/turnover/getgradient");
    }
}
