using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The game's global state (map, buildings, money, research, level, technologies) and its clock:
/// once every game second it runs the energy network and the research centers, and every frame
/// the harbour. One lives in the boot scene; it also hosts coroutines that must outlive the
/// objects that start them.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Stored as ints in the build assets and used as the index of technologies, which the save
    /// keeps in this order: new values go at the end.
    /// </summary>
    public enum EnergyType { None, ElectricCentral, Transformator, ResearchCenter, Eolic, Solar, Furnace, Nuclear, WaterWheel, Dam }

    /// <summary>
    /// Stored as ints in the build assets.
    /// </summary>
    public enum BuildLevel { Small, Medium, Big }

    public enum Currency { Money, Research }

    /// <summary>
    /// A value that grows by a percentage. Trees and rocks use GetTreeProduction (base times the
    /// percentage). Energy upgrades set the percentage of the last upgrade bought and count the
    /// upgrades; the output multiplier is the percentage to the power of the upgrade level, so each
    /// upgrade adds its percentage on top of the current output and only these two are saved.
    /// </summary>
    public class Technology
    {
        float baseValue;
        float percentage;
        int upgradeLevel;

        public Technology(float baseValue, float percentage, int level)
        {
            this.baseValue = baseValue;
            this.percentage = percentage;
            upgradeLevel = level;
        }

        public float GetTreeProduction()
        {
            return baseValue * percentage;
        }

        public void IncreasePercentage(float value)
        {
            percentage += value;
        }

        public float GetPercentage()
        {
            return percentage;
        }

        public void SetPercentage(float value)
        {
            percentage = value;
        }

        public int GetUpgradeLevel()
        {
            return upgradeLevel;
        }

        public void SetUpgradeLevel(int level)
        {
            upgradeLevel = level;
        }

        public void Upgrade()
        {
            upgradeLevel++;
        }
    }

    public static SystemLanguage language = SystemLanguage.English;

    /// <summary>
    /// -1 until the first load: LoadGame boots the game when it finds -1. Maps are scenes 1 and 2.
    /// </summary>
    public static int CurrentMapIndex = -1;

    /// <summary>
    /// Every placed building of both maps; the save refers to them by position in this list.
    /// </summary>
    public static List<PObject_Base> GameBuildings = new List<PObject_Base>();

    /// <summary>
    /// Starts above the 18000 under which CheckGameOver looks for a game over.
    /// </summary>
    public static float Money = 20000f;
    public static float Research = 0f;
    public static int Level = 0;
    public static bool hasHeliport = false;
    public static LoadGame loadGame;
    public static Technology[] technologies = Enum.GetValues(typeof(EnergyType)).Cast<EnergyType>().Select(t => new Technology(1f, 1f, 0)).ToArray();

    /// <summary>
    /// Per second, by [EnergyType, BuildLevel]: energy made by producers, energy a transformer
    /// passes on, energy a central sells, research points of a research center. Eolic is at a
    /// 50 km/h wind, the nuclear plant per unit of fuel, the dam per water wheel.
    /// </summary>
    static readonly float[,] production = {
        //  Small  Medium   Big
        {      0,      0,     0 }, // None
        {   2000,   2000,  2000 }, // ElectricCentral
        {     40,    120,   400 }, // Transformator
        {      1,      2,     5 }, // ResearchCenter
        {      3,      8,    20 }, // Eolic
        {      2,      5,    12 }, // Solar
        {      6,     15,    40 }, // Furnace
        {      4,     10,    25 }, // Nuclear
        {      2,      6,    15 }, // WaterWheel
        {      8,     20,    50 }, // Dam
    };

    /// <summary>
    /// Health lost per second by BuildLevel, before the overload factor of DealDamage.
    /// </summary>
    static readonly float[] damage = { 0.25f, 0.2f, 0.15f };

    /// <summary>
    /// The building catalogue; the save stores buildings by their index in its items.
    /// </summary>
    public SO_UI_Root souiRoot;

    public AudioClip buttonSound, buildingSound, levelUpSound, moneySound;

    float tickTime;

    /// <summary>
    /// The language chosen in the options, else the system's, once at launch before the first scene
    /// loads: the boot's loading text and the plots' labels (Awake) read it before the options window
    /// takes it in Start.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void TakeLanguage()
    {
        language = (SystemLanguage)PlayerPrefs.GetInt("Language", (int)Application.systemLanguage);
    }

    public static float GetProductionPerSecond(EnergyType type, BuildLevel level)
    {
        Technology technology = technologies[(int)type];
        return production[(int)type, (int)level] * (float)Math.Pow(technology.GetPercentage(), technology.GetUpgradeLevel());
    }

    public static float GetDamagePerSecond(BuildLevel level)
    {
        return damage[(int)level];
    }

    void Update()
    {
        Porto.HarborStaticUpdate();

        tickTime += Time.deltaTime;
        while (tickTime >= 1f)
        {
            tickTime -= 1f;
            Tick();
        }
    }

    /// <summary>
    /// Producers send first, then transformers pass energy on in list order, then the centrals
    /// sell: energy through a single transformer is sold in the second it was made.
    /// </summary>
    void Tick()
    {
        PObject_Base[] buildings = GameBuildings.ToArray();

        foreach (PObject_Base building in buildings)
            if (building is GenericEnergyProducer)
                ((GenericEnergyProducer)building).ProduceEnergy();

        foreach (PObject_Base building in buildings)
            if (building is GenericEnergyTechnology && !(building is GenericEnergyProducer))
                ((GenericEnergyTechnology)building).SendEnergy();

        foreach (PObject_Base building in buildings)
        {
            if (building is ElectricCentral)
                ((ElectricCentral)building).SellEnergy();
            else if (building is GenericResearch)
                ((GenericResearch)building).Research();
        }
    }

    public void SaveGame()
    {
        SaveGameManager.SaveGame(souiRoot.items);
    }

    void OnApplicationQuit()
    {
        SaveGame();
    }

    void OnApplicationPause(bool pause)
    {
        if (pause)
            SaveGame();
    }
}
