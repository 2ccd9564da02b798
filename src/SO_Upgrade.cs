/*
 * Upgrade asset that, when bought, sets the named energy technology's multiplier from its
 * percentage and advances that technology's upgrade level. Its price doubles for each upgrade
 * level already reached.
 */
using UnityEngine;

/// <summary>
/// Class used to handle the object that holds all the Scriptable Object_Data information for the UI.
/// </summary>
[CreateAssetMenu(fileName = "New Upgrade Item", menuName = "Tycoon/Upgrade")]
public class SO_Upgrade : SO_Base
{
	[Header("Upgrade")]
	public GameManager.EnergyType Upgrade;
	[Range(0,100)]
	public int Percentage = 0;

	public override string GetDescription()
	{
		if(Upgrade == GameManager.EnergyType.None)
			return base.GetDescription();

		return base.GetDescription() + " " + GameManagerClasses.GenerateCapacityDescription(Upgrade);
	}

	public override void OnPurchase()
	{
		//Energy Upgrade
		if(Upgrade == GameManager.EnergyType.None)
		{
			GameManagerClasses.UpdateUI_Data();
			return;
		}
		else
		{
			// Percentage 25 becomes a factor of 1.25 passed to SetPercentage.
			float increasePercentage = Percentage / 100.0f;
			GameManager.technologies[(int)Upgrade].SetPercentage(increasePercentage + 1.0f);
			GameManager.technologies[(int)Upgrade].Upgrade();
			GameManagerClasses.UpdateUI_Data();
		}
	}

	public override float GetPrice()
	{
		// A base price of 100 at upgrade level 3 costs 800.
		int level = GameManager.technologies[(int)Upgrade].GetUpgradeLevel();
		float price = this.price;
		for(int i = 0; i < level; i++)
			price *= 2;

		return price;
	}
}
