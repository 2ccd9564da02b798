using UnityEngine;

/// <summary>
/// Class used to handle the object that holds all the Scriptable Object_Data information for the UI.
/// </summary>
[CreateAssetMenu(fileName = "New Research Item", menuName = "Tycoon/Research")]
public class SO_Research : SO_Base
{
	public enum ResearchReward { IncrementLevel, AutoRepair};
	public ResearchReward RewardType = ResearchReward.IncrementLevel;
	public SO_Base RewardBuild;

	public override void OnPurchase()
	{
		// Raising the level changes which menu items are unlocked, so the UI is refreshed right
		// after.
		if(RewardType == ResearchReward.IncrementLevel)
		{
			GameManager.Level++;
			GameManagerClasses.UpdateUI_Data();
		}
        else if (RewardType == ResearchReward.AutoRepair)
        {
            // Unlike the level reward, this branch does not refresh the UI.
            GameManagerClasses.EnableAutoRepair(RewardBuild);
        }
    }

}
