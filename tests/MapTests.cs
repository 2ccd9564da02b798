/*
 * Drives the two-map features end to end through the same entry points a player uses: object taps
 * through TapOnObject, home-window buttons, the build menu and simulated mouse drags. Each test
 * boots a game with TestGame.Boot and then advances simulated time with EngineHost.Run or Step, so
 * coroutines, flights, scene loads and timers finish before the asserts read their results. The
 * helpers build on each other: Tap opens an object's panel, HomeButton finds a button in that
 * panel, BuildHeliport places the heliport, and Fly combines Tap and HomeButton into a whole round
 * of travel. Every test ends by asserting that EngineHost.Errors is empty, so an exception logged
 * anywhere along the way fails it.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using O = UnityEngine.Object;

// The two maps: heliport travel, land plots, trees and rocks, through the game's world.
public class MapTests
{
    /// <summary>
    /// Sends the tap through the scene's TapOnObject as if the object were touched, then runs half
    /// a second so the panel it opens is built before callers search it for buttons.
    /// </summary>
    static void Tap(Component c)
    {
        O.FindObjectOfType<TapOnObject>().handleTap(c.transform);
        EngineHost.Run(0.5f);
    }

    /// <summary>
    /// First throws when the open panel has no button of this type, so callers must first tap an
    /// object whose panel offers it.
    /// </summary>
    static HomeWindow_UIPrefabInfo HomeButton(UIHomeWindow.Items item) =>
        O.FindObjectOfType<UIHomeWindow>().container.GetComponentsInChildren<HomeWindow_UIPrefabInfo>().First(b => b.buttonType == item);

    // The build menu's heliport card, placed where the camera looks and confirmed.
    static Heliporto BuildHeliport()
    {
        // PurchaseItem(8) starts a ghost of the heliport card; each half-second run lets the ghost
        // spawn or the placement settle before the next step.
        SO_UI_Root menu = TestGame.OpenBuildMenu(5, 1000000);
        menu.PurchaseItem(8);
        EngineHost.Run(0.5f);
        menu.ConfirmCurrentPurchase();
        EngineHost.Run(0.5f);
        // Callers build the heliport before any trip, while it is still the only one in the scene.
        return O.FindObjectOfType<Heliporto>();
    }

    // The heliport panel's travel button, then the trip: takeoff, loading, landing.
    static void Fly(Heliporto from)
    {
        Tap(from);
        HomeButton(UIHomeWindow.Items.TravelToOtherMap).GetComponent<Button>().onClick.Invoke();
        // Twenty seconds in 0.1-second steps covers the whole trip, the same total the first test
        // splits into 3 and 17 so it can look at the takeoff.
        EngineHost.Run(20, 0.1f);
    }

    [Fact]
    public void Heliport_flies_to_map_2_and_back_landing_on_each_maps_pad()
    {
        TestGame.Boot();
        Heliporto heliport = BuildHeliport();
        Assert.True(GameManager.hasHeliport);
        // The build menu's next refresh (a level-up's, with the menu open) hides the heliport card.
        O.FindObjectOfType<WindowManager>().Display(0);
        GameManagerClasses.UpdateUI_Data();
        EngineHost.Run(1);
        // Child 8 of the build menu is the heliport card, matching item 8; its Locked overlay is
        // active after the refresh because a heliport already exists.
        Assert.True(O.FindObjectOfType<GameManager>().souiRoot.transform.GetChild(8).GetComponent<SO_UI_Item>().Locked.activeSelf);
        Tap(heliport);
        HomeButton(UIHomeWindow.Items.TravelToOtherMap).GetComponent<Button>().onClick.Invoke();
        EngineHost.Run(3, 0.1f);
        // Three seconds into the trip the game has already written its save, the engine is running
        // and plot buying is switched off for the flight.
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "savegame.data")));
        Assert.True(heliport.helicoptero.engineOn);
        Assert.False(O.FindObjectOfType<PurchaseField>().enabled);

        EngineHost.Run(17, 0.1f);
        Assert.Equal(2, GameManager.CurrentMapIndex);
        // Boot keeps scene 0 loaded alongside the map scene; after the trip, scene 2 has replaced
        // map 1's scene and is listed last.
        Assert.Equal(new[] { 0, 3, 2 }, Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).buildIndex));
        Transform rig = O.FindObjectOfType<CameraTouchControl>().transform;
        // Exact equality: any change to map 2's landing point breaks this assert and the one for
        // map 1 further down.
        Assert.Equal(new Vector3(266.8537f, 0, 382.0211f), rig.position);
        // Single proves the game itself created exactly one heliport bound to map 2 when the
        // flight landed there.
        Heliporto pad2 = O.FindObjectsOfType<Heliporto>().Single(h => h.builtMapIndex == 2);
        Assert.False(pad2.helicoptero.engineOn);
        // The helicopter counts as landed when its local height lies between 2 and 2.5, which
        // holds on either pad.
        Assert.InRange(pad2.helicoptero.transform.localPosition.y, 2, 2.5f);
        // While map 2 is active, map 1's heliport hides its first child and map 2's building shows
        // its own.
        Assert.False(heliport.transform.GetChild(0).gameObject.activeSelf);
        Assert.True(GameManager.GameBuildings.Single(b => b.builtMapIndex == 2).transform.GetChild(0).gameObject.activeSelf);
        // Taps are unlocked: the map 2 heliport's panel opens.
        Tap(pad2);
        Assert.Same(pad2, O.FindObjectOfType<UIPanelItem>().instance);

        // The panel opened by the tap on pad2 is still open, so its travel button starts the
        // return trip.
        HomeButton(UIHomeWindow.Items.TravelToOtherMap).GetComponent<Button>().onClick.Invoke();
        EngineHost.Run(20, 0.1f);
        Assert.Equal(1, GameManager.CurrentMapIndex);
        Assert.Equal(new Vector3(115.8262f, 0, 296.8188f), rig.position);
        Assert.True(heliport.transform.GetChild(0).gameObject.activeSelf);
        Assert.False(heliport.helicoptero.engineOn);
        Assert.InRange(heliport.helicoptero.transform.localPosition.y, 2, 2.5f);
        Assert.Empty(EngineHost.Errors);
        // Errors and "Error: " log lines are checked separately, so both kinds of failure are
        // caught.
        Assert.DoesNotContain(EngineHost.Log, line => line.StartsWith("Error: "));
    }

    [Fact]
    public void Plots_are_bought_once_for_their_price_and_stay_bought_after_travel_and_reload()
    {
        // The game boots in Portuguese, so the asserted texts are the Portuguese strings; the
        // finally block puts back the static language so it cannot leak into later tests.
        TestGame.Boot(language: SystemLanguage.Portuguese);
        try
        {
            PurchaseField plots = O.FindObjectOfType<PurchaseField>();
            FieldsData map1 = O.FindObjectOfType<FieldsData>();
            Button plotsButton = O.FindObjectsOfType<Button>().Single(b => b.name == "PlotsButton");
            Button plot0 = plots.transform.GetChild(0).GetComponent<Button>();
            // 10000 is below plot 0's 20K price, so the first click has to be refused.
            GameManager.Money = 10000;
            plotsButton.onClick.Invoke();
            EngineHost.Run(0.5f);
            Assert.True(plot0.gameObject.activeSelf);
            Assert.Equal("Desbloquear", plot0.transform.GetChild(0).GetComponent<Text>().text);
            // Child 2 of a plot button shows its price in short form: 20000 becomes "20K".
            Assert.Equal("20K", plot0.transform.GetChild(2).GetComponentInChildren<Text>().text);

            // Refused without money, with a notification; the same plot is bought once the money is there.
            plot0.onClick.Invoke();
            EngineHost.Run(0.5f);
            Assert.Equal(10000, GameManager.Money);
            Assert.Contains(O.FindObjectOfType<Notification>().notificationPool.GetComponentsInChildren<Text>(), t => t.text == "Dinheiro insuficiente");
            GameManager.Money = 100000;
            plot0.onClick.Invoke();
            EngineHost.Run(0.5f);
            // 100000 minus the 20000 price leaves 80000, charged exactly once.
            Assert.Equal(80000, GameManager.Money);
            // Buying plot 0 hides its area and the first fence of terrain 0.
            Assert.False(map1.Areas[0].gameObject.activeSelf);
            Assert.False(map1.Terrain[0].Fence[0].activeSelf);
            Assert.True(map1.Terrain[0].Fence[1].activeSelf); // still fences plot 1

            // Map 2 has its own plots and prices.
            Heliporto heliport = BuildHeliport();
            // After the flight the same plot buttons serve map 2 and show its price, 30K, for plot
            // 0.
            Fly(heliport);
            plotsButton.onClick.Invoke();
            EngineHost.Run(0.5f);
            Assert.True(plot0.gameObject.activeSelf);
            Assert.Equal("30K", plot0.transform.GetChild(2).GetComponentInChildren<Text>().text);
            // The balance is read right before the purchase because building the heliport and
            // flying have already changed it.
            float money = GameManager.Money;
            plot0.onClick.Invoke();
            EngineHost.Run(0.5f);
            Assert.Equal(money - 30000, GameManager.Money);

            // Back on map 1 plot 0 is still bought; plot 1 is bought once, which frees their shared fence.
            Fly(O.FindObjectsOfType<Heliporto>().Single(h => h.builtMapIndex == 2));
            // The FieldsData read before the trip belonged to the scene that was unloaded, so the
            // reloaded map 1 scene has to be searched again.
            map1 = O.FindObjectOfType<FieldsData>();
            Assert.False(map1.Areas[0].gameObject.activeSelf);
            plotsButton.onClick.Invoke();
            EngineHost.Run(0.5f);
            // A plot that is already bought keeps its button hidden, so it cannot be bought a
            // second time.
            Assert.False(plot0.gameObject.activeSelf);
            money = GameManager.Money;
            plots.transform.GetChild(1).GetComponent<Button>().onClick.Invoke();
            EngineHost.Run(0.5f);
            // Plot 1 on map 1 costs 35000; once it is bought, the fence it shares with plot 0 goes
            // off as well.
            Assert.Equal(money - 35000, GameManager.Money);
            Assert.False(map1.Terrain[0].Fence[1].activeSelf);
            Assert.Empty(EngineHost.Errors);

            O.FindObjectOfType<GameManager>().SaveGame();
            // Booting with the data path loads the save just written there.
            TestGame.Boot(Application.persistentDataPath);
            map1 = O.FindObjectOfType<FieldsData>();
            // Areas 0 and 1 are bought and hidden; only area 2 remains for sale.
            Assert.Equal(new[] { false, false, true }, map1.Areas.Select(a => a.gameObject.activeSelf));
            Assert.Empty(EngineHost.Errors);
        }
        finally { GameManager.language = SystemLanguage.English; }
    }

    [Fact]
    public void A_water_wheel_ties_to_both_banks_and_keeps_its_box_after_a_reload_and_a_move()
    {
        TestGame.Boot();
        string dataPath = Application.persistentDataPath;
        // The water wheel is built on map 2, where the river is, so the test flies there straight
        // after boot.
        Fly(BuildHeliport());
        // The ghost, pressed and dragged onto the water at the given z, rides on it (the river lies below y 0).
        Transform DragGhostToTheRiverAt(float z, out Vector3 water)
        {
            // A new purchase appends its ghost, so the last child of BuildingParent is the one to
            // drag.
            Transform dragged = O.FindObjectOfType<GameManager>().souiRoot.BuildingParent.Cast<Transform>().Last();
            // The target is x 500 at the water surface's height, so the ghost is dropped onto the
            // river itself.
            water = new Vector3(500, O.FindObjectOfType<RiverController>().aguaRio.position.y, z);
            // Press over the ghost, move to the water and release, one frame each, so the game
            // reads the three input phases in order.
            EngineHost.SetMousePosition(Camera.main.WorldToScreenPoint(dragged.position));
            EngineHost.SetKey(KeyCode.Mouse0, true);
            EngineHost.Step();
            EngineHost.SetMousePosition(Camera.main.WorldToScreenPoint(water));
            EngineHost.Step();
            EngineHost.SetKey(KeyCode.Mouse0, false);
            EngineHost.Step();
            return dragged;
        }
        // The camera over the river of map 2.
        void LookAtTheRiver()
        {
            // Casts a ray from screen point (960, 540) to find the ground point it falls on.
            Physics.Raycast(Camera.main.ScreenPointToRay(new Vector3(960, 540)), out RaycastHit ground);
            // Moves the rig sideways by the gap between that hit and (500, 420): a hit at (480,
            // 400) moves it by (20, 0, 20), bringing the river spot under that screen point.
            O.FindObjectOfType<CameraTouchControl>().transform.position += new Vector3(500 - ground.point.x, 0, 420 - ground.point.z);
        }
        LookAtTheRiver();
        SO_UI_Root menu = TestGame.OpenBuildMenu(5, 1000000);
        // Item 6 is the water wheel card in this build menu.
        menu.PurchaseItem(6);
        Transform ghost = DragGhostToTheRiverAt(420, out Vector3 water);
        // Within 0.1 of the water point, the ghost is resting on the river and not on the bank.
        Assert.InRange(Vector3.Distance(water, ghost.position), 0, 0.1f);
        menu.ConfirmCurrentPurchase();
        EngineHost.Run(1);
        WaterWheelTechnology wheel = ghost.GetComponent<WaterWheelTechnology>();
        // Box, cable and one rope on the east bank's top; the other rope on the west bank's, above the wheel.
        Vector3 box = wheel.connectionBox.position;
        // The box sits at x 520, height 1, level with the wheel; the west rope's end, position 1
        // of its line, sits at x 480.
        Assert.InRange(Vector3.Distance(new Vector3(520, 1, ghost.position.z), box), 0, 0.1f);
        Assert.InRange(Vector3.Distance(new Vector3(480, 1, ghost.position.z), wheel.leftRopeOutput.GetComponent<LineRenderer>().GetPosition(1)), 0, 0.1f);

        // Reloaded, then Move cancelled: the box is shown again where it was.
        O.FindObjectOfType<GameManager>().SaveGame();
        TestGame.Boot(dataPath);
        // A reload boots on map 1, so the test flies from map 1's heliport back to the river.
        Fly(O.FindObjectsOfType<Heliporto>().Single(h => h.builtMapIndex == 1));
        wheel = O.FindObjectOfType<WaterWheelTechnology>();
        Tap(wheel);
        HomeButton(UIHomeWindow.Items.Move).GetComponent<Button>().onClick.Invoke();
        // Child 3 of the WindowManager holds the move mode's Cancel and Ok buttons.
        O.FindObjectOfType<WindowManager>().transform.GetChild(3).Find("Cancel_Button").GetComponent<Button>().onClick.Invoke();
        EngineHost.Run(1.5f);
        Assert.True(wheel.connectionBox.gameObject.activeSelf);
        // The 0.01 tolerance demands that the box comes back exactly where it was saved.
        Assert.InRange(Vector3.Distance(box, wheel.connectionBox.position), 0, 0.01f);

        // Moved 30 units down the river and confirmed: it sways and ties to the banks at its new place.
        LookAtTheRiver();
        Tap(wheel);
        HomeButton(UIHomeWindow.Items.Move).GetComponent<Button>().onClick.Invoke();
        // z 450 lies 30 units on from the first spot at 420.
        ghost = DragGhostToTheRiverAt(450, out _);
        O.FindObjectOfType<WindowManager>().transform.GetChild(3).Find("Ok_Button").GetComponent<Button>().onClick.Invoke();
        EngineHost.Run(3);
        wheel = ghost.GetComponent<WaterWheelTechnology>();
        Vector3 mesh = wheel.mesh.transform.position;
        // A one-unit tolerance leaves room for the sway while checking that the wheel sits at the
        // new spot.
        Assert.InRange(Vector3.Distance(new Vector3(500, mesh.y, 450), mesh), 0, 1);
        // The box follows the wheel 30 units along z, within 0.5.
        Assert.InRange(Vector3.Distance(box + new Vector3(0, 0, 30), wheel.connectionBox.position), 0, 0.5f);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Trees_and_rocks_are_charged_timed_and_removed_by_their_own_kind()
    {
        TestGame.Boot();
        GameManager.Money = 10000;
        RockTreeData data = O.FindObjectOfType<RockTreeData>();
        // A tree and a rock of the same sibling index, under their two parents.
        RemovableSceneObject tree = data.treeTransform.GetChild(0).GetComponent<RemovableSceneObject>();
        RemovableSceneObject rock = data.rockTransform.GetChild(0).GetComponent<RemovableSceneObject>();
        RockTreeData.TreeData map = RockTreeData.rockTreeData;
        // The prices and the time are read before any removal, so the increases after the first
        // removal can be compared against them.
        float treePrice = map.TreesPrice.GetTreeProduction(), rockPrice = map.RocksPrice.GetTreeProduction();
        float treeTime = map.TreesRemoveTime.GetTreeProduction();

        Tap(tree);
        HomeWindow_UIPrefabInfo destroy = HomeButton(UIHomeWindow.Items.Destroy);
        // The title shows the trees being removed right now against the limit of two.
        Assert.Equal("Destroy - 0 / 2", destroy.Title.text);
        Assert.Equal(GameManagerClasses.FormatCurrency((int)treePrice), destroy.MoneyWindow.GetComponentInChildren<Text>().text);
        destroy.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(10000 - treePrice, GameManager.Money);
        Assert.Equal(1, RockTreeData.rockTreeData.CurrentRemoveNumberTree);
        Assert.Equal(0, RockTreeData.rockTreeData.CurrentRemoveNumberRock);
        // Removing a tree raises the next tree's price and time, but leaves the rock price as it
        // was.
        Assert.True(RockTreeData.rockTreeData.TreesPrice.GetTreeProduction() > treePrice);
        Assert.True(RockTreeData.rockTreeData.TreesRemoveTime.GetTreeProduction() > treeTime);
        Assert.Equal(rockPrice, RockTreeData.rockTreeData.RocksPrice.GetTreeProduction());

        EngineHost.Run(0.5f);
        Tap(rock);
        HomeButton(UIHomeWindow.Items.Destroy).GetComponent<Button>().onClick.Invoke();
        Assert.Equal(10000 - treePrice - rockPrice, GameManager.Money);
        Assert.Equal(1, RockTreeData.rockTreeData.CurrentRemoveNumberRock);
        EngineHost.Step();
        // The rock's timer at index 0, the one its time_text shows, is more than half a second
        // longer than the tree's at that index, so each kind keeps its own timer.
        Assert.True(data.GetRemoveTime(0, false, false) > data.GetRemoveTime(0, true, false) + 0.5f);
        Assert.Equal(GameManagerClasses.FormatTime(TimeSpan.FromSeconds(data.GetRemoveTime(0, false, false))), rock.time_text.text);

        // Two trees at once at most: the third is refused and not charged.
        EngineHost.Run(0.5f);
        Tap(data.treeTransform.GetChild(1));
        HomeButton(UIHomeWindow.Items.Destroy).GetComponent<Button>().onClick.Invoke();
        EngineHost.Run(0.5f);
        Tap(data.treeTransform.GetChild(2));
        // Two removals are running, the limit, so the third tree's panel already reads 2 / 2.
        Assert.Equal("Destroy - 2 / 2", HomeButton(UIHomeWindow.Items.Destroy).Title.text);
        float money = GameManager.Money;
        HomeButton(UIHomeWindow.Items.Destroy).GetComponent<Button>().onClick.Invoke();
        // The refused click leaves the money untouched and does not start a third removal.
        Assert.Equal(money, GameManager.Money);
        Assert.Equal(2, RockTreeData.rockTreeData.CurrentRemoveNumberTree);

        // The tree falls first; the rock of its index keeps its own mark and icon, and a tap opens no panel to pay again.
        O.FindObjectOfType<TapOnObject>().CloseUI();
        while (tree.gameObject.activeSelf) EngineHost.Step(0.1f);
        Assert.True(data.GetRemoveTime(0, false, false) > 0);
        Assert.True(rock.removing && rock.removeIcon != null);
        Tap(rock);
        // A rock that is being removed opens no panel when tapped, so it cannot be paid for twice.
        Assert.False(O.FindObjectOfType<TapOnObject>().ObjectUI.activeSelf);

        // The removals end with the panel closed.
        EngineHost.Run(10, 0.1f);
        // Trees 0 and 1 and rock 0 are gone; tree 2, whose removal was refused, is still there.
        Assert.Equal(new[] { false, false, true }, Enumerable.Range(0, 3).Select(i => data.treeTransform.GetChild(i).gameObject.activeSelf));
        Assert.Equal(new[] { false, true }, Enumerable.Range(0, 2).Select(i => data.rockTransform.GetChild(i).gameObject.activeSelf));
        Assert.Equal(0, RockTreeData.rockTreeData.CurrentRemoveNumberTree);
        Assert.Equal(0, RockTreeData.rockTreeData.CurrentRemoveNumberRock);
        // Finishing a removal neither charges nor refunds anything.
        Assert.Equal(money, GameManager.Money);
        Assert.Empty(EngineHost.Errors);
    }
}
