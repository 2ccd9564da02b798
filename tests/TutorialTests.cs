/*
 * Boots the game under EngineHost, which steps frames and fakes touches, and checks the tutorial
 * overlay. Boot clears the game's statics, loads scene 0 and runs the boot time before returning
 * the Tutorial, and TapOn plays a touch on a building over separate frames. The first test saves
 * money in one session, then reboots on the same data folder with the basic tutorial unseen. The
 * second test follows the building-panel balloons through one purchase.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

// The tutorial (Tutorial and its TutorialBalloons) in the booted game.
public class TutorialTests
{
    // A boot as in a new process: the game's statics start over, the data folder is kept as it is.
    static Tutorial Boot()
    {
        GameManagerClasses.ResetStaticVar();
        LoadGame.LoadingGame = true;
        GameScenes.Register();
        // Scenes must be registered before scene 0 can load, and nothing has booted until
        // BootSeconds have run.
        SceneManager.LoadScene(0);
        EngineHost.Run(GameScenes.BootSeconds);
        return Object.FindObjectOfType<Tutorial>();
    }

    // A finger's tap on a building, as TapOnObject reads it.
    static void TapOn(Transform building)
    {
        // The touch aims 6 units above the building's position, projected to screen space.
        Vector2 p = Camera.main.WorldToScreenPoint(building.position + Vector3.up * 6);
        // Began and Ended each get their own frame, followed by a Step.
        EngineHost.SetTouches(new Touch { position = p, phase = TouchPhase.Began });
        EngineHost.Step();
        EngineHost.SetTouches(new Touch { position = p, phase = TouchPhase.Ended });
        EngineHost.Step();
        // Clearing the touches keeps later frames from seeing a held finger.
        EngineHost.SetTouches();
        EngineHost.Run(1);
    }

    [Fact]
    public void Basic_tutorial_blocks_taps_until_its_forced_button_then_lets_the_save_load()
    {
        EngineHost.Reset();
        // The first session marks the basic tutorial as seen and only changes Money, which the
        // final LoadGame expects to get back.
        PlayerPrefs.SetInt("BasicTutorial", 1);
        Boot();
        GameManager.Money = 12345;
        EngineHost.Quit();

        // Passing the data path keeps the first session's files, while the prefs below are set
        // anew.
        EngineHost.Reset(Application.persistentDataPath);
        PlayerPrefs.SetInt("BasicTutorial", 0);
        Tutorial tutorial = Boot();
        // Until the save is loaded, Money is 20000 rather than the 12345 saved earlier.
        Assert.Equal(20000, GameManager.Money);
        Transform basic = tutorial.transform.GetChild((int)Tutorial.Tutoriais.Basic);
        Assert.True(basic.gameObject.activeSelf && tutorial.GetComponent<Image>().enabled && Tutorial.blockBuildingTaps);
        GameObject panel = Object.FindObjectOfType<TapOnObject>().ObjectUI;
        Transform central = GameManager.GameBuildings[0].transform;
        // While taps are blocked, tapping the first building leaves the ObjectUI panel hidden.
        TapOn(central);
        Assert.False(panel.activeSelf);

        basic.GetChild(0).GetComponent<TutorialBalloon>().button.onClick.Invoke();
        EngineHost.Step();
        Assert.True(basic.GetChild(1).gameObject.activeSelf);
        // Single throws unless exactly one button is named TempForceButton.
        Object.FindObjectsOfType<Button>().Single(b => b.name == "TempForceButton").onClick.Invoke();
        Assert.Equal(0, Object.FindObjectOfType<WindowManager>().currentOpenWindow);
        Assert.Equal(1, PlayerPrefs.GetInt("BasicTutorial"));
        Assert.False(basic.gameObject.activeSelf || tutorial.GetComponent<Image>().enabled || Tutorial.blockBuildingTaps);
        // One second passes before the same tap is tried again, and this time the panel opens.
        EngineHost.Run(1);
        TapOn(central);
        Assert.True(panel.activeSelf);

        SO_UI_Root catalogue = Object.FindObjectOfType<GameManager>().souiRoot;
        // Loading rebuilds from the catalogue's items under BuildingParent and restores the first
        // session's Money.
        SaveGameManager.LoadGame(catalogue.items, catalogue.BuildingParent);
        Assert.Equal(12345, GameManager.Money);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Building_panel_balloons_follow_the_new_building_in_turn_and_tap_the_transformer()
    {
        EngineHost.Reset();
        PlayerPrefs.SetInt("BasicTutorial", 1);
        Tutorial tutorial = Boot();
        Transform group = tutorial.transform.GetChild((int)Tutorial.Tutoriais.BuildingPanel);
        TutorialBalloon first = group.GetChild(0).GetComponent<TutorialBalloon>();
        TutorialBalloon last = group.GetChild(1).GetComponent<TutorialBalloon>();
        SO_UI_Root menu = Object.FindObjectOfType<GameManager>().souiRoot;

        // Buying item 0 and stepping once gives the first balloon a trackObject: the ghost built
        // from Catalogue[0].
        menu.PurchaseItem(0);
        EngineHost.Step();
        Transform ghost = first.trackObject;
        Assert.Same(GameScenes.Catalogue[0], ghost.GetComponent<PObject_Base>().build);
        Assert.True(first.gameObject.activeSelf && !last.gameObject.activeSelf && Tutorial.blockBuildingTaps);
        Assert.Equal("Drag the building to a free spot.", first.text.text);
        Assert.Equal("Got it", first.buttonText.text);
        // The button stays disabled for the first 0.5 seconds.
        Assert.False(first.button.interactable);
        EngineHost.Run(0.5f);
        Assert.True(first.button.interactable);
        // The balloon sits at the ghost's screen point.
        Assert.Equal(Camera.main.WorldToScreenPoint(ghost.position), first.transform.position);

        menu.ConfirmCurrentPurchase();
        first.button.onClick.Invoke();
        EngineHost.Step();
        Assert.True(last.gameObject.activeSelf && !first.gameObject.activeSelf);
        // The second balloon tracks the same ghost as the first.
        Assert.Same(ghost, last.trackObject);
        Assert.False(last.button.interactable);
        EngineHost.Run(0.5f);
        last.button.onClick.Invoke();
        Assert.False(group.gameObject.activeSelf || Tutorial.blockBuildingTaps);
        Assert.Equal(1, PlayerPrefs.GetInt("Tutorial_BuildingPanel"));
        // Once Tutorial_BuildingPanel is 1, starting the tutorial again leaves it hidden.
        tutorial.StartTutorial(Tutorial.Tutoriais.BuildingPanel);
        Assert.False(group.gameObject.activeSelf);

        EngineHost.Run(1);
        // After a second, the open item panel shows the ghost's PObject_Base.
        Assert.Same(ghost.GetComponent<PObject_Base>(), Object.FindObjectOfType<UIPanelItem>().instance);
        Assert.Empty(EngineHost.Errors);
    }
}
