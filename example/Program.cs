// The start: does the engine's part and boots the game. It registers the game's scenes, loads the boot scene
// (whose LoadGame boots the game), runs the engine for the game seconds given on the command line (30 by
// default), then quits, so that the game saves. The engine's log is echoed as it goes, with a line each game
// second of what the screen would show; a short summary ends the run.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandIn;

public static class Program
{
    public static int Main(string[] args)
    {
        float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 30f;

        EngineHost.EchoLog = true;
        GameScenes.Register();
        SceneManager.LoadScene(0);
        LoadGame overlay = null;
        for (float t = 0; t < seconds; t++)
        {
            EngineHost.Run(Math.Min(1f, seconds - t));
            if (overlay == null) overlay = UnityEngine.Object.FindObjectOfType<LoadGame>();
            Console.WriteLine(Status(Time.time, overlay));
        }
        EngineHost.Quit();

        string save = Path.Combine(Application.persistentDataPath, "savegame.data");
        int errors = EngineHost.Log.FindAll(line => line.StartsWith("Error: ") || line.StartsWith("Exception: ")).Count;
        Console.WriteLine("Quit. Save file " + save + (File.Exists(save) ? ": " + new FileInfo(save).Length + " bytes" : ": not written"));
        Console.WriteLine("Log: " + EngineHost.Log.Count + " lines, " + errors + " errors or exceptions");
        return errors == 0 ? 0 : 1;
    }

    static string Status(float time, LoadGame overlay)
    {
        string scenes = "";
        for (int i = 0; i < SceneManager.sceneCount; i++) scenes += (i > 0 ? "," : "") + SceneManager.GetSceneAt(i).buildIndex;
        string line = "[" + time.ToString("0.0", CultureInfo.InvariantCulture) + "s] scenes " + scenes + " | ";
        if (overlay != null && overlay.gameObject.activeInHierarchy)
            line += "loading \"" + overlay.loadingText.text + "\" bar " + overlay.progressBar.value.ToString("0.00", CultureInfo.InvariantCulture)
                + " alpha " + overlay.GetComponent<CanvasGroup>().alpha.ToString("0.00", CultureInfo.InvariantCulture);
        else
        {
            DayManager day = UnityEngine.Object.FindObjectOfType<DayManager>();
            line += "map " + GameManager.CurrentMapIndex + ", day " + day?.dia + " " + day?._DisplayHorario.text
                + ", money " + GameManager.Money + ", research " + GameManager.Research + ", level " + GameManager.Level
                + ", buildings " + GameManager.GameBuildings.Count;
        }
        return line + (LoadGame.LoadingGame ? "" : " | LoadingGame false, SafeToSaveGame " + SaveGameManager.SafeToSaveGame);
    }
}
