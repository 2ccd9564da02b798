/*
 * Covers boot, save, reload, travel and game over through the game's scenes and EngineHost's
 * simulated frames and process restarts. Build places objects by buying a build-menu item and
 * moving its ghost directly instead of dragging it, Cable links two buildings through TapOnObject,
 * and Travel flies through a heliport's panel. Snapshot turns everything a save should keep into
 * text lines, so a whole game can be compared with one Assert.Equal before quitting and after a
 * new process. TreesAndRocks and Plots make the per-map strings that are compared across trips and
 * boots.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

// Boot, save and reload, game over, through the game's own scenes.
public class SaveLoadTests
{
    static T Find<T>() where T : UnityEngine.Object => Object.FindObjectOfType<T>();

    /// <summary>
    /// Tests look at whether this file exists to tell when the game saved or deleted its save.
    /// </summary>
    static string SaveFile => Path.Combine(Application.persistentDataPath, "savegame.data");

    // The ghost is dragged to (x, z) and OK pressed.
    static T Build<T>(int item, float x, float z) where T : PObject_Base
    {
        SO_UI_Root menu = Find<GameManager>().souiRoot;
        int count = menu.BuildingParent.childCount;
        menu.PurchaseItem(item);
        // PurchaseItem appends the ghost, so it is found at the old child count.
        Transform ghost = menu.BuildingParent.GetChild(count);
        ghost.position = new Vector3(x, 0, z);
        // One frame lets the placement check run at the new spot before OK; the Placed assert
        // makes a blocked spot fail here rather than later.
        EngineHost.Step();
        menu.ConfirmCurrentPurchase();
        EngineHost.Step();
        Assert.True(ghost.GetComponent<PlaceableObject>().Placed);
        return ghost.GetComponent<T>();
    }

    static void Cable(PObject_Base from, PObject_Base to)
    {
        TapOnObject tap = Find<TapOnObject>();
        // The connection is started from the second argument, and the tap then lands on the first.
        tap.StartCableConnection(to, true);
        tap.handleConnectionTap(from.transform);
        EngineHost.Run(0.5f);
    }

    static void Travel(Heliporto heliport)
    {
        Find<TapOnObject>().handleTap(heliport.transform);
        EngineHost.Run(1);
        // Searches every home-window row in the scene for the travel button, not only the panel's
        // container.
        Object.FindObjectsOfType<HomeWindow_UIPrefabInfo>().First(row => row.buttonType == UIHomeWindow.Items.TravelToOtherMap)
            .GetComponent<Button>().onClick.Invoke();
        EngineHost.Run(20, 0.1f);
    }

    /// <summary>
    /// One digit per tree child and then per rock child (1 while it is still there), then the tree
    /// removal times for indexes 0 to 2 and the next tree and rock prices; a fresh game gives
    /// "11111 removing -1,-1,-1 prices 205,340".
    /// </summary>
    static string TreesAndRocks()
    {
        RockTreeData data = Find<RockTreeData>();
        string s = "";
        foreach (Transform parent in new[] { data.treeTransform, data.rockTransform })
            for (int i = 0; i < parent.childCount; i++) s += parent.GetChild(i).gameObject.activeSelf ? "1" : "0";
        return s + " removing " + string.Join(",", Enumerable.Range(0, 3).Select(i => data.GetRemoveTime(i, true, false)))
            + " prices " + RockTreeData.rockTreeData.TreesPrice.GetTreeProduction() + "," + RockTreeData.rockTreeData.RocksPrice.GetTreeProduction();
    }

    /// <summary>
    /// Gives the areas' active flags, "True,True,True" when no plot has been bought.
    /// </summary>
    static string Plots() => string.Join(",", Find<PurchaseField>().Areas.Select(area => area.gameObject.activeSelf));

    // What the save keeps, as the player would see it.
    static List<string> Snapshot()
    {
        List<PObject_Base> list = GameManager.GameBuildings;
        List<string> s = new List<string>();
        foreach (PObject_Base b in list)
        {
            // Links are written as indexes into GameBuildings, so the lines can be compared across
            // processes; IndexOf gives -1 for an empty slot.
            string line = b.GetType().Name + " " + b.transform.position + " map " + b.builtMapIndex + " built " + b.GetBuildDate();
            if (b is GenericEnergyTechnology g)
            {
                line += " health " + g.GetHealth() + " auto " + g.IsAutoRepairEnabled() + " received " + g.GetTotalEnergyReceived() + " sent " + g.GetTotalEnergySent() + " in";
                for (int i = 0; i < g.GetMaxInputConnections(); i++) line += " " + list.IndexOf(g.GetInputByIndex(i));
                line += " out";
                for (int i = 0; i < g.GetMaxOutputConnections(); i++) line += " " + list.IndexOf(g.GetOutputByIndex(i));
            }
            if (b is GenericResearch r) line += " research " + r.GetTotalProduction();
            s.Add(line);
        }
        // Counts the cable lines tagged ElectricCable and the next cable id, so cables that were
        // lost or doubled in the reload show up.
        s.Add("cables " + Object.FindObjectsOfType<LineRenderer>().Count(l => l.CompareTag("ElectricCable")) + " next " + GenericEnergyTechnology.cableID);
        s.Add("technologies " + string.Join(";", GameManager.technologies.Select(t => t.GetPercentage() + "^" + t.GetUpgradeLevel())));
        s.Add("auto-repair " + string.Join(",", GameScenes.Catalogue.Select(c => c.GetAutoRepair())));
        s.Add("money " + GameManager.Money + " research " + GameManager.Research + " level " + GameManager.Level);
        DayManager day = Find<DayManager>();
        CicloDiaNoite cycle = Find<CicloDiaNoite>();
        s.Add("day " + day.dia + " " + day.horario + " night " + day.noite + " sky " + cycle.renderCameraColor.backgroundColor
            + " fog " + RenderSettings.fog + " " + RenderSettings.fogDensity + " " + cycle.skyFogImage.color.a);
        Porto harbour = Find<Porto>();
        s.Add("harbour " + harbour.GetLevel() + " storage " + string.Join(",", harbour.storage) + " order " + string.Join(",", harbour.GetCurrentShipping())
            + " price " + harbour.GetCurrentShippingPrice() + " left " + harbour.GetShipTimeRemaining() + " eta " + Porto.globalShippingTimeInfo);
        s.Add("plots " + Plots());
        RiverController river = Find<RiverController>();
        s.Add("river " + river.vazaoBarragem + " " + river.GetCurrentBFill());
        s.Add("trees and rocks " + TreesAndRocks());
        return s;
    }

    [Fact]
    public void Boot_loads_both_scenes_applies_the_save_and_checks_for_game_over()
    {
        // A new process (system English) whose player chose Spanish in an earlier run.
        EngineHost.Reset();
        PlayerPrefs.SetInt("Language", (int)SystemLanguage.Spanish);
        GameManagerClasses.ResetStaticVar();
        GameManager.Money = 10000f;
        // Once the statics are reset, the game starts out loading with saving blocked; both flags
        // are checked before any scene loads.
        Assert.True(LoadGame.LoadingGame);
        Assert.False(SaveGameManager.SafeToSaveGame);
        GameScenes.Register();
        // Build index 0 is the boot scene, which goes on to load the map scenes.
        SceneManager.LoadScene(0);
        EngineHost.Step();
        LoadGame overlay = Find<LoadGame>();
        HashSet<string> texts = new HashSet<string>();
        HashSet<float> bar = new HashSet<float>();
        // Samples the overlay's text and bar every frame until it hides or the boot time has
        // passed.
        for (float t = 0; t < GameScenes.BootSeconds && overlay.gameObject.activeSelf; t += Time.deltaTime)
        {
            texts.Add(overlay.loadingText.text);
            bar.Add(overlay.progressBar.value);
            EngineHost.Step();
        }

        // All four dot phases appear, in the Spanish taken from PlayerPrefs even though the system
        // language is English.
        Assert.Superset(new HashSet<string> { "Cargando", "Cargando.", "Cargando..", "Cargando..." }, texts);
        Assert.Contains(0.5f, bar);
        Assert.Contains(0.9f, bar);
        Assert.Contains(1f, bar);
        Assert.True(bar.Count > 5);
        // The boot loads both scene 1 and scene 3 and makes map 1 current, with the two starting
        // buildings.
        Assert.True(SceneManager.GetSceneByBuildIndex(1).isLoaded && SceneManager.GetSceneByBuildIndex(3).isLoaded);
        Assert.Equal(1, GameManager.CurrentMapIndex);
        Assert.Equal(2, GameManager.GameBuildings.Count);
        Assert.True(SaveGameManager.SafeToSaveGame);
        Assert.False(LoadGame.LoadingGame);
        // 10000 with no transformer is under its 15000 bar: CheckGameOver.Check showed the game-over screen.
        Assert.True(Find<CheckGameOver>().GetComponent<Image>().enabled);
        Assert.False(overlay.gameObject.activeSelf);
        Assert.False(overlay.loadCamera.gameObject.activeSelf);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void A_saved_game_comes_back_as_it_was_after_a_new_boot()
    {
        TestGame.Boot();
        string dataPath = Application.persistentDataPath;
        TestGame.OpenBuildMenu(4, GameManager.Money + 300000);
        GameManagerClasses.AddResearchPoints(1234);
        var transformer = Build<GenericEnergyTechnology>(0, 100, 150);
        var solar = Build<GenericEnergyProducer>(1, 130, 150);
        Build<GenericResearch>(3, 160, 150);
        var furnace = Build<FurnaceTechnology>(4, 190, 150);
        Build<NuclearTechnology>(5, 230, 150);
        Build<Heliporto>(8, 270, 150);
        Cable(solar, transformer);
        Cable(furnace, transformer);
        // GameBuildings[0] is a starting building, so the transformer is wired to it too.
        Cable(transformer, GameManager.GameBuildings[0]);
        Find<WindowManager>().Display(1);
        EngineHost.Run(1);
        // The upgrades menu is the SO_UI_Root whose items array is GameScenes.Upgrades itself,
        // compared by reference.
        Object.FindObjectsOfType<SO_UI_Root>().First(menu => menu.items == (Object[])GameScenes.Upgrades).PurchaseItem(4);
        GameManagerClasses.EnableAutoRepair(GameScenes.Catalogue[1]);
        RockTreeData trees = Find<RockTreeData>();
        // Tree 1 finishes during the six seconds; tree 0 is left being removed, so the save holds
        // a removal still running.
        trees.treeTransform.GetChild(1).GetComponent<RemovableSceneObject>().RemoveThis();
        EngineHost.Run(6);
        trees.treeTransform.GetChild(0).GetComponent<RemovableSceneObject>().RemoveThis();
        Find<PurchaseField>().BuyTerrain(0);
        Find<Porto>().SucessSold(1, new[] { 1000, 0, 0, 0 }, 1000);
        Find<RiverController>().SetCurrentBFill(0.7f);
        Find<RiverController>().vazaoBarragem = 0.3f;
        // Dusk, then past midnight: night of day 2.
        Find<DayManager>().horario = 1075;
        EngineHost.Run(2);
        Find<DayManager>().horario = 1438;
        EngineHost.Run(2);

        Find<GameManager>().SaveGame();
        List<string> saved = Snapshot();
        Assert.Equal(8, GameManager.GameBuildings.Count);
        // At night on day 2 the sky colour is all zero.
        Assert.Contains("night True sky RGBA(0.000, 0.000, 0.000, 0.000)", saved.Find(line => line.StartsWith("day 2 ")));
        // Quit followed by NewProcess stands in for closing and relaunching the game.
        EngineHost.Quit();
        Assert.Empty(EngineHost.Errors);

        TestGame.NewProcess(dataPath);
        while (GameManager.GameBuildings.Count < 8 && Time.time < GameScenes.BootSeconds) EngineHost.Step();
        Assert.Equal(saved, Snapshot());
        EngineHost.Run(GameScenes.BootSeconds - Time.time);
        Assert.Equal("Day 2", Find<DayManager>()._DisplayDias.text);
        Assert.True(SaveGameManager.SafeToSaveGame);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Each_map_keeps_its_trees_rocks_and_plots_through_trips_saves_and_a_new_boot()
    {
        TestGame.Boot();
        string dataPath = Application.persistentDataPath;
        TestGame.OpenBuildMenu(4, GameManager.Money + 300000);
        Heliporto heliport = Build<Heliporto>(8, 100, 150);
        Find<RockTreeData>().treeTransform.GetChild(0).GetComponent<RemovableSceneObject>().RemoveThis();
        EngineHost.Run(6);
        // Map 1's strings are taken after its removal has finished and before any trip.
        string map1 = TreesAndRocks(), plots1 = Plots();

        // The travel button saves before it flies.
        Travel(heliport);
        Assert.Equal(2, GameManager.CurrentMapIndex);
        Assert.True(File.Exists(SaveFile));
        Find<RockTreeData>().treeTransform.GetChild(0).GetComponent<RemovableSceneObject>().RemoveThis();
        // 101 seconds in half-second steps give map 2's tree removal time to finish; the "0"
        // assert below checks that it did.
        EngineHost.Run(101, 0.5f);
        Find<PurchaseField>().BuyTerrain(1);
        string map2 = TreesAndRocks(), plots2 = Plots();
        Assert.Contains("0", map2.Split(' ')[0]);
        // Nothing saves map 2's changes except Quit, so this also checks that quitting saves.
        EngineHost.Quit();
        Assert.Empty(EngineHost.Errors);

        // The boot comes back on map 1, so the first comparison is against map 1's strings.
        TestGame.Boot(dataPath);
        Assert.Equal(map1, TreesAndRocks());
        Assert.Equal(plots1, Plots());
        Travel(Object.FindObjectsOfType<Heliporto>().First(h => h.builtMapIndex == 1));
        Assert.Equal(map2, TreesAndRocks());
        Assert.Equal(plots2, Plots());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void A_save_is_ignored_before_the_basic_tutorial_and_deleted_after_a_game_over()
    {
        TestGame.Boot();
        string dataPath = Application.persistentDataPath;
        Find<PurchaseField>().BuyTerrain(0);
        EngineHost.Quit();
        Assert.True(File.Exists(SaveFile));

        // With basicTutorial 0 the save is not applied: the money is the starting 20000 and all
        // plots are unbought, yet the file stays.
        TestGame.Boot(dataPath, basicTutorial: 0);
        Assert.Equal(20000f, GameManager.Money);
        Assert.Equal("True,True,True", Plots());
        Assert.True(File.Exists(SaveFile));

        TestGame.NewProcess(dataPath);
        // Set before the boot runs, the GameOver flag makes the boot delete the save and clear the
        // flag.
        PlayerPrefs.SetInt("GameOver", 1);
        EngineHost.Run(GameScenes.BootSeconds);
        Assert.False(File.Exists(SaveFile));
        Assert.Equal("True,True,True", Plots());
        Assert.Equal(0, PlayerPrefs.GetInt("GameOver", 0));
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Game_over_continues_once_then_restart_boots_a_new_game()
    {
        TestGame.Boot();
        TestGame.OpenBuildMenu(4, GameManager.Money + 300000);
        Build<GenericEnergyTechnology>(0, 100, 150);
        Find<RockTreeData>().treeTransform.GetChild(0).GetComponent<RemovableSceneObject>().RemoveThis();
        Find<Porto>().SucessSold(1, new[] { 1000, 0, 0, 0 }, 1000);
        EngineHost.Run(40, 0.25f);
        Find<GameManager>().SaveGame();
        CheckGameOver screen = Find<CheckGameOver>();

        // Under the bars (no producer, under 3000); a second check, as a building destroyed meanwhile makes.
        GameManagerClasses.RemoveMoney(GameManager.Money - 1000);
        CheckGameOver.Check();
        CheckGameOver.Check();
        Assert.True(screen.GetComponent<Image>().enabled);
        Assert.True(screen.continuar.interactable);
        screen.continuar.onClick.Invoke();
        // Continuing adds 50000 to the remaining 1000 and spends the single GameOverLife.
        Assert.Equal(51000f, GameManager.Money);
        Assert.Equal(0, PlayerPrefs.GetInt("GameOverLife", 1));
        Assert.True(screen.janelaChanceGasta.activeSelf);

        GameManagerClasses.RemoveMoney(GameManager.Money - 1000);
        CheckGameOver.Check();
        // A second game over offers no continue, only the final message.
        Assert.False(screen.continuar.interactable);
        Assert.Equal("这似乎不是你第一次看到这个场景了，现在没有回头路了。", screen.textoContinuar.text);

        // Auto-repair is switched on just before the restart, to show that the restart clears it.
        GameManagerClasses.EnableAutoRepair(GameScenes.Catalogue[0]);
        screen.reiniciar.onClick.Invoke();
        EngineHost.Run(GameScenes.BootSeconds);
        Assert.DoesNotContain(GameScenes.Catalogue, c => c.GetAutoRepair());
        Assert.Contains("Delete SaveGame", EngineHost.Log);
        Assert.Equal(20000f, GameManager.Money);
        Assert.Equal(3, SceneManager.sceneCount);
        Assert.Equal(2, GameManager.GameBuildings.Count);
        Assert.Null(Find<Porto>().GetCurrentShipping());
        Assert.Equal(-1f, Porto.globalShippingTimeInfo);
        // The restart gives the fresh-game trees, rocks and prices.
        Assert.Equal("11111 removing -1,-1,-1 prices 205,340", TreesAndRocks());
        Assert.True(SaveGameManager.SafeToSaveGame);
        Assert.False(LoadGame.LoadingGame);
        Assert.False(Find<CheckGameOver>().GetComponent<Image>().enabled);
        // The restart gives back the single continue.
        Assert.Equal(1, PlayerPrefs.GetInt("GameOverLife", 0));
        Assert.Empty(EngineHost.Errors);
    }
}
