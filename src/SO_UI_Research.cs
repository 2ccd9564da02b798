/*
 * Builds a research menu from a list of buildings. For each building it spawns an unlock button
 * when the building's UnlockLevel is above the current game level, and an auto-repair button when
 * its prefab is an energy technology that is not yet auto-repairing. Prices grow fourfold per list
 * position, and repair costs half of the matching unlock price. Button text is localized once
 * before the buttons are made, and OnEnable refreshes lock states whenever the menu is shown again
 * or an unlock succeeds.
 */
using UnityEngine;
using UnityEngine.UI;

public class SO_UI_Research : MonoBehaviour
{
	public SO_Build[] buildings;
	public GameObject prefab;

	SO_UI_Item[] items;
	SO_UI_Item[] repairItems;

	string unlockName, repairName, desc;
	int unlockBasePrice = 200;

	void Start()
	{
		CreateButtons();
	}

	void Update()
	{
		
	}

	private void OnEnable()
	{
		// Returns until CreateButtons has filled the arrays. Entries stay null for buildings that
		// got no button, so each one is checked.
		if(items == null)
			return;
		
		for(int i = 0; i < buildings.Length; i++)
		{
			if(items[i] != null)
				items[i].UpdateUi(buildings[i].GetName(), unlockName +" " + buildings[i].GetName() + ".", (buildings[i].UnlockLevel-1 > GameManager.Level));

            if (repairItems[i] != null)
                repairItems[i].UpdateUi(repairName, (desc + buildings[i].GetName() + "."), (GameManager.Level < buildings[i].UnlockLevel));
		}
	}
    
    void Translation()
	{
		unlockName = "解锁";
		if(GameManager.language == SystemLanguage.Portuguese){
			unlockName = "Desbloquear";
		}
		else if(GameManager.language == SystemLanguage.Spanish){
			unlockName = "Desbloquear";
		}

		repairName = "自动修理";
		desc = "自动修理";
		if(GameManager.language == SystemLanguage.Portuguese){
			repairName = "Auto Reparo";
			desc = "Reparo automático de ";
		}
		else if(GameManager.language == SystemLanguage.Spanish){
			repairName = "Auto Reparación";
			desc = "Reparación automática de ";
		}
	}

	void CreateButtons()
	{
		items = new SO_UI_Item[buildings.Length];
		repairItems = new SO_UI_Item[buildings.Length];

		Translation();
		float basePrice = 20f;
		for(int i = 0; i < buildings.Length; i++)
		{
			// Price compounds by list position, not by level: the first building costs 80, the
			// second 320 and the third 1280.
			float price = basePrice * 4;
			basePrice = price;
			// A per-iteration copy of i, so each lambda targets its own building. price is also
			// declared inside the loop, so each button keeps its own cost.
			int index = i;
			//Unlock Buildings
			if(buildings[i].UnlockLevel > GameManager.Level)
			{
				items[i] =  Instantiate(prefab, transform).GetComponent<SO_UI_Item>();
				items[i].button.onClick.AddListener(() => {
					if(GameManager.Research < price || buildings[index].UnlockLevel-1 > GameManager.Level){
						Debug.Log("Price: "+price);
						return;
					}

					// Level rises by one before OnEnable, so every button's lock state is
					// re-evaluated against the new level.
					GameManager.Level++;
					OnEnable();
					GameManagerClasses.RemoveResearchPoints(price);
					items[index].gameObject.SetActive(false);
					GameManagerClasses.UpdateUI_Data();
					GameManagerClasses.PlayLevelUpSound();
				});
				items[i].UpdateUi(buildings[i].GetName(), unlockName + " " + buildings[i].GetName() + ".", price, buildings[i].Icon, (buildings[i].UnlockLevel-1 > GameManager.Level));
				}

				//Research
				if(GameManagerClasses.IsEqualOrSubClass(buildings[i].Prefab.GetComponent<PObject_Base>(), typeof(GenericEnergyTechnology))){
                    // Buildings already auto-repairing get no repair button. The continue only
                    // skips the repair part, because the unlock button was already handled above.
                    if (buildings[i].GetAutoRepair())
                        continue;
					
					repairItems[i] =  Instantiate(prefab, transform).GetComponent<SO_UI_Item>();
					repairItems[i].button.onClick.AddListener(() => {
						// Repair costs half the unlock price, for example 40 for the first
						// building.
						if(GameManager.Research < price/2f || GameManager.Level < buildings[index].UnlockLevel)	return;
						
						GameManagerClasses.PlayLevelUpSound();
						Debug.Log("Building: "+buildings[index]);

                        GameManagerClasses.EnableAutoRepair(buildings[index]);

						GameManagerClasses.RemoveResearchPoints(price/2f);
						repairItems[index].gameObject.SetActive(false);
					});
					repairItems[i].UpdateUi(repairName, (desc + buildings[i].GetName() + "."), price/2f, buildings[i].Icon, (GameManager.Level < buildings[index].UnlockLevel));
				}
		}
	}
}
