using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// Helpers shared by the whole game: money and research points, UI refresh, sounds, formatting,
/// and the reset of the static state for a new game.
/// </summary>
public static class GameManagerClasses
{
    /// <summary>
    /// True while a building ghost is being placed, so taps do not open building panels.
    /// </summary>
    public static bool IsPlacingObject;

    public static IEnumerator WaitThenDo(float seconds, Action action)
    {
        yield return new WaitForSeconds(seconds);
        action();
    }

    public static bool IsEqualOrSubClass(object obj, Type type)
    {
        return type.IsInstanceOfType(obj);
    }

    /// <summary>
    /// Thousands become K, millions M, billions B; e.g. 950 gives "950", 1520 gives "1.5K".
    /// </summary>
    public static string FormatCurrency(float value)
    {
        string[] suffixes = { "", "K", "M", "B", "T" };
        int i = 0;
        while (Math.Abs(value) >= 999.95f && i < suffixes.Length - 1)
        {
            value /= 1000f;
            i++;
        }
        return value.ToString("0.#", CultureInfo.InvariantCulture) + suffixes[i];
    }

    /// <summary>
    /// The two largest units only; e.g. "1h 05m", "4m 09s", "37s".
    /// </summary>
    public static string FormatTime(TimeSpan time)
    {
        if (time.TotalHours >= 1)
            return (int)time.TotalHours + "h " + time.Minutes.ToString("00") + "m";
        if (time.TotalMinutes >= 1)
            return time.Minutes + "m " + time.Seconds.ToString("00") + "s";
        return time.Seconds + "s";
    }

    public static Color LerpColor(Color a, Color b, float t)
    {
        return new Color(Mathf.Lerp(a.r, b.r, t), Mathf.Lerp(a.g, b.g, t), Mathf.Lerp(a.b, b.b, t), Mathf.Lerp(a.a, b.a, t));
    }

    public static void AddMoney(float value)
    {
        GameManager.Money += value;
    }

    public static void RemoveMoney(float value)
    {
        GameManager.Money -= value;
    }

    public static void AddResearchPoints(float value)
    {
        GameManager.Research += value;
    }

    public static void RemoveResearchPoints(float value)
    {
        GameManager.Research -= value;
    }

    /// <summary>
    /// Asks every menu, hidden ones included, to rebuild its items (names, prices, locks) on its
    /// next frames shown.
    /// </summary>
    public static void UpdateUI_Data()
    {
        foreach (SO_UI_Root root in Resources.FindObjectsOfTypeAll<SO_UI_Root>())
            root.UpdateAllItems();
    }

    /// <summary>
    /// Shows or hides the red footprints that mark where buildings stand.
    /// </summary>
    public static void ActiveRedMesh(bool active)
    {
        foreach (AdjustRedMesh redMesh in UnityEngine.Object.FindObjectsOfType<AdjustRedMesh>())
            redMesh.GetComponent<Renderer>().enabled = active;
    }

    /// <summary>
    /// Clears the auto-repair flags that the loaded build assets keep at runtime; the save
    /// sets them again. Technologies are left as they are.
    /// </summary>
    public static void CleanUpBuildFiles()
    {
        foreach (SO_Build item in Resources.FindObjectsOfTypeAll<SO_Build>())
            item.SetAutoRepair(false);
    }

    /// <summary>
    /// Unlocks auto-repair for a building type and switches it on in the buildings of that type
    /// already placed.
    /// </summary>
    public static void EnableAutoRepair(SO_Base build)
    {
        ((SO_Build)build).SetAutoRepair(true);
        foreach (PObject_Base building in GameManager.GameBuildings)
            if (building.build == build && building is GenericEnergyTechnology)
                ((GenericEnergyTechnology)building).EnableAutoRepair(true);
    }

    /// <summary>
    /// The upgrade level of the energy type and the output it adds, e.g. level 2 of 25% upgrades
    /// adds 56%.
    /// </summary>
    public static string GenerateCapacityDescription(GameManager.EnergyType type)
    {
        GameManager.Technology technology = GameManager.technologies[(int)type];
        int level = technology.GetUpgradeLevel();
        int bonus = (int)Math.Round((Math.Pow(technology.GetPercentage(), level) - 1) * 100);

        if (GameManager.language == SystemLanguage.Portuguese)
            return "Melhoria atual: nível " + level + " (+" + bonus + "%).";
        else if (GameManager.language == SystemLanguage.Spanish)
            return "Mejora actual: nivel " + level + " (+" + bonus + "%).";
        return "Current upgrade: level " + level + " (+" + bonus + "%).";
    }

    public static void PlayButtonSound()
    {
        PlaySound(game => game.buttonSound);
    }

    public static void PlayBuildingSound()
    {
        PlaySound(game => game.buildingSound);
    }

    public static void PlayLevelUpSound()
    {
        PlaySound(game => game.levelUpSound);
    }

    public static void PlayMoneySound()
    {
        PlaySound(game => game.moneySound);
    }

    static void PlaySound(Func<GameManager, AudioClip> clip)
    {
        GameManager game = UnityEngine.Object.FindObjectOfType<GameManager>();
        if (game == null)
            return;
        AudioSource source = game.GetComponent<AudioSource>();
        source.clip = clip(game);
        source.Play();
    }

    /// <summary>
    /// Puts the static state back to a new game, for a restart without leaving the app.
    /// </summary>
    public static void ResetStaticVar()
    {
        RockTreeData.RestartStaticVars();
        RockTreeData.rockTreeData = new RockTreeData.TreeData(1f);
        RockTreeData.rockTreeData2 = new RockTreeData.TreeData(20f);
        Porto.RestartStaticVars();
        Navio.RestartStaticVars();
        GenericEnergyTechnology.cableID = 0;
        LoadGame.LoadingGame = true;
        SaveGameManager.SafeToSaveGame = false;
        CameraTouchControl.forceNoMovement = false;

        GameManager.CurrentMapIndex = -1;
        GameManager.GameBuildings = new List<PObject_Base>();
        GameManager.Money = 20000f;
        GameManager.Research = 0f;
        GameManager.Level = 0;
        GameManager.hasHeliport = false;
        GameManager.loadGame = null;
        GameManager.technologies = Enum.GetValues(typeof(GameManager.EnergyType)).Cast<GameManager.EnergyType>().Select(t => new GameManager.Technology(1f, 1f, 0)).ToArray();
        IsPlacingObject = false;
    }
}
