/*
 * Drives the booted game through its own UI to check building placement, cabling, the per-tick
 * energy economy, research points and upgrades. The static helpers wrap input. Show opens a
 * left-menu panel and waits out its slide. TapCard and Press call card and button handlers. Drag
 * and Tap feed the mouse through EngineHost and step frames. Build chains these into one full
 * purchase. Each test first calls TestGame.Boot, because every helper finds the world's singletons
 * with FindObjectOfType. Each test then ends by asserting that EngineHost recorded no errors.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using EnergyType = GameManager.EnergyType;
using BuildLevel = GameManager.BuildLevel;

// Build, cables, energy network, research points, research tab, upgrades; in the booted world.
public class EconomyTests
{
    /// <summary>
    /// Looked up on every access, so after a Quit and a reboot it returns the new WindowManager
    /// rather than a stale one.
    /// </summary>
    static WindowManager Windows => Object.FindObjectOfType<WindowManager>();
    /// <summary>
    /// The tests count on the booted world listing the electric central first among GameBuildings;
    /// the cast throws InvalidCastException if it does not.
    /// </summary>
    static ElectricCentral Central => (ElectricCentral)GameManager.GameBuildings[0];

    // Shows a left-menu panel (0 build, 1 upgrades, 2 research) and returns its cards.
    static SO_UI_Item[] Show(int window)
    {
        // Display is called only when the panel is not already open, because displaying the open
        // window again closes it, as the window test in InterfaceTests asserts.
        if (Windows.currentOpenWindow != window) Windows.Display(window);
        // 1.2 s of frames lets the panel finish sliding in before its cards are read.
        EngineHost.Run(1.2f);
        // The WindowManager's child index matches the window index, and cards come back in
        // hierarchy order, which is what the card numbers in the tests rely on.
        return Windows.transform.GetChild(window).GetComponentsInChildren<SO_UI_Item>();
    }

    static void TapCard(SO_UI_Item card)
    {
        // The card's pointer-up handler is called directly, and one step lets its result, such as
        // a new ghost, appear.
        card.OnPointerUp(new PointerEventData(EventSystem.current));
        EngineHost.Step();
    }

    static SO_UI_Root BuildMenu => Object.FindObjectOfType<GameManager>().souiRoot;
    /// <summary>
    /// The newest child of BuildingParent is taken as the ghost being placed; it is null when the
    /// parent is empty, which the refusal test asserts.
    /// </summary>
    static Transform Ghost => BuildMenu.BuildingParent.Cast<Transform>().LastOrDefault();

    // The placement panel's OK or Cancel.
    static void Press(string button)
    {
        // Child 3 is the placement panel, the window that is open while a ghost is out; 1.5 s lets
        // OK or Cancel finish and close it.
        Windows.transform.GetChild(3).Find(button).GetComponent<Button>().onClick.Invoke();
        EngineHost.Run(1.5f);
    }

    // Drags the ghost from where it stands to the ground point and releases it there.
    static void Drag(Transform ghost, Vector3 to)
    {
        // The press starts over a point two units above the ghost's pivot and is stepped once
        // before the mouse moves, so the drag begins on the ghost; 0.2 s of frames then carries it
        // to the target before release.
        EngineHost.SetMousePosition(Camera.main.WorldToScreenPoint(ghost.position + Vector3.up * 2));
        EngineHost.SetKey(KeyCode.Mouse0, true);
        EngineHost.Step();
        EngineHost.SetMousePosition(Camera.main.WorldToScreenPoint(to));
        EngineHost.Run(0.2f);
        EngineHost.SetKey(KeyCode.Mouse0, false);
        EngineHost.Step();
    }

    /// <summary>
    /// Opens the build panel, taps card index card, drags the ghost to (x, 1, z), the top of the
    /// ground, and confirms. The component is read from the transform captured before OK, so it is
    /// the bought building.
    /// </summary>
    static T Build<T>(int card, float x, float z) where T : PObject_Base
    {
        TapCard(Show(0)[card]);
        Transform ghost = Ghost;
        Drag(ghost, new Vector3(x, 1, z));
        Press("Ok_Button");
        return ghost.GetComponent<T>();
    }

    static void Tap(Component building)
    {
        // The press and the release are one step apart, then 1 s lets the building's panel open.
        EngineHost.SetMousePosition(Camera.main.WorldToScreenPoint(building.transform.position + Vector3.up * 3));
        EngineHost.SetKey(KeyCode.Mouse0, true);
        EngineHost.Step();
        EngineHost.SetKey(KeyCode.Mouse0, false);
        EngineHost.Run(1f);
    }

    // The building panel's input or output page of the tapped building.
    static InputOutputWindow Page(Component building, bool input)
    {
        Tap(building);
        // Picks the panel's page whose inputWindow flag matches; First throws if the panel has no
        // such page.
        return Object.FindObjectOfType<UIPanelItem>().GetComponentsInChildren<InputOutputWindow>().First(w => w.inputWindow == input);
    }

    // The page's add button, then a tap on the other building.
    static void Cable(GenericEnergyTechnology from, bool input, GenericEnergyTechnology to)
    {
        // Puts the tap into connection mode from the page's add button, then taps the other end.
        // After a refused pair the tests end the mode themselves with
        // ConnectionUI_CancelConnection.
        Page(from, input).addConnectionButton.GetComponent<Button>().onClick.Invoke();
        EngineHost.Run(1f);
        Tap(to);
    }

    /// <summary>
    /// All notification texts joined with " / ", so a Contains check finds a message in whichever
    /// slot shows it.
    /// </summary>
    static string Notes() => string.Join(" / ", Object.FindObjectOfType<Notification>().notificationPool.GetComponentsInChildren<Text>().Select(t => t.text));

    // One game second: exactly one tick of GameManager.
    static float SoldInOneTick()
    {
        // The central keeps a running total, so the difference across one 1 s step is what one
        // tick sold.
        float sold = Central.GetTotalEnergySold();
        EngineHost.Step(1f);
        return Central.GetTotalEnergySold() - sold;
    }

    [Fact]
    public void Build_card_places_a_ghost_that_OK_charges_and_registers_and_Cancel_removes()
    {
        TestGame.Boot();
        // Card 0 builds the transformer; its ghost appears and the placement panel, window 3,
        // opens.
        TapCard(Show(0)[0]);
        Transform ghost = Ghost;
        PlaceableObject placeable = ghost.GetComponent<PlaceableObject>();
        EngineHost.Run(0.5f);
        Assert.Equal(3, Windows.currentOpenWindow);
        // The ghost starts where the ray through screen point (960, 540) first hits a
        // Terrain-tagged collider, and that spot is valid, so it is green.
        RaycastHit[] hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(new Vector3(960, 540)));
        Assert.Equal(hits.First(h => h.transform.CompareTag("Terrain")).point, ghost.position);
        Assert.True(placeable.IsAtValidPosition);
        Assert.Equal(Color.green, ghost.GetComponentInChildren<MeshRenderer>().material.color);

        // (142, 258) is an invalid spot: the ghost follows the drag but turns red, and OK charges
        // nothing, so money stays at 20000.
        Drag(ghost, new Vector3(142, 1, 258));
        Assert.True(Vector3.Distance(new Vector3(142, 1, 258), ghost.position) < 0.01f);
        Assert.Equal(Color.red, ghost.GetComponentInChildren<MeshRenderer>().material.color);
        Press("Ok_Button");
        Assert.Equal(20000f, GameManager.Money);

        // (125, 285) is valid: OK charges 1000 (20000 to 19000), registers and enables the
        // building, and closes every panel, leaving currentOpenWindow at -1.
        Drag(ghost, new Vector3(125, 1, 285));
        Assert.Equal(Color.green, ghost.GetComponentInChildren<MeshRenderer>().material.color);
        Press("Ok_Button");
        Assert.Equal(19000f, GameManager.Money);
        Assert.Contains(ghost.GetComponent<PObject_Base>(), GameManager.GameBuildings);
        Assert.True(placeable.Placed && ghost.GetComponent<PObject_Base>().enabled);
        Assert.Equal(-1, Windows.currentOpenWindow);
        Assert.False(Windows.transform.GetChild(0).gameObject.activeSelf);

        // Cancel destroys the second ghost, which Unity's == null then reports, and charges
        // nothing, so the count stays at three buildings.
        TapCard(Show(0)[1]);
        Transform second = Ghost;
        Assert.NotEqual(ghost, second);
        Press("Cancel_Button");
        Assert.True(second == null);
        Assert.Equal(19000f, GameManager.Money);
        Assert.Equal(3, GameManager.GameBuildings.Count);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Locked_or_unaffordable_cards_are_refused_and_a_reloaded_level_unlocks_them()
    {
        TestGame.Boot();
        SO_UI_Item[] cards = Show(0);
        // Card 2 is locked at level 0, and card 0 costs more than 500, so neither tap yields a
        // ghost or opens the placement panel.
        TapCard(cards[2]);
        GameManager.Money = 500;
        TapCard(cards[0]);
        Assert.Null(Ghost);
        Assert.NotEqual(3, Windows.currentOpenWindow);

        GameManager.Money = 20000;
        // Level is changed only in memory before Quit; reading 1 after booting from
        // persistentDataPath shows it came back from the saved game.
        GameManager.Level = 1;
        EngineHost.Quit();
        TestGame.Boot(Application.persistentDataPath);
        Assert.Equal(1, GameManager.Level);
        TapCard(Show(0)[2]);
        Assert.NotNull(Ghost.GetComponent<EolicTechnology>());
        Press("Cancel_Button");
        // At level 1 the research card that unlocks the wind turbine is no longer offered.
        Assert.DoesNotContain(Show(2), c => c.Name.text == "Wind turbine");
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Cables_join_free_ports_by_the_rules_and_a_row_tap_frees_both_ends()
    {
        TestGame.Boot();
        // Card 0 builds transformers and card 1 a solar panel, as the notification texts below
        // name them.
        var transformer = Build<GenericEnergyTechnology>(0, 125, 285);
        var other = Build<GenericEnergyTechnology>(0, 95, 285);
        var solar = Build<GenericEnergyTechnology>(1, 110, 300);

        // The central takes only transformers, so the solar panel's output slot stays empty.
        Cable(solar, false, Central);
        Assert.Contains("Only transformers can be connected to the electric central", Notes());
        Assert.Null(solar.GetOutputByIndex(0));
        Object.FindObjectOfType<TapOnObject>().ConnectionUI_CancelConnection();

        // A joined pair fills both ends, transformer input 0 and solar output 0, and puts one
        // cable object under the solar panel's output connector.
        Cable(transformer, true, solar);
        Assert.Equal(solar, transformer.GetInputByIndex(0));
        Assert.Equal(transformer, solar.GetOutputByIndex(0));
        Assert.Equal(1, solar.OutputCableConnector[0].childCount);
        // The second identical connection is refused as a duplicate, and the central's input 1
        // stays empty.
        Cable(transformer, false, Central);
        Cable(transformer, false, Central);
        Assert.Contains("Electric central is already connected to Transformer", Notes());
        Assert.Null(Central.GetInputByIndex(1));
        Object.FindObjectOfType<TapOnObject>().ConnectionUI_CancelConnection();

        // The solar panel's output is already cabled, so no second transformer can take it.
        Cable(other, true, solar);
        Assert.Contains("All <color=#FF0000>output</color> ports of Solar panel are occupied", Notes());
        Assert.Null(other.GetInputByIndex(0));
        Object.FindObjectOfType<TapOnObject>().ConnectionUI_CancelConnection();

        InputOutputWindow page = Page(transformer, true);
        Assert.Equal("Solar panel", page.Container.GetChild(0).GetComponent<UI_InputOutputItemlistPrefab>().Title.text);
        // Tapping a row on the input page cuts that cable: both slots clear, both connectors lose
        // their cable objects, and the row list empties.
        page.Container.GetChild(0).GetComponent<Button>().onClick.Invoke();
        EngineHost.Run(1f);
        Assert.Null(transformer.GetInputByIndex(0));
        Assert.Null(solar.GetOutputByIndex(0));
        Assert.Equal(0, solar.OutputCableConnector[0].childCount + transformer.InputCableConnector[0].childCount);
        Assert.Equal(0, page.Container.childCount);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Tick_sells_each_producers_output_through_the_transformer()
    {
        TestGame.Boot();
        // Level 2 makes cards 2 (wind) and 4 (furnace) buildable, and UpdateUI_Data is called so
        // the build cards reflect it.
        GameManager.Level = 2;
        GameManagerClasses.UpdateUI_Data();
        var transformer = Build<GenericEnergyTechnology>(0, 125, 285);
        var solar = Build<GenericEnergyTechnology>(1, 110, 300);
        var wind = Build<GenericEnergyTechnology>(2, 110, 270);
        var furnace = Build<FurnaceTechnology>(4, 95, 300);
        foreach (var producer in new[] { solar, wind, furnace }) Cable(transformer, true, producer);
        Cable(transformer, false, Central);
        // The furnace burns coal from the harbour's storage array, which is indexed by
        // Porto.stackItem.
        int[] storage = Object.FindObjectOfType<Porto>().storage;
        storage[(int)Porto.stackItem.Coal] = 100;
        furnace.SetOnOff(true);
        // 3 s lets the cables and the furnace start before sales are measured.
        EngineHost.Run(3);

        // Solar by day 2, wind 8 at 50 km/h so 4 at 25, furnace 15 over its two outputs, one cabled.
        float money = GameManager.Money;
        WindControl.windSpeed = 25;
        // 2 + 4 + 7.5 = 13.5 is sold in the tick, while money rises by exactly 13.
        Assert.Equal(2 + 4 + 7.5f, SoldInOneTick(), 3);
        Assert.Equal(money + 13, GameManager.Money);
        Assert.True(storage[(int)Porto.stackItem.Coal] < 100);

        // Moves the DayManager clock to a time when solar yields nothing, so only wind at 50 (8)
        // and the furnace (7.5) sell.
        Object.FindObjectOfType<DayManager>().horario = 18 * 60;
        EngineHost.Step(0.1f);
        WindControl.windSpeed = 50;
        Assert.Equal(8 + 7.5f, SoldInOneTick(), 3);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Overloaded_transformer_passes_its_capacity_pays_repairs_and_is_destroyed_at_zero_health()
    {
        TestGame.Boot();
        var transformer = Build<GenericEnergyTechnology>(0, 125, 285);
        Cable(transformer, false, Central);
        // Auto-repair is switched on for Catalogue[0], the transformer that card 0 builds.
        GameManagerClasses.EnableAutoRepair(GameScenes.Catalogue[0]);
        EngineHost.Run(2);

        float money = GameManager.Money;
        // 600 arrives against a capacity of 120 a tick. One tick sells 120 and costs 4.2 * 0.2 =
        // 0.84 health, leaving 99.16. It also shows one warning icon and a notice.
        transformer.ReceiveEnergy(600);
        Assert.Equal(120, SoldInOneTick());
        Assert.Equal(100 - 4.2f * 0.2f, transformer.GetHealth(), 3);
        Assert.Equal(1, Object.FindObjectOfType<TapOnObject>().IconsParent.childCount);
        Assert.Contains("Transformer is overloaded", Notes());
        // Over four more ticks, auto-repair brings health back to 100 and the icon goes. Money
        // ends 600 up, less 2: all 600 was sold at 120 a tick over five ticks, and the repairs
        // cost 2.
        for (int i = 0; i < 4; i++) EngineHost.Step(1f);
        Assert.Equal(100, transformer.GetHealth());
        Assert.Equal(money + 600 - 2, GameManager.Money);
        Assert.Equal(0, Object.FindObjectOfType<TapOnObject>().IconsParent.childCount);

        // 120 * 60 is far more than the ticks sell in 12 s, so the overload runs health down to
        // zero and the building is destroyed and unregistered.
        transformer.ReceiveEnergy(120 * 60);
        EngineHost.Run(12, 0.5f);
        Assert.True(transformer == null);
        Assert.DoesNotContain(transformer, GameManager.GameBuildings);
        Assert.Contains("Transformer was destroyed", Notes());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Transformer_shares_among_its_filled_outputs_after_a_disconnect()
    {
        TestGame.Boot();
        var transformer = Build<GenericEnergyTechnology>(0, 125, 285);
        var other = Build<GenericEnergyTechnology>(0, 95, 285);
        var solar = Build<GenericEnergyTechnology>(1, 110, 300);
        Cable(transformer, true, solar);
        // The cable to other is made first and takes output 0, so the central lands on output 1.
        Cable(transformer, false, other);
        Cable(transformer, false, Central);
        InputOutputWindow page = Page(transformer, false);
        // The first row on the output page is the cable to other; cutting it leaves output 0 empty
        // while the central stays on output 1.
        page.Container.GetChild(0).GetComponent<Button>().onClick.Invoke();
        EngineHost.Run(3);

        Assert.Null(transformer.GetOutputByIndex(0));
        Assert.Equal(Central, transformer.GetOutputByIndex(1));
        // The solar panel's 2 all reaches the central, so the transformer shares only among
        // outputs that hold a cable.
        Assert.Equal(2, SoldInOneTick());
        // The panel is closed and reopened so its rows are rebuilt, and exactly one row, the
        // central, remains.
        Object.FindObjectOfType<TapOnObject>().CloseUI(); EngineHost.Run(1);
        page = Page(transformer, false);
        Assert.Equal("Electric central", page.Container.Cast<Transform>().Single().GetComponent<UI_InputOutputItemlistPrefab>().Title.text);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Research_center_adds_its_table_points_each_tick()
    {
        TestGame.Boot();
        // Card 3 builds a research center.
        Build<GenericResearch>(3, 110, 300);
        float research = GameManager.Research;
        EngineHost.Step(1f);
        // One tick adds the table rate for ResearchCenter at Medium build level.
        Assert.Equal(research + GameManager.GetProductionPerSecond(EnergyType.ResearchCenter, BuildLevel.Medium), GameManager.Research);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Research_cards_unlock_the_next_level_and_auto_repair_for_points()
    {
        TestGame.Boot();
        var transformer = Build<GenericEnergyTechnology>(0, 125, 285);
        SO_UI_Item[] cards = Show(2);
        SO_UI_Item unlockWind = cards.First(c => c.Name.text == "Wind turbine");
        // With no points, the unlock changes nothing.
        unlockWind.button.onClick.Invoke();
        Assert.Equal(0, GameManager.Level);

        // The unlock costs 1280, as the 40 left over shows; that 40 then pays the transformer's
        // auto-repair card, leaving 0.
        GameManager.Research = 1280 + 40;
        unlockWind.button.onClick.Invoke();
        Assert.Equal(1, GameManager.Level);
        Assert.Equal(40, GameManager.Research);
        // The bought unlock card hides itself.
        Assert.False(unlockWind.gameObject.activeSelf);
        cards.First(c => c.Description.text.Contains("Transformer")).button.onClick.Invoke();
        Assert.Equal(0, GameManager.Research);
        Assert.True(transformer.IsAutoRepairEnabled());

        TapCard(Show(0)[2]);
        Assert.NotNull(Ghost.GetComponent<EolicTechnology>());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Upgrade_card_raises_production_doubles_its_price_and_shows_in_descriptions()
    {
        TestGame.Boot();
        // Card 1 of the upgrades panel raises the transformer.
        SO_UI_Item card = Show(1)[1];
        TapCard(card);
        // From 20000, the first level costs 2500, leaving 17500, and lifts the transformer from
        // 120 to 150 (+25%). The price doubles to 5000, shown as "5K".
        Assert.Equal(17500f, GameManager.Money);
        Assert.Equal(150, GameManager.GetProductionPerSecond(EnergyType.Transformator, BuildLevel.Medium));
        EngineHost.Run(1f);
        Assert.Equal("5K", card.Price.text);
        Assert.EndsWith("Current upgrade: level 1 (+25%).", card.Description.text);
        // The transformer's build card shows the new rate in bold.
        Assert.Contains("<b>150</b>", Show(0)[0].Description.text);

        GameManager.Money = 2000;
        // The central's upgrade costs more than 2000, so the tap charges nothing and its level
        // stays 0.
        TapCard(Show(1)[0]);
        Assert.Equal(2000f, GameManager.Money);
        Assert.Equal(0, GameManager.technologies[(int)EnergyType.ElectricCentral].GetUpgradeLevel());

        Windows.CloseAll();
        EngineHost.Run(1.2f);
        Tap(Central);
        // The central's panel text starts with its name, a sale text and a red price, and later
        // gives its upgrade level.
        Assert.StartsWith("Electric central. 自动销售 <color=red><b>2K</b></color>", Object.FindObjectOfType<UIPanelItem>().itemDescription[0].text);
        Assert.Contains("秒. Current upgrade: level 0", Object.FindObjectOfType<UIPanelItem>().itemDescription[0].text);
        Assert.Empty(EngineHost.Errors);
    }
}
