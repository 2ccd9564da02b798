/*
 * Defines a buildable asset whose hover description adds a localized sentence about its per-second
 * output, built from the production rate for its energy type and level, plus a capacity note.
 * Entries without a prefab (other than electric centrals) and entries with no energy type fall
 * back to the base text. AutoRepair is a private field without SerializeField, so Unity does not
 * save it with the asset; it is read and written through its getter and setter at runtime.
 */
using UnityEngine;

/// <summary>
/// Class used to handle the object that holds all the Scriptable Object_Data information for the UI.
/// </summary>
[CreateAssetMenu(fileName = "New Buildable Item", menuName = "Tycoon/Building")]
public class SO_Build : SO_Base
{
	public GameManager.EnergyType EnergyType; // DROPDOWN LIST EDITOR
	public GameManager.BuildLevel Level;              // DROPDOWN LIST EDITOR
	public GameObject Prefab;
	public bool map2 = true;
    public bool map1 = true;
    bool AutoRepair;

    /// <summary>
    /// Retrieves the desciption to show in the HUD menu when hovering over it.
    /// </summary>
    public override string GetDescription()
	{
		// A null Prefab marks an upgrade-style entry. The ElectricCentral exception lets a central
		// without a prefab still get its sales text.
		if(Prefab == null && EnergyType != GameManager.EnergyType.ElectricCentral) //Verify if it's an upgrade and not a building
            return base.GetDescription();

        if (EnergyType == GameManager.EnergyType.None)
            return base.GetDescription();

        string extraText = " ";
		// Plural suffix for the unit word, cleared only when the rate is exactly 1. For example,
		// rate 2 gives "unidades" and rate 1 gives "unidade".
		string s = "s";
        // Rich-text tags show the formatted rate in red bold inside the sentence.
        string value = "<color=red><b>"+GameManagerClasses.FormatCurrency(GameManager.GetProductionPerSecond(EnergyType,Level)) + "</b></color>";

		if(GameManager.GetProductionPerSecond(EnergyType, Level) == 1)
			s = string.Empty;

		//Electric Central
		if(EnergyType == GameManager.EnergyType.ElectricCentral) {
            
			// Portuguese and Spanish get their own sentence. Any other system language takes the
			// last branch.
			if(GameManager.language == SystemLanguage.Portuguese)
				extraText += "Vende automaticamente " + value + " unidade" + s + " de energia por segundo. ";
			else if(GameManager.language == SystemLanguage.Spanish)
				extraText += "Vende automáticamente " + value + " unidade" + s + " de energía por segundo. ";
			else extraText += "自动销售 " + value + " 单位" + s + "的能量/秒. ";

			// Returning here means the ElectricCentral test in the next condition is never reached
			// for a central.
			return base.GetDescription() + extraText + GameManagerClasses.GenerateCapacityDescription(EnergyType);
		}
        
		// Transformators describe supported throughput and research centers describe research
		// points per second. Every other type is treated as a producer.
		if(EnergyType == GameManager.EnergyType.Transformator || EnergyType == GameManager.EnergyType.ElectricCentral || EnergyType == GameManager.EnergyType.ResearchCenter)
		{
			//Transformator and Electric Central
			if(EnergyType != GameManager.EnergyType.ResearchCenter)
			{
				if(GameManager.language == SystemLanguage.Portuguese)
					extraText += "Suporta " + value + " unidade" + s + " de energia por segundo. ";
				else if(GameManager.language == SystemLanguage.Spanish)
					extraText += "Soporta " + value + " unidade" + s + " de energía por segundo. ";
				else extraText += "支持 " + value + " 单位" + s + "的能量/秒. ";
			}
			//Research Center
			else
			{
				if(GameManager.language == SystemLanguage.Portuguese)
					extraText += "Produz " + value + " ponto" + s + " de pesquisa por segundo. ";
				else if(GameManager.language == SystemLanguage.Spanish)
					extraText += "Produce " + value + " punto" + s + " de investigación por segundo. ";
				else extraText += "产生" + value + " 研究点" + s + "/秒. ";
			}
		}
		//All other energy producers
		else
		{
			// Wind generators state their output at a wind speed of 50 KM/H. Other producers get
			// the plain sentence.
			if(EnergyType == GameManager.EnergyType.Eolic)
			{
				if(GameManager.language == SystemLanguage.Portuguese)
					extraText += "Produz " + value + " unidade" + s + " de energia por segundo com ventos a 50 KM/H. ";
				else if(GameManager.language == SystemLanguage.Spanish)
					extraText += "Produce " + value + " unidade" + s + " de energía por segundo con vientos a 50 KM/H. ";
				else extraText += "产生 " + value + " 单位" + s + "的能量/秒，风速为 50 KM/H. ";
			}
			else if(GameManager.language == SystemLanguage.Portuguese)
				extraText += "Produz " + value + " unidade" + s + " de energia por segundo. ";
			else if(GameManager.language == SystemLanguage.Spanish)
				extraText += "Produce " + value + " unidade" + s + " de energía por segundo. ";
			else extraText += "产生 " + value + " 单位" + s + "的能量/秒. ";
		}

		// The order is base description, then the rate sentence (which starts with a space), then
		// the capacity text.
		return base.GetDescription() + extraText + GameManagerClasses.GenerateCapacityDescription(EnergyType);
	}

	public override void OnPurchase()
	{ /* Nothing here */}

    /// <summary>
    /// The research menu reads this to skip offering an auto-repair button for buildings that
    /// already have it.
    /// </summary>
    public bool GetAutoRepair()
    {
        return AutoRepair;
    }

    public void SetAutoRepair(bool enabled)
    {
        AutoRepair = enabled;
    }
}
