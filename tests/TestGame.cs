using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandIn;

// The game as a new process boots it on its own scenes: the engine reset (a given data folder is kept as it is,
// else an emptied one is used), the game's statics back to a new game, the tutorials marked as the test asks,
// the boot scene loaded and, with Boot, run until the loading overlay is gone.
static class TestGame
{
    public static void NewProcess(string dataPath = null, SystemLanguage language = SystemLanguage.English, int basicTutorial = 1)
    {
        EngineHost.Reset(dataPath);
        EngineHost.SystemLanguage = language;
        GameManagerClasses.ResetStaticVar();
        PlayerPrefs.SetInt("BasicTutorial", basicTutorial);
        PlayerPrefs.SetInt("Tutorial_BuildingPanel", 1);
        PlayerPrefs.SetInt("Tutorial_ObjectPanel", 1);
        GameScenes.Register();
        SceneManager.LoadScene(0);
    }

    // The build menu shown and refreshed at the given level, with the given money to spend.
    public static SO_UI_Root OpenBuildMenu(int level, float money)
    {
        GameManager.Level = level;
        GameManager.Money = money;
        Object.FindObjectOfType<WindowManager>().Display(0);
        GameManagerClasses.UpdateUI_Data();
        EngineHost.Run(1);
        return Object.FindObjectOfType<GameManager>().souiRoot;
    }

    public static void Boot(string dataPath = null, SystemLanguage language = SystemLanguage.English, int basicTutorial = 1)
    {
        NewProcess(dataPath, language, basicTutorial);
        EngineHost.Run(GameScenes.BootSeconds);
    }
}
