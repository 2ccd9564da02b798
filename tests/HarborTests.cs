/*
 * Checks the harbour's order, ship, storage and upgrade flow, the ship's container slots, and the
 * furnace and nuclear windows. These tests call UI handlers directly and step the game. Boot gives
 * every test 200000 money and returns the Porto. Run steps in dt slices until a time cap or a
 * condition holds, collecting every distinct notification text it sees on the way; notices close
 * after a few seconds, so a single check at the end could miss them. Tap opens a building's panel
 * through TapOnObject.handleTap. Place puts a building straight on the map, with no purchase.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

// The harbour (orders, ship, storage, upgrade), the furnace window and the nuclear window, on the
// example's world.
public class HarborTests
{
    static Porto Boot()
    {
        TestGame.Boot();
        // The high balance keeps orders and upgrades from being refused for money unless a test
        // lowers it.
        GameManager.Money = 200000;
        return UnityEngine.Object.FindObjectOfType<Porto>();
    }

    // Runs the game until the time is up or done() holds; returns the notifications shown meanwhile.
    static List<string> Run(float seconds, Func<bool> done = null, float dt = 0.5f)
    {
        var shown = new List<string>();
        Notification notification = UnityEngine.Object.FindObjectOfType<Notification>();
        // The condition is checked before each step, so one that already holds returns at once;
        // seconds caps the wait, so a late ship fails the assertions that follow.
        for (float t = 0; t < seconds && (done == null || !done()); t += dt)
        {
            EngineHost.Step(dt);
            foreach (Text text in notification.GetComponentsInChildren<Text>())
                if (text.text != "" && !shown.Contains(text.text)) shown.Add(text.text);
        }
        return shown;
    }

    static void Tap(PObject_Base building)
    {
        UnityEngine.Object.FindObjectOfType<TapOnObject>().handleTap(building.transform);
        Run(1);
    }

    static ShipItem_PrefabData[] Rows(ShipOrdersWindow orders) => orders.container.GetComponentsInChildren<ShipItem_PrefabData>();

    static void Click(Button button, int times = 1)
    {
        for (int i = 0; i < times; i++) button.onClick.Invoke();
    }

    // A building standing on the map, as ConfirmCurrentPurchase leaves it.
    static T Place<T>(SO_Build build, float x, float z) where T : PObject_Base
    {
        // The building goes under BuildingParent at ground height 0, is marked Placed and is
        // registered in GameBuildings, but no money is charged and no placement panel runs.
        GameObject g = UnityEngine.Object.Instantiate(build.Prefab, UnityEngine.Object.FindObjectOfType<GameManager>().souiRoot.BuildingParent);
        g.transform.position = new Vector3(x, 0, z);
        g.GetComponent<PlaceableObject>().Placed = true;
        GameManager.GameBuildings.Add(g.GetComponent<T>());
        return g.GetComponent<T>();
    }

    [Fact]
    public void Harbour_order_is_paid_shipped_unloaded_into_storage_and_drawn_from_it()
    {
        Porto porto = Boot();
        Tap(porto);
        ShipOrdersWindow orders = UnityEngine.Object.FindObjectOfType<ShipOrdersWindow>();
        // Sixty clicks on row 0 land as 6000 coal and one click on row 3 as 100, so each click is
        // 100 units. The coal fills two containers (5000 and 1000, per the note below) and row 3
        // one more, for 3 of 18.
        Click(Rows(orders)[0].add10, 6);
        Click(Rows(orders)[3].add1);
        Assert.Equal("3 / 18", orders.infoValues[0].text);
        Assert.Equal("3 / 27", orders.infoValues[1].text);
        Assert.Equal("8.5K", orders.infoValues[2].text);

        Click(orders.ConfirmButton);
        // The price is charged on confirm, before the ship sails.
        Assert.Equal(200000 - 8500, GameManager.Money);
        Run(2);
        Assert.True(orders.progressWindow.activeSelf);
        Assert.Equal("3", orders.prgInfoValues[1].text);

        // Waits up to 400 s for coal to land, then one more second to catch the delivery notice.
        List<string> shown = Run(400, () => porto.storage[0] > 0);
        shown.AddRange(Run(1));
        Assert.Contains("The ship arrived at the harbor.", shown);
        Assert.Contains("Your order was delivered to the harbor.", shown);
        Assert.Equal(new[] { 6000, 0, 0, 100 }, porto.storage);
        HarborStorageWindow storage = UnityEngine.Object.FindObjectOfType<HarborStorageWindow>();
        Assert.Equal("6K", storage.listParent.GetChild(0).GetComponent<ShipItem_PrefabData>().value.text);
        Assert.Equal("3 / 18", storage.containerCount.text);

        // Coal came in containers of 5000 and 1000: the smaller empties first and the next owes its shortfall.
        Assert.Equal(700, porto.GetFromStorage(Porto.stackItem.Coal, 700));
        Assert.Equal(3, porto.GetCurrentContainerCount());
        porto.GetFromStorage(Porto.stackItem.Coal, 4500);
        Assert.Equal(2, porto.GetCurrentContainerCount());
        porto.GetFromStorage(Porto.stackItem.Coal, 800);
        Assert.Equal(1, porto.GetCurrentContainerCount());
        Assert.Equal(0, porto.storage[0]);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Order_is_refused_without_money_or_room_and_a_refund_stops_the_ship()
    {
        Porto porto = Boot();
        Tap(porto);
        ShipOrdersWindow orders = UnityEngine.Object.FindObjectOfType<ShipOrdersWindow>();
        // 190 units of row 1 need 19 containers against 18, so the count shows red and confirm
        // starts no ship.
        Click(Rows(orders)[1].add10, 19);
        Assert.Equal("<color=#FF0000>19 / 18</color>", orders.infoValues[0].text);
        Click(orders.ConfirmButton);
        Assert.False(porto.IsShipInProgress());

        Click(orders.ResetButton);
        // Two clicks on row 0 cost 2000: 1999 is refused, and 10000 leaves 8000.
        Click(Rows(orders)[0].add10, 2);
        GameManager.Money = 1999;
        Click(orders.ConfirmButton);
        Assert.False(porto.IsShipInProgress());
        GameManager.Money = 10000;
        Click(orders.ConfirmButton);
        Assert.Equal(8000, GameManager.Money);

        // A third of the 30 s countdown is spent: two thirds of the price come back.
        Run(10);
        Click(orders.refundButton);
        // Two thirds of 2000 is about 1333; the range allows for the countdown moving in 0.5 s
        // slices.
        Assert.InRange(GameManager.Money, 8000 + 1300, 8000 + 1370);
        // After the refund the ship never arrives, the order window returns to buying, and no
        // container lands.
        List<string> shown = Run(120);
        Assert.DoesNotContain("The ship arrived at the harbor.", shown);
        Assert.True(orders.buyWindow.activeSelf);
        Assert.False(porto.IsShipInProgress());
        Assert.Equal(0, porto.GetCurrentContainerCount());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Harbour_upgrade_waits_for_the_ship_then_moves_every_container_which_a_trip_keeps()
    {
        Porto porto = Boot();
        // Opening the upgrades panel lets its harbour card show its lock state while the test
        // runs.
        UnityEngine.Object.FindObjectOfType<WindowManager>().Display(1);
        Run(2);
        SO_UI_Item item = null;
        // Finds the menu whose items are GameScenes.Upgrades and takes the card at the harbour
        // upgrade's index in that array.
        foreach (SO_UI_Root menu in UnityEngine.Object.FindObjectsOfType<SO_UI_Root>())
            if (menu.items == GameScenes.Upgrades) item = menu.transform.GetChild(Array.IndexOf(GameScenes.Upgrades, GameScenes.HarborUpgrade)).GetComponent<SO_UI_Item>();
        Tap(porto);
        ShipOrdersWindow orders = UnityEngine.Object.FindObjectOfType<ShipOrdersWindow>();
        // A hundred clicks on row 2 make ten containers of natural gas.
        Click(Rows(orders)[2].add10, 10);
        Click(orders.ConfirmButton);
        UnityEngine.Object.FindObjectOfType<TapOnObject>().CloseUI();

        // The upgrade menu stays open: the item is locked while the ship comes and a tap buys nothing.
        Run(400, () => porto.IsShipInProgress() && !Navio.IsMovingOut() && Navio.GetCurrentPathProgress() > 0);
        // The ten containers spawned on deck in one frame do not all share one texture.
        var textures = new HashSet<Texture>();
        foreach (Renderer r in UnityEngine.Object.FindObjectOfType<Navio>().GetComponentsInChildren<Renderer>()) textures.Add(r.material.mainTexture);
        Assert.True(textures.Count > 1);
        Assert.True(item.Locked.activeSelf);
        float money = GameManager.Money;
        // While the card is locked, a tap changes neither money nor the harbour level.
        item.OnPointerUp(new PointerEventData(null));
        Assert.Equal(money, GameManager.Money);
        Assert.Equal(1, porto.GetLevel());

        // Waits until the gas has landed and the lock lifts.
        Run(400, () => porto.storage[2] > 0 && !item.Locked.activeSelf);
        Assert.Equal(10, porto.GetCurrentContainerCount());
        item.OnPointerUp(new PointerEventData(null));
        // The upgrade costs 25000, shows child 1 of the harbour, and raises capacity to 27 while
        // keeping all ten containers.
        Assert.Equal(money - 25000, GameManager.Money);
        Assert.Equal(2, porto.GetLevel());
        Assert.True(porto.transform.GetChild(1).gameObject.activeSelf);
        Assert.Equal(10, porto.GetCurrentContainerCount());
        Assert.Equal(27, porto.GetHarborMaxCapacity());

        // A container drawn down to 300 before the trip still holds 300 after it: drawing 600 empties it alone.
        porto.GetFromStorage(Porto.stackItem.NaturalGas, 700);
        // Travels to map 2 and back to map 1, each time waiting until the load screen hides; the
        // Porto is then found again.
        foreach (int map in new[] { 2, 1 })
        {
            GameManager.loadGame.gameObject.SetActive(true);
            GameManager.loadGame.TravelToMap(map);
            Run(20, () => !GameManager.loadGame.gameObject.activeSelf);
        }
        porto = UnityEngine.Object.FindObjectOfType<Porto>();
        Assert.Equal(2, porto.GetLevel());
        Assert.Equal(10, porto.GetCurrentContainerCount());
        // 600 empties the 300 container and takes 300 from the next, so one container goes; the
        // remaining 8700 empties them all.
        porto.GetFromStorage(Porto.stackItem.NaturalGas, 600);
        Assert.Equal(9, porto.GetCurrentContainerCount());
        porto.GetFromStorage(Porto.stackItem.NaturalGas, 8700);
        Assert.Equal(0, porto.GetCurrentContainerCount());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Container_area_fills_again_the_slot_a_container_left()
    {
        EngineHost.Reset();
        // A bare area three slots wide and one high, built outside the booted game.
        var area = new Navio.ContainerArea { startPoint = new GameObject("Area").transform, maxWidth = 3, maxHeight = 1 };
        area.Init(2.6f, 6f);
        for (int i = 0; i < 3; i++) Assert.True(area.AddContainer(new GameObject("Container").transform));
        // A fourth container does not fit.
        Assert.False(area.AddContainer(new GameObject("Container").transform));
        Transform top = area.GetContainer();
        // The container taken off the area can be added again into the slot it freed, which sits
        // at local (0, 0, 12).
        Assert.True(area.AddContainer(top));
        Assert.Equal(new Vector3(0, 0, 12), top.localPosition);
    }

    [Fact]
    public void Furnace_window_changes_fuel_switches_the_furnace_and_shows_its_state_and_stock()
    {
        Porto porto = Boot();
        // Coal is set to 12 and oil to 1000, which the window shows as "1K".
        porto.storage[0] = 12;
        porto.storage[1] = 1000;
        FurnaceTechnology furnace = Place<FurnaceTechnology>(GameScenes.Catalogue[4], 150, 280);
        Run(1);
        Tap(furnace);
        SteamTechWindow window = UnityEngine.Object.FindObjectOfType<SteamTechWindow>();
        Assert.Equal("Coal", window.itemNameText.text);
        Assert.Equal("12", window.itemStorageText.text);
        Assert.Equal("Stopped", window.statusText.text);

        // Each press moves to the next fuel: one press gives oil, and two more come back to coal.
        Click(window.changeButton);
        Assert.Equal(Porto.stackItem.Oil, furnace.GetCurrentFuel());
        Assert.Equal("Oil", window.itemNameText.text);
        Assert.Equal("1K", window.itemStorageText.text);
        Click(window.changeButton, 2);
        Assert.Equal(Porto.stackItem.Coal, furnace.GetCurrentFuel());

        Click(window.onOffButton);
        Run(1);
        Assert.Equal("Working", window.statusText.text);
        // Within the first second of working, the coal drops from 12 to 7.
        Assert.Equal("7", window.itemStorageText.text);
        Click(window.onOffButton);
        Run(0.5f);
        // Stopping lasts past 0.5 s but ends within the next 3 s.
        Assert.Equal("Stopping...", window.statusText.text);
        Run(3);
        Assert.Equal("Stopped", window.statusText.text);

        // Burning on until the coal runs out switches the furnace off.
        Click(window.onOffButton);
        Run(10);
        Assert.Equal("Stopped", window.statusText.text);
        Assert.Equal(0, porto.storage[0]);
        Assert.Equal("0", window.itemStorageText.text);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Nuclear_window_sets_fuel_and_runs_the_reactor_until_it_overheats_and_melts_down()
    {
        Porto porto = Boot();
        // Uranium is index 3 of storage.
        porto.storage[3] = 1000;
        NuclearTechnology reactor = Place<NuclearTechnology>(GameScenes.Catalogue[5], 150, 280);
        // near (about 54 away) and otherMap (about 22 away) are close to the reactor, and far is
        // 240 away. otherMap is then marked as built on map 2. Only near is destroyed by the
        // meltdown, so the blast takes buildings in range on the same map.
        SolarTechnology near = Place<SolarTechnology>(GameScenes.Catalogue[1], 200, 300);
        SolarTechnology far = Place<SolarTechnology>(GameScenes.Catalogue[1], 150, 520);
        SolarTechnology otherMap = Place<SolarTechnology>(GameScenes.Catalogue[1], 160, 300);
        Run(1);
        otherMap.builtMapIndex = 2;
        Tap(reactor);
        NuclearTechWindow window = UnityEngine.Object.FindObjectOfType<NuclearTechWindow>();
        Assert.Equal("Temperature", window.temperatureText.text);
        Assert.Equal("Uranium", window.itemNameText.text);
        Assert.Equal("1K", window.itemValueText.text);
        Assert.Equal("1", window.stepFuelValueText.text);

        // Seventy clicks stop at 64, the reactor's target fuel amount.
        Click(window.addButton, 70);
        Assert.Equal("64", window.stepFuelValueText.text);
        Assert.Equal(64, reactor.GetTargetFuelAmount());

        Click(window.onOffButton);
        Run(30);
        Assert.Equal("Working", window.statusText.text);
        Assert.True(porto.storage[3] < 1000);
        // The slider trails the reactor's temperature by at most 0.02 and is at least 0.3 after 30
        // s of running.
        Assert.InRange(window.temperatureSlider.value, Math.Max(0.3f, reactor.GetTemperature() - 0.02f), reactor.GetTemperature());

        // Runs until the reactor is destroyed, then 2 s more so the destruction finishes.
        List<string> shown = Run(300, () => reactor == null);
        Run(2);
        Assert.Contains("Nuclear plant is overheating", shown);
        Assert.Contains("Nuclear plant was destroyed", shown);
        Assert.True(reactor == null && near == null);
        Assert.False(far == null || otherMap == null);
        Assert.Empty(EngineHost.Errors);
    }
}
