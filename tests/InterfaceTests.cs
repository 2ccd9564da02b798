/*
 * Checks options, notifications, the window manager and left menu, the building panel, camera
 * controls, and the line and path helpers. Most tests boot the game and drive components through
 * their handlers and EngineHost input. The last test builds a bare scene with EngineHost.Reset and
 * GameScenes.Register. The options test reboots from persistentDataPath to check that saved
 * settings take effect before the window opens. Its finally block resets the static language and
 * sun rate so that later tests start from defaults.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

// Options, notifications, windows and menus, camera and line helpers, in the booted game or on their own.
public class InterfaceTests
{
    [Fact]
    public void Options_open_in_the_system_language_apply_a_preset_revert_and_are_in_force_at_the_next_boot()
    {
        // Booting with Portuguese as the system language sets the game's language and saves it
        // under "Language".
        TestGame.Boot(language: SystemLanguage.Portuguese);
        try
        {
            // The options start as the game loads: the boot's mute is lifted before the player opens them.
            Assert.Equal(1, AudioListener.volume);
            Show_HideLeftMenu leftMenu = Object.FindObjectOfType<Show_HideLeftMenu>();
            // Objects[3] of the left menu opens the options window.
            leftMenu.Objects[3].GetComponent<Button>().onClick.Invoke();
            EngineHost.Run(1);
            OptionWindow options = Object.FindObjectOfType<OptionWindow>();
            Assert.Equal(SystemLanguage.Portuguese, GameManager.language);
            Assert.Equal((int)SystemLanguage.Portuguese, PlayerPrefs.GetInt("Language"));
            Assert.Equal("Opções", leftMenu.Objects[3].Find("Label").GetComponent<Text>().text);

            Dropdown[] d = options.dSettings;
            // Setting the first dropdown to 2 applies a preset across all nine, leaving dropdowns
            // 1 and 3 at 0 and the rest at 2.
            d[0].value = 2;
            Assert.Equal(new[] { 2, 0, 2, 0, 2, 2, 2, 2, 2 }, d.Select(x => x.value));
            Assert.Equal("Alto", d[0].options[2].text);
            // Unsaved edits on top of the preset: dropdown 3 to 2, dropdown 8 to 0, volume 0.4,
            // render scale 0.5, FPS counter on.
            d[3].value = 2;
            d[8].value = 0;
            options.soundVolume.value = 0.4f;
            options.renderScale.value = 0.5f;
            options.fpsToggle.isOn = true;
            RenderTexture before = Camera.main.targetTexture;
            // Apply saves the values (Settings_0 is the first dropdown and Settings_12 the render
            // scale) and puts them in force at once: shadows, probe resolution 64, sun rate 1,
            // volume 0.4, and a 960-wide target texture with 4x antialiasing.
            options.applyButton.onClick.Invoke();
            Assert.Equal("Salvando..", options.applyButton.GetComponentInChildren<Text>().text);
            Assert.Equal(2, PlayerPrefs.GetInt("Settings_0"));
            Assert.Equal(0.5f, PlayerPrefs.GetFloat("Settings_12"));
            Assert.Equal(ShadowQuality.All, QualitySettings.shadows);
            Assert.Equal(350, QualitySettings.shadowDistance);
            Assert.Equal(64, options.reflectionProbe.resolution);
            Assert.Equal(1, CicloDiaNoite.sunUpdateRateInSec);
            Assert.Equal(0.4f, AudioListener.volume);
            Assert.Equal(960, Camera.main.targetTexture.width);
            Assert.Equal(4, Camera.main.targetTexture.antiAliasing);
            Assert.True(options.fpsText.activeSelf);

            // After 1 s the button label is back, and DetailDistance shows the medium set with
            // each child active only within 100 of the camera.
            EngineHost.Run(1);
            Assert.True(before == null && Camera.main.targetTexture != null);
            Assert.Equal("Aplicar", options.applyButton.GetComponentInChildren<Text>().text);
            DetailDistance details = Object.FindObjectOfType<DetailDistance>();
            Assert.Equal(100, details.distance);
            Assert.False(details.details[0].gameObject.activeSelf);
            Transform medium = details.details[1];
            Assert.True(medium.gameObject.activeSelf);
            for (int i = 0; i < medium.childCount; i++)
                Assert.Equal(Vector3.Distance(medium.GetChild(i).position, Camera.main.transform.position) <= 100, medium.GetChild(i).gameObject.activeSelf);

            // Revert drops the unsaved edits to dropdown 0 and the volume and reloads the saved
            // values.
            d[0].value = 0;
            options.soundVolume.value = 0.9f;
            options.revertButton.onClick.Invoke();
            Assert.Equal(new[] { 2, 0, 2, 2, 2, 2, 2, 2, 0 }, d.Select(x => x.value));
            Assert.Equal(0.4f, options.soundVolume.value);
            Assert.Equal("40%", options.soundSliderText.text);
            Assert.Equal(2, PlayerPrefs.GetInt("Settings_0"));
            Assert.Empty(EngineHost.Errors);

            // The next boot, as a new process with another system language, takes the saved settings before the
            // options are opened; they open showing them.
            EngineHost.Quit();
            // sunUpdateRateInSec is static, so it is put back to 2 before the reboot; reading 1
            // afterwards shows it was reloaded from the saved settings.
            CicloDiaNoite.sunUpdateRateInSec = 2;
            TestGame.Boot(Application.persistentDataPath, SystemLanguage.Spanish);
            // The saved Portuguese wins over the new Spanish system language.
            Assert.Equal(SystemLanguage.Portuguese, GameManager.language);
            Assert.Equal(0.4f, AudioListener.volume);
            Assert.Equal(ShadowQuality.All, QualitySettings.shadows);
            Assert.Equal(350, QualitySettings.shadowDistance);
            Assert.Equal(1, CicloDiaNoite.sunUpdateRateInSec);
            Assert.Equal(960, Camera.main.targetTexture.width);
            Object.FindObjectOfType<Show_HideLeftMenu>().Objects[3].GetComponent<Button>().onClick.Invoke();
            EngineHost.Run(1);
            options = Object.FindObjectOfType<OptionWindow>();
            Assert.Equal(new[] { 2, 0, 2, 2, 2, 2, 2, 2, 0 }, options.dSettings.Select(x => x.value));
            Assert.Equal("40%", options.soundSliderText.text);
            // Dropdown index 1 is Portuguese and 2 Spanish; a change takes effect after one step
            // and relabels the left menu.
            Assert.Equal(1, options.languageDropdown.value);
            Assert.Equal("Português", options.languageDropdown.options[1].text);
            options.languageDropdown.value = 2;
            EngineHost.Step();
            Assert.Equal(SystemLanguage.Spanish, GameManager.language);
            Assert.Equal("Opciones", Object.FindObjectOfType<Show_HideLeftMenu>().Objects[3].Find("Label").GetComponent<Text>().text);
            Assert.Empty(EngineHost.Errors);
        }
        finally
        {
            // Statics outlive the test, so they are reset even when an assertion fails.
            GameManager.language = SystemLanguage.English;
            CicloDiaNoite.sunUpdateRateInSec = 2;
        }
    }

    [Fact]
    public void Notifications_wait_for_a_free_slot_show_their_type_and_close_after_five_seconds()
    {
        TestGame.Boot();
        Notification notification = Object.FindObjectOfType<Notification>();
        Transform pool = notification.notificationPool;
        Transform[] slots = Enumerable.Range(0, pool.childCount).Select(pool.GetChild).ToArray();
        Sprite custom = GameScenes.Catalogue[0].Icon;
        // There are three slots: A, B and C fill them and D waits. The second A is sent while A
        // still shows, and the later assertions show it is never displayed.
        notification.DisplayNotification("A", Notification.Type.Alert);
        notification.DisplayNotification("B", Notification.Type.Hint);
        notification.DisplayNotification("C", Notification.Type.Error, custom);
        notification.DisplayNotification("D", Notification.Type.Alert);
        EngineHost.Run(0.5f);
        notification.DisplayNotification("A", Notification.Type.Alert);

        string[] texts = { "A", "B", "C" };
        // Per type: alert is yellow, hint grey, error red. The type's own icon is tinted black,
        // and a passed sprite is white.
        Color[] colors = { Color.yellow, new Color(0.81f, 0.81f, 0.81f, 1), Color.red };
        Sprite[] icons = { notification.alertSprite, notification.hintSprite, custom };
        for (int i = 0; i < 3; i++)
        {
            Assert.True(slots[i].gameObject.activeSelf);
            Assert.Equal(texts[i], slots[i].Find("Text").GetComponent<Text>().text);
            Assert.Equal(colors[i], slots[i].Find("Color").GetComponent<Image>().color);
            Image icon = slots[i].Find("IconBackground/Icon").GetComponent<Image>();
            Assert.Same(icons[i], icon.sprite);
            Assert.Equal(i == 2 ? Color.white : Color.black, icon.color);
        }

        // After 5 s the first three close and D takes slot 0; 5.5 s later it closes too.
        EngineHost.Run(5);
        Assert.True(slots[0].gameObject.activeSelf);
        Assert.Equal("D", slots[0].Find("Text").GetComponent<Text>().text);
        Assert.False(slots[1].gameObject.activeSelf || slots[2].gameObject.activeSelf);
        EngineHost.Run(5.5f);
        Assert.False(slots[0].gameObject.activeSelf);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Windows_slide_one_at_a_time_show_ads_and_obey_the_block_and_the_left_menu_folds()
    {
        TestGame.Boot();
        WindowManager windows = Object.FindObjectOfType<WindowManager>();
        RectTransform Panel(int i) => (RectTransform)windows.transform.GetChild(i);
        // A panel counts as shown when it is active and has slid to x 0.
        bool Shown(int i) => Panel(i).gameObject.activeSelf && Panel(i).anchoredPosition.x == 0;
        void Press(int i) { windows.Display(i); EngineHost.Run(1.2f); }
        int ads = AdmobAd.Instance().InterstitialRequests;

        Press(0);
        Assert.True(Shown(0));
        // Opening 1 slides 0 out to x 1920 and deactivates it, and one interstitial ad is
        // requested.
        Press(1);
        Assert.True(Shown(1) && !Panel(0).gameObject.activeSelf);
        Assert.Equal(1920, Panel(0).anchoredPosition.x);
        Assert.Equal(ads + 1, AdmobAd.Instance().InterstitialRequests);
        // Displaying the open window again closes it and sets currentOpenWindow to -1.
        Press(1);
        Assert.Equal(-1, windows.currentOpenWindow);
        Assert.False(Panel(1).gameObject.activeSelf);
        Press(2);
        // While windows are blocked, Display(0) and CloseAll leave window 2 open; once unblocked,
        // CloseAll closes it, and by then a second ad request has been counted.
        windows.BlockWindows(true);
        Press(0);
        windows.CloseAll();
        EngineHost.Run(1.2f);
        Assert.True(Shown(2) && !Panel(0).gameObject.activeSelf);
        windows.BlockWindows(false);
        windows.CloseAll();
        EngineHost.Run(1.2f);
        Assert.False(Panel(2).gameObject.activeSelf);
        Assert.Equal(ads + 2, AdmobAd.Instance().InterstitialRequests);
        Press(0);
        // Window 4 opens over 0 without taking currentOpenWindow, and CloseConfirmationWindow
        // hides only it.
        Press(4);
        Assert.True(Shown(0) && Shown(4));
        Assert.Equal(0, windows.currentOpenWindow);
        windows.CloseConfirmationWindow();
        EngineHost.Run(1.2f);
        Assert.True(Shown(0) && !Panel(4).gameObject.activeSelf);
        Assert.Equal(0, windows.currentOpenWindow);

        Show_HideLeftMenu menu = Object.FindObjectOfType<Show_HideLeftMenu>();
        Vector3[] start = menu.Objects.Select(b => b.position).ToArray();
        // The first press gathers every button onto the menu's position and hides it; the second
        // puts each back where it stood and shows it.
        menu.MenuButton();
        EngineHost.Run(1.1f);
        Assert.All(menu.Objects, b => Assert.True(!b.gameObject.activeSelf && b.position == menu.transform.position));
        menu.MenuButton();
        EngineHost.Run(1.1f);
        Assert.Equal(start, menu.Objects.Select(b => b.position));
        Assert.All(menu.Objects, b => Assert.True(b.gameObject.activeSelf));
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void A_second_tapped_building_takes_the_open_panel_and_the_connection_window_reads_in_English()
    {
        TestGame.Boot();
        TapOnObject tap = Object.FindObjectOfType<TapOnObject>();
        UIPanelItem panel = tap.ObjectUI.GetComponent<UIPanelItem>();
        // Taps the central built on map 1 and then a tree.
        ElectricCentral central = Object.FindObjectsOfType<ElectricCentral>().First(c => c.builtMapIndex == 1);
        RemovableSceneObject tree = Object.FindObjectsOfType<RemovableSceneObject>().First();
        tap.handleTap(central.transform);
        EngineHost.Run(1);
        tap.handleTap(tree.transform);
        EngineHost.Run(1);
        // The second tap moves the open panel to the tree, at full scale.
        Assert.True(panel.gameObject.activeSelf);
        Assert.Same(tree, panel.instance);
        Assert.Equal(Vector3.one, panel.transform.localScale);

        // Starting a cable from the central's output asks, in English, for the building that will
        // receive.
        tap.StartCableConnection(central, false);
        Assert.Equal("Connection", tap.connectionUI_WindowTitle.text);
        Assert.Equal("Tap the building that will <i><b>receive</b></i> energy", tap.connectionUI_InfoText.text);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Camera_pans_rotates_zooms_within_limits_stays_above_ground_and_out_of_hills()
    {
        TestGame.Boot();
        CameraTouchControl control = Object.FindObjectOfType<CameraTouchControl>();
        CameraWallPass wallPass = Object.FindObjectOfType<CameraWallPass>();
        Transform rig = control.transform, pivot = rig.GetChild(0), cam = Camera.main.transform;
        Assert.Equal(21, pivot.position.y, 1); // 20 above the ground, whose top is at 1
        Touch Finger(int id, float x, float dx, float dy) =>
            new Touch { fingerId = id, position = new Vector2(x, 500), deltaPosition = new Vector2(dx, dy), phase = TouchPhase.Moved };

        Vector3 before = rig.position;
        // One finger moving sideways pans the rig. After ChangeMode the button shows the move
        // sprite, and the same touch turns the pivot more than 10 degrees in 0.5 s.
        EngineHost.SetTouches(Finger(0, 900, 40, 0));
        EngineHost.Run(0.5f);
        Assert.True(Vector3.Distance(before, rig.position) > 0.3f);
        control.ChangeMode();
        Assert.Same(control.moveSprite, control.buttonImage.sprite);
        Vector3 angles = pivot.eulerAngles;
        EngineHost.Run(0.5f);
        Assert.True(pivot.eulerAngles.y > angles.y + 10);
        control.ChangeMode();
        Assert.Same(control.rotateSprite, control.buttonImage.sprite);

        // Two fingers spreading apart drive the distance to its minimum within 0.5 s, and two
        // drawing together drive it to its maximum within 2 s.
        EngineHost.SetTouches(Finger(0, 800, -10, 0), Finger(1, 1000, 10, 0));
        EngineHost.Run(0.5f);
        Assert.Equal(control.minCameraDistance, wallPass.maxDistance);
        EngineHost.SetTouches(Finger(0, 800, 10, 0), Finger(1, 1000, -10, 0));
        EngineHost.Run(2);
        Assert.Equal(control.maxCameraDistance, wallPass.maxDistance);
        // At rest the camera sits maxDistance minus distanceFromWall behind the pivot along its
        // local z.
        Assert.Equal(-(wallPass.maxDistance - wallPass.distanceFromWall), cam.localPosition.z, 0);
        EngineHost.SetTouches();

        // A Terrain-tagged 20-unit box placed halfway between pivot and camera pulls the camera in
        // front of the box's near half, within one step.
        GameObject hill = new GameObject("Hill") { tag = "Terrain" };
        hill.AddComponent<BoxCollider>().size = new Vector3(20, 20, 20);
        hill.transform.position = Vector3.Lerp(pivot.position, cam.position, 0.5f);
        EngineHost.Step();
        Assert.True(Vector3.Distance(cam.position, pivot.position) < Vector3.Distance(hill.transform.position, pivot.position) - 10);
        Object.Destroy(hill);

        // In editor mode a scroll of -3 brings the distance 15 in from the maximum.
        EngineHost.IsEditor = true;
        EngineHost.SetMouseScroll(new Vector2(0, -3));
        EngineHost.Step();
        Assert.Equal(control.maxCameraDistance - 15, wallPass.maxDistance);
        before = rig.position;
        // The first step records the mouse at the origin; moving it 10 pixels a step while held
        // then pans the rig.
        EngineHost.SetMousePosition(Vector3.zero);
        EngineHost.Step();
        EngineHost.SetKey(KeyCode.Mouse0, true);
        for (int i = 1; i <= 10; i++) { EngineHost.SetMousePosition(new Vector3(10 * i, 0)); EngineHost.Step(); }
        Assert.True(Vector3.Distance(before, rig.position) > 0.3f);
        EngineHost.SetKey(KeyCode.Mouse0, false);

        WindowManager windows = Object.FindObjectOfType<WindowManager>();
        windows.Display(0);
        EngineHost.Run(1);
        // A click while the build panel is open closes it.
        EngineHost.SetKey(KeyCode.Mouse0, true);
        EngineHost.Step();
        Assert.Equal(-1, windows.currentOpenWindow);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Lines_follow_their_points_the_rope_freezes_and_a_path_file_is_followed()
    {
        // A bare scene: only the catalogue is registered, and each object is built by hand.
        EngineHost.Reset();
        GameScenes.Register();
        Bezier curve = new GameObject("Curve").AddComponent<Bezier>();
        curve.controlPoints = new Transform[7];
        for (int i = 0; i < 7; i++)
        {
            curve.controlPoints[i] = new GameObject("Point" + i).transform;
            // Points at x 0 to 60, with y 0 at indices 0, 3 and 6 and y 5 elsewhere.
            curve.controlPoints[i].position = new Vector3(10 * i, i % 3 == 0 ? 0 : 5, 0);
        }
        GameObject simple = new GameObject("Simple");
        LineRenderer simpleLine = simple.AddComponent<LineRenderer>();
        simple.AddComponent<linerenderSimpleObj>();
        simple.transform.position = new Vector3(0, 0, 100);
        for (int i = 0; i < 3; i++) new GameObject("Point" + i).transform.SetParent(simple.transform, false);
        simple.transform.GetChild(2).localPosition = new Vector3(5, 5, 0);
        GameManager host = new GameObject("GameManager").AddComponent<GameManager>();
        Transform a = new GameObject("A").transform, b = new GameObject("B").transform;
        b.position = new Vector3(12, 0, 5);
        GameObject plug = EngineHost.NewPrefab("Plug");
        new GameObject("Tip").transform.SetParent(plug.transform);
        EngineHost.Run(0.1f);

        LineRenderer line = curve.GetComponent<LineRenderer>();
        // The Bezier draws 100 points and passes through control point 3 at point 49 and control
        // point 6 at point 99.
        Assert.Equal(100, line.positionCount);
        Assert.Equal(curve.controlPoints[3].position, line.GetPosition(49));
        Assert.Equal(curve.controlPoints[6].position, line.GetPosition(99));
        // linerenderSimpleObj draws one point per child at its world position: child 2 at local
        // (5, 5, 0) under a parent at z 100 gives (5, 5, 100).
        Assert.Equal(3, simpleLine.positionCount);
        Assert.Equal(new Vector3(5, 5, 100), simpleLine.GetPosition(2));

        // The cable starts as an 18-point rope from a to b. After 5 s its RopeRenderer and
        // children are gone, leaving a still line whose ends stay on a and b.
        GameObject cable = GenericEnergyTechnology.ConnectCable(a, b, plug, null, host);
        EngineHost.Step();
        LineRenderer rope = cable.GetComponent<LineRenderer>();
        Assert.Equal(18, rope.positionCount);
        EngineHost.Run(5);
        Assert.Null(cable.GetComponent<RopeRenderer>());
        Assert.Equal(0, cable.transform.childCount);
        Assert.Equal(a.position, rope.GetPosition(0));
        Assert.Equal(b.position, rope.GetPosition(17));

        // The ToHarbor1 path has three points. Moving the ship along it reaches index 1 within 1 s
        // and stands on the last point by 2.5 s.
        EditorPathMaker.PathData path = EditorPathMaker.LoadPathFile("ToHarbor1");
        Assert.Equal(3, path.data.Length);
        Transform ship = new GameObject("Ship").transform;
        path.StartMoving(host, ship, 400, 5);
        EngineHost.Run(1);
        Assert.Equal(1, path.GetCurrentPos());
        EngineHost.Run(1.5f);
        Assert.Equal(path.data[2], ship.position);
        Assert.Equal(2, path.GetCurrentPos());
        Assert.Empty(EngineHost.Errors);
    }
}
