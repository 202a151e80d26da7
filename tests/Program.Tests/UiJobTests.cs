using System;
using System.IO;
using System.Linq;
using LORREDOR.UI;
using LORREDOR.UI.Interface;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zenject;

// The user interface (U06 inspector, U07 binding, U08 popups, U09 notifications, U15 settings, U16 help), driven in the
// Display scene the way a click drives it.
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

    static bool Shows(string text) => UnityEngine.Object.FindObjectsOfType<Text>(true).Any(t => t.text != null && t.text.Contains(text));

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
        UIMainController.Instance.TriggerAction(ActionName.Settings);
        var settings = Shown<UserUISettings>();
        Host.Frame();
        settings.GetComponentsInChildren<Toggle>().First(t => t.name == "PostFx").isOn = false;
        settings._cancel.onClick.Invoke();
        Application.Quit();
        Assert.Contains("\"useAO\": 0", File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json")));
        try
        {
            Host.Reset();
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
        UIMainController.Instance.TriggerAction(ActionName.Help);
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
        commandManager.SetCommand("Select( 1 )");
        Host.Frame();
        var selected = ManipulationsManager.GetInstance().SelectedNodesCopy;
        UIMainController.Instance.LibraryController.SynchronizeInspector(new InspectableObject(
            new NextVariantInspectorPanelDisplayer.MultiVariantItemsInspectable(selected, commandManager)));
        Host.Frame();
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
}
