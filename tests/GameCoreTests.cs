using UnityEngine;
using UnityStandIn;
using Xunit;
using EnergyType = GameManager.EnergyType;
using BuildLevel = GameManager.BuildLevel;

// GameManager's tick and technologies, through the game's own classes.
public class GameCoreTests
{
    static T Building<T>(EnergyType type, BuildLevel level, int inputs, int outputs) where T : GenericEnergyTechnology
    {
        SO_Build build = ScriptableObject.CreateInstance<SO_Build>();
        build.EnergyType = type;
        build.Level = level;
        T tech = new GameObject(type.ToString()).AddComponent<T>();
        tech.build = build;
        tech.InputCableConnector = new Transform[inputs];
        tech.OutputCableConnector = new Transform[outputs];
        for (int i = 0; i < inputs; i++) tech.InputCableConnector[i] = new GameObject("Input").transform;
        for (int i = 0; i < outputs; i++) tech.OutputCableConnector[i] = new GameObject("Output").transform;
        GameManager.GameBuildings.Add(tech);
        return tech;
    }

    // As TapOnObject.handleConnectionTap lays a cable from a free output of one building to a free input of the next.
    static void Cable(GenericEnergyTechnology from, GenericEnergyTechnology to, GameObject plug, MonoBehaviour host)
    {
        GameObject wire = GenericEnergyTechnology.ConnectCable(to.GetAvaliableInput(), from.GetAvaliableOutput(), plug, null, host);
        from.ConnectInputToOutput(to, wire);
        to.ConnectOutputToInput(from, wire);
    }

    [Fact]
    public void Tick_sells_the_producers_table_output_through_transformer_and_central()
    {
        EngineHost.Reset();
        GameManagerClasses.ResetStaticVar();
        GameManager manager = new GameObject("GameManager").AddComponent<GameManager>();
        GenericEnergyProducer producer = Building<GenericEnergyProducer>(EnergyType.Solar, BuildLevel.Big, 0, 1);
        GenericEnergyTechnology transformer = Building<GenericEnergyTechnology>(EnergyType.Transformator, BuildLevel.Medium, 1, 1);
        ElectricCentral central = Building<ElectricCentral>(EnergyType.ElectricCentral, BuildLevel.Big, 1, 0);
        GameObject plug = EngineHost.NewPrefab("Plug");
        new GameObject("Tip").transform.SetParent(plug.transform);
        EngineHost.Step();
        Cable(producer, transformer, plug, manager);
        Cable(transformer, central, plug, manager);

        EngineHost.Run(5, 0.25f);

        float perSecond = GameManager.GetProductionPerSecond(EnergyType.Solar, BuildLevel.Big);
        Assert.True(perSecond > 0);
        Assert.Equal(20000f + 5 * (int)perSecond, GameManager.Money);
        Assert.Equal(5 * perSecond, central.GetTotalEnergySold());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Upgraded_production_comes_back_from_the_saved_technology_block()
    {
        TestGame.Boot();
        float baseOutput = GameManager.GetProductionPerSecond(EnergyType.Eolic, BuildLevel.Medium);
        SO_Upgrade upgrade = ScriptableObject.CreateInstance<SO_Upgrade>();
        upgrade.Upgrade = EnergyType.Eolic;
        upgrade.Percentage = 25;
        upgrade.OnPurchase();
        Assert.Equal(baseOutput * 1.25f, GameManager.GetProductionPerSecond(EnergyType.Eolic, BuildLevel.Medium), 3);
        upgrade.OnPurchase();
        float upgraded = GameManager.GetProductionPerSecond(EnergyType.Eolic, BuildLevel.Medium);
        Assert.Equal(baseOutput * 1.25f * 1.25f, upgraded, 3);

        // Saved by the game and read back by a new boot of the same data folder.
        UnityEngine.Object.FindObjectOfType<GameManager>().SaveGame();
        TestGame.Boot(Application.persistentDataPath);
        Assert.Equal(2, GameManager.technologies[(int)EnergyType.Eolic].GetUpgradeLevel());
        Assert.Equal(upgraded, GameManager.GetProductionPerSecond(EnergyType.Eolic, BuildLevel.Medium));
    }
}
