/*
 * Drives the game's building panel the way a player would and checks what it shows and does. Boot
 * starts the game and fills the shared statics (tap handler, panel, camera offset), so every test
 * calls it first. Put creates buildings from patched save bytes, and Tap centres the camera on one
 * and sends a press and release through EngineHost. Home, Press and Price find the panel's home
 * buttons by type and click them by invoking onClick. Assertions read the panel's texts, tab
 * states, money, health and GameManager.GameBuildings, and most tests end by requiring
 * EngineHost.Errors to be empty.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using Object = UnityEngine.Object;
using Items = UIHomeWindow.Items;

// A tap on a placed building opens its panel (header, tabs, information rows, home buttons).
public class BuildingPanelTests
{
    static TapOnObject tap;
    static UIPanelItem panel;
    static Vector3 toRig; // from the ground point at the screen's centre to the camera rig
    /// <summary>
    /// Boot does not reset this; Touch raises it on each Began, so every new press gets an id not
    /// used before in the run.
    /// </summary>
    static int finger;

    static void Boot(SystemLanguage language = SystemLanguage.English)
    {
        TestGame.Boot(language: language);
        tap = Object.FindObjectOfType<TapOnObject>();
        panel = tap.ObjectUI.GetComponent<UIPanelItem>();
        // The ray through (960, 540), which the comment on toRig takes as the screen's centre,
        // finds the ground point under it. Placing the rig at any position plus toRig then brings
        // that position to the same spot on screen.
        Physics.Raycast(Camera.main.ScreenPointToRay(new Vector3(960, 540)), out RaycastHit ground);
        toRig = Object.FindObjectOfType<CameraTouchControl>().transform.position - ground.point;
    }

    // A building as a saved game brings it back (SaveGameManager.LoadGame): built on 5 March 2024 at (x, 0, z).
    static T Put<T>(int item, float x, float z, float health = 100) where T : PObject_Base
    {
        // The prefab goes under BuildingParent, whose children the move test counts, and its own
        // save bytes serve as the template, so only the fields patched below change.
        T b = Object.Instantiate(GameScenes.Catalogue[item].Prefab, panel.BuildUiScript.BuildingParent).GetComponent<T>();
        byte[] data = b.GetDataToSave();
        // The bytes are patched before loading: the date as DateTime.ToBinary at offset 4, x and z
        // as floats at 12 and 20, and health at 36 only for GenericEnergyTechnology. For example,
        // Put(0, 100, 100, 50) loads a transformer built 5 March 2024 at (100, 0, 100) with health
        // 50.
        BitConverter.GetBytes(new DateTime(2024, 3, 5).ToBinary()).CopyTo(data, 4);
        BitConverter.GetBytes(x).CopyTo(data, 12);
        BitConverter.GetBytes(z).CopyTo(data, 20);
        if (b is GenericEnergyTechnology) BitConverter.GetBytes(health).CopyTo(data, 36);
        b.LoadSavedData(data, 0);
        // The move, destroy and link tests later look buildings up in this list.
        GameManager.GameBuildings.Add(b);
        return b;
    }

    static void Touch(Vector3 world, TouchPhase phase)
    {
        // Only Began takes a new id, so the Moved and Ended that follow belong to the same press.
        if (phase == TouchPhase.Began) finger++;
        // Each call sets a single touch and steps once, so each phase lasts exactly one frame.
        EngineHost.SetTouches(new Touch { fingerId = finger, position = Camera.main.WorldToScreenPoint(world), phase = phase });
        EngineHost.Step();
    }

    // The player closes the open panel, pans the camera to the building and taps it.
    static void Tap(Component b)
    {
        // Closing first makes the tap below open a fresh panel instead of landing on one already
        // up.
        tap.CloseUI();
        Object.FindObjectOfType<CameraTouchControl>().transform.position = b.transform.position + toRig;
        // One second lets the camera settle, so WorldToScreenPoint maps the building where it is
        // drawn.
        EngineHost.Run(1);
        Touch(b.transform.position + Vector3.up, TouchPhase.Began);
        Touch(b.transform.position + Vector3.up, TouchPhase.Ended);
        // Clearing the touches stops the release lingering into later frames; the half second
        // after lets the panel open.
        EngineHost.SetTouches();
        EngineHost.Run(0.5f);
    }

    static HomeWindow_UIPrefabInfo[] HomeButtons() => panel.GetComponentInChildren<UIHomeWindow>().container.GetComponentsInChildren<HomeWindow_UIPrefabInfo>();
    /// <summary>
    /// Single throws unless exactly one button of that type is shown, so a missing or doubled
    /// button also fails the test.
    /// </summary>
    static HomeWindow_UIPrefabInfo Home(Items item) => HomeButtons().Single(b => b.buttonType == item);
    /// <summary>
    /// Invoking onClick runs the button's listeners directly, without a touch and without looking
    /// at interactable.
    /// </summary>
    static void Press(Items item) => Home(item).GetComponent<Button>().onClick.Invoke();
    /// <summary>
    /// Reads the first Text under MoneyWindow as formatted, e.g. "50" for a 5% repair at health 50.
    /// </summary>
    static string Price(Items item) => Home(item).MoneyWindow.GetComponentInChildren<Text>().text;
    static Button Placement(string name) => Object.FindObjectOfType<WindowManager>().transform.GetChild(3).Find(name).GetComponent<Button>();

    [Fact]
    public void A_tap_opens_the_panel_of_each_kind_of_building()
    {
        // Portuguese makes the shared texts checked below come out translated, e.g. "Visão geral"
        // as the menu title.
        Boot(SystemLanguage.Portuguese);
        // Builds twelve entries in a fixed order that tabs, rows and buttons follow index for
        // index: the map-1 central; catalogue items 0, 1, 3, 2, 7 and 8; the objects named Tree0
        // and Rock3; the harbour; then items 4 and 5.
        PObject_Base[] all = Object.FindObjectsOfType<ElectricCentral>().Where(c => c.builtMapIndex == 1).ToArray<PObject_Base>()
            .Concat(new PObject_Base[] { Put<PObject_Base>(0, 100, 100), Put<PObject_Base>(1, 160, 100), Put<PObject_Base>(3, 220, 100),
                Put<PObject_Base>(2, 100, 160), Put<PObject_Base>(7, 160, 160), Put<PObject_Base>(8, 220, 160) })
            .Concat(Object.FindObjectsOfType<RemovableSceneObject>().Where(r => r.name == "Tree0" || r.name == "Rock3"))
            .Concat(new PObject_Base[] { Object.FindObjectOfType<Porto>(), Put<PObject_Base>(4, 100, 220), Put<PObject_Base>(5, 160, 220) }).ToArray();
        // Per building: the tabs shown, the information rows, the home buttons.
        string[] tabs = { "11000000", "11100000", "10100000", "10000000", "10100000", "10101000", "10000000", "10000000", "10000000", "10010001", "10100100", "10100010" };
        // A row is a child of the information container; items 8, the tree, the rock and the
        // harbour show none.
        int[] rows = { 3, 4, 3, 2, 3, 3, 0, 0, 0, 0, 3, 3 };
        // Home button types joined by spaces in panel order; the harbour's empty entry means it
        // shows no home buttons.
        string[] buttons = { "SellElectricity", "Move Repair Destroy", "Move Repair Destroy", "Move Destroy", "Move Repair Destroy WindSpeed",
            "Repair AddWaterWheel", "TravelToOtherMap", "Destroy", "Destroy", "", "Move Repair Destroy", "Move Repair Destroy" };
        // The true argument finds these even while inactive, before the first tap opens the panel.
        TopWindowMenu menu = panel.GetComponentsInChildren<TopWindowMenu>(true)[0];
        InformationPanel info = panel.GetComponentsInChildren<InformationPanel>(true)[0];

        for (int i = 0; i < all.Length; i++)
        {
            // The harbour's, furnace's and reactor's own windows are another job's: from there on only the panel is checked.
            if (i == 9) Assert.Empty(EngineHost.Errors);
            Tap(all[i]);

            Assert.True(panel.gameObject.activeSelf);
            Assert.Same(all[i], panel.instance);
            Assert.Equal(all[i].build.GetName(), panel.itemTitle[0].text);
            Assert.Equal(all[i].build.GetDescription(), panel.itemDescription[0].text);
            Assert.Same(all[i].build.Icon, panel.itemIcon[0].sprite);
            // Each string has one digit per Tab0 to Tab7, 1 where shown: "10100000" means Tab0 and
            // Tab2. The same string must match windowContainer's first eight children, so each tab
            // is shown together with its window.
            Assert.Equal(tabs[i], string.Concat(Enumerable.Range(0, 8).Select(t => menu.transform.Find("Tab" + t).gameObject.activeSelf ? "1" : "0")));
            Assert.Equal(tabs[i], string.Concat(Enumerable.Range(0, 8).Select(t => panel.windowContainer.GetChild(t).gameObject.activeSelf ? "1" : "0")));
            Assert.Equal("Visão geral", menu.currentWindowTitle.text);
            Assert.Equal("Data de construção", info.buildDateTitle.text);
            Assert.Equal(rows[i], info.container.childCount);
            Assert.Equal(buttons[i], string.Join(" ", HomeButtons().Select(b => b.buttonType)));
        }
        // Read after the loop, this is the date of the last building tapped, built by Put, so it
        // is 5 March 2024 with the day first.
        Assert.Equal("05/03/2024", info.buildDateValue.text);

        // The research centre's rows refresh about once a second.
        Tap(all[3]);
        EngineHost.Run(1.5f);
        HomeWindow_UIPrefabInfo[] research = info.container.GetComponentsInChildren<HomeWindow_UIPrefabInfo>();
        Assert.Equal("Produção p/ segundo", research[0].Title.text);
        // The first row must equal the Medium-level research centre production, cut to int and
        // formatted as currency.
        Assert.Equal(GameManagerClasses.FormatCurrency((int)GameManager.GetProductionPerSecond(GameManager.EnergyType.ResearchCenter, GameManager.BuildLevel.Medium)), research[0].Description.text);
        string total = research[1].Description.text;
        // Two more seconds must change the total, so it keeps updating and is not only set when
        // the panel opens.
        EngineHost.Run(2);
        Assert.NotEqual(total, research[1].Description.text);

        // The wind turbine's button shows the wind.
        Tap(all[4]);
        // all[4] is catalogue item 2; its speed must be whole digits followed by " KM/H".
        Assert.Matches("^[0-9]+ KM/H$", Home(Items.WindSpeed).Description.text);
    }

    [Fact]
    public void Repair_buys_five_percent_or_switches_auto_repair()
    {
        Boot();
        // The second transformer stays at full health and serves for the case where nothing is
        // bought.
        GenericEnergyTechnology transformer = Put<GenericEnergyTechnology>(0, 100, 100, 50);
        GenericEnergyTechnology unused = Put<GenericEnergyTechnology>(0, 160, 100);
        Tap(transformer);
        // At health 50 the button offers 5% for 50, and the fill image shows health as a fraction:
        // 50 / 100 = 0.5.
        Assert.Equal("Repair 5%", Home(Items.Repair).Title.text);
        Assert.Equal("50", Price(Items.Repair));
        Assert.Equal(0.5f, panel.GetComponentInChildren<UIHomeWindow>().fillImage.fillAmount, 3);

        // With 49, one short of the price, the press is refused and health stays 50. With 20000 it
        // buys 5 points, from 50 to 55, and takes exactly 50, leaving 19950.
        GameManager.Money = 49;
        Press(Items.Repair);
        Assert.Equal(50, transformer.GetHealth());
        GameManager.Money = 20000;
        Press(Items.Repair);
        Assert.Equal(55, transformer.GetHealth());
        Assert.Equal(19950, GameManager.Money);

        // At full health (a transformer that gets no energy takes no wear) nothing is bought.
        Tap(unused);
        Press(Items.Repair);
        Assert.Equal(19950, GameManager.Money);

        // Once researched, the button switches auto-repair instead; on a panel still up its state shows in place of the price.
        ((SO_Build)transformer.build).SetAutoRepair(true);
        // This press lands on the panel still up, the unused transformer's, which must now show
        // its state Text and hide the price.
        Press(Items.Repair);
        Assert.True(Home(Items.Repair).Description.gameObject.activeSelf);
        Assert.False(Home(Items.Repair).MoneyWindow.activeSelf);
        Tap(transformer);
        Assert.Equal("Auto repair", Home(Items.Repair).Title.text);
        Assert.Equal("Disabled", Home(Items.Repair).Description.text);
        // Each press flips IsAutoRepairEnabled and the shown text, and neither buys health nor
        // takes money, so 55 and 19950 stay.
        Press(Items.Repair);
        Assert.True(transformer.IsAutoRepairEnabled());
        Assert.Equal("Enabled", Home(Items.Repair).Description.text);
        Press(Items.Repair);
        Assert.False(transformer.IsAutoRepairEnabled());
        Assert.Equal(55, transformer.GetHealth());
        Assert.Equal(19950, GameManager.Money);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Move_places_a_copy_or_is_cancelled_and_destroy_removes()
    {
        Boot();
        // Health 40 lets the check after the move show that the copy kept it.
        GenericEnergyTechnology transformer = Put<GenericEnergyTechnology>(0, 100, 100, 40);
        Transform buildings = panel.BuildUiScript.BuildingParent;

        // Cancelled: the ghost goes, the building stays.
        Tap(transformer);
        Press(Items.Move);
        // Move adds a ghost under BuildingParent: 1 child becomes 2, with the ghost at index 1.
        Assert.Equal(2, buildings.childCount);
        Placement("Cancel_Button").onClick.Invoke();
        EngineHost.Run(1.5f);
        Assert.Equal(1, buildings.childCount);
        // -1 means no window is open.
        Assert.Equal(-1, Object.FindObjectOfType<WindowManager>().currentOpenWindow);

        // Placed: the copy takes the building's state and place in the list, the building goes.
        Tap(transformer);
        Press(Items.Move);
        Assert.Equal((int)WindowManager.windows.generator, Object.FindObjectOfType<WindowManager>().currentOpenWindow);
        Transform ghost = buildings.GetChild(1);
        // A drag over three frames: press on the ghost, then move and release at (130, 1, 110),
        // all with one press id.
        Touch(ghost.position + Vector3.up, TouchPhase.Began);
        Touch(new Vector3(130, 1, 110), TouchPhase.Moved);
        Touch(new Vector3(130, 1, 110), TouchPhase.Ended);
        EngineHost.SetTouches();
        Placement("Ok_Button").onClick.Invoke();
        EngineHost.Run(1.5f);
        // The == check uses Unity's null for destroyed objects, so it holds once the original is
        // gone.
        Assert.True(transformer == null);
        GenericEnergyTechnology moved = (GenericEnergyTechnology)GameManager.GameBuildings.Single(b => b.build == GameScenes.Catalogue[0]);
        Assert.Same(ghost.gameObject, moved.gameObject);
        // x is compared to 0 decimals and health to 1, so 130 and 40 pass within rounding.
        Assert.Equal(130, moved.transform.position.x, 0);
        Assert.Equal(40, moved.GetHealth(), 1);
        Assert.Equal("05/03/2024", moved.GetBuildDate());
        Assert.Equal(-1, Object.FindObjectOfType<WindowManager>().currentOpenWindow);

        // A building that collapses while its ghost is out is not moved.
        Tap(moved);
        Press(Items.Move);
        Touch(buildings.GetChild(1).position + Vector3.up, TouchPhase.Began);
        Touch(new Vector3(100, 0, 130), TouchPhase.Moved);
        Touch(new Vector3(100, 0, 130), TouchPhase.Ended);
        EngineHost.SetTouches();
        // A huge energy input wears the building out. Up to 40 frames are stepped until GetHealth
        // returns 999, and only then is OK pressed.
        moved.ReceiveEnergy(1e6f);
        for (int i = 0; i < 40 && moved.GetHealth() != 999; i++) EngineHost.Step();
        Placement("Ok_Button").onClick.Invoke();
        EngineHost.Run(1.5f);
        Assert.Equal(0, buildings.childCount);
        Assert.DoesNotContain(GameManager.GameBuildings, b => b.build == GameScenes.Catalogue[0]);

        // Destroy.
        PObject_Base solar = Put<PObject_Base>(1, 160, 100);
        Tap(solar);
        // One press and one second remove the solar panel and close the panel, with no
        // confirmation step.
        Press(Items.Destroy);
        EngineHost.Run(1);
        Assert.True(solar == null);
        Assert.DoesNotContain(solar, GameManager.GameBuildings);
        Assert.False(panel.gameObject.activeSelf);

        // The placement panel's own OK still places a new building after the moves.
        int count = buildings.childCount;
        // PurchaseItem(0) puts a new ghost after the existing children, at index count; it is
        // moved there directly and stepped once before OK.
        panel.BuildUiScript.PurchaseItem(0);
        buildings.GetChild(count).position = new Vector3(100, 1, 160);
        EngineHost.Step();
        Placement("Ok_Button").onClick.Invoke();
        EngineHost.Run(1);
        Assert.Contains(GameManager.GameBuildings, b => b.build == GameScenes.Catalogue[0]);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Sell_empties_the_centrals_stored_energy_for_money()
    {
        Boot();
        // Single also asserts that exactly one central is built for map 1.
        ElectricCentral central = Object.FindObjectsOfType<ElectricCentral>().Single(c => c.builtMapIndex == 1);
        Tap(central);
        float money = GameManager.Money;
        // More than the central sells in a second comes in: the tick sells 2000, 8000 stay stored. The button
        // quotes what the next second will not sell (GetExtraEnergy); Sell takes it all.
        central.ReceiveEnergy(10000);
        // The one-second step runs the tick that sells 2000; a very short frame follows before
        // money and the quote are read.
        EngineHost.Step(1);
        EngineHost.Step(0.001f);
        Assert.Equal(money + 2000, GameManager.Money);
        // The quote is 8000 stored minus the 2000 the next second sells: 6000.
        Assert.Equal(GameManagerClasses.FormatCurrency(6000), Price(Items.SellElectricity));

        Press(Items.SellElectricity);
        // Sell takes all 8000 stored, so money ends 10000 up in all and the quote drops to "0".
        Assert.Equal(money + 10000, GameManager.Money);
        Assert.Equal("0", Price(Items.SellElectricity));
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Dam_buys_water_wheels_for_half_its_price_up_to_the_last_and_is_repaired()
    {
        Boot();
        // Catalogue item 7, placed with health 50; the 1/3 title shows it starts with one wheel.
        BarragemTechnology dam = Put<BarragemTechnology>(7, 100, 100, 50);
        Tap(dam);
        Assert.Equal("Water wheel - 1/3", Home(Items.AddWaterWheel).Title.text);
        Assert.Equal(GameManagerClasses.FormatCurrency(20000), Price(Items.AddWaterWheel));

        Press(Items.AddWaterWheel);
        // One 20000 wheel leaves 0, so the money Boot gives equals one wheel's price; the next
        // press, with no money, is refused and the count stays 2.
        Assert.Equal(0, GameManager.Money);
        Assert.Equal("Water wheel - 2/3", Home(Items.AddWaterWheel).Title.text);
        Press(Items.AddWaterWheel);
        Assert.Equal(2, dam.GetWaterWheelAmount());

        GameManager.Money = 50000;
        // From 50000, the first press buys the third wheel (50000 - 20000 = 30000), and the second
        // is refused at 3/3 without charge.
        Press(Items.AddWaterWheel);
        Press(Items.AddWaterWheel);
        Assert.Equal(3, dam.GetWaterWheelAmount());
        Assert.Equal(30000, GameManager.Money);
        Assert.Equal("Water wheel - 3/3", Home(Items.AddWaterWheel).Title.text);

        // The dam's Repair button works as any building's.
        float health = dam.GetHealth();
        Press(Items.Repair);
        Assert.Equal(health + 5, dam.GetHealth(), 3);
        // Repairing 5 points of the dam costs 2000: 30000 becomes 28000.
        Assert.Equal(28000, GameManager.Money);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Reopening_after_one_of_two_links_is_cut_lists_the_other()
    {
        Boot();
        GenericEnergyTechnology transformer = Put<GenericEnergyTechnology>(0, 100, 100);
        // The Step lets the three new buildings settle before they are linked.
        PObject_Base solar = Put<PObject_Base>(1, 130, 100), wind = Put<PObject_Base>(2, 160, 100);
        EngineHost.Step();
        foreach (PObject_Base producer in new[] { solar, wind })
        {
            // Each link starts at the transformer and ends on a producer, half a second apart, so
            // the solar panel is linked first and the wind turbine second.
            tap.StartCableConnection(transformer, true);
            tap.handleConnectionTap(producer.transform);
            EngineHost.Run(0.5f);
        }
        Tap(transformer);
        Transform inputs = panel.windowContainer.GetChild(1).GetComponent<InputOutputWindow>().Container;
        Assert.Equal(2, inputs.childCount);
        // The first input item's button cuts its link, the solar panel's.
        inputs.GetChild(0).GetComponent<Button>().onClick.Invoke();
        EngineHost.Step();

        Tap(transformer);
        // On reopening, the list must be rebuilt with only the wind turbine, the three home
        // buttons must still show, and no log line may start with the given warning.
        Assert.Equal("Wind turbine", inputs.GetComponentInChildren<UI_InputOutputItemlistPrefab>().Title.text);
        Assert.Equal(1, inputs.childCount);
        Assert.Equal(3, HomeButtons().Length);
        Assert.Empty(EngineHost.Errors);
        Assert.DoesNotContain(EngineHost.Log, l => l.StartsWith("Warning: Sem janelas"));
    }
}
