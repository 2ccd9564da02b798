/*
 * Drives the purchase menu: it spawns one UI entry per configured asset, refreshes their text,
 * price and visibility, and runs the purchase flow. Buying a building opens the confirm window,
 * spawns the prefab disabled and places it at the screen-centre raycast hit.
 * ConfirmCurrentPurchase commits the building once PlaceableObject.Place succeeds, and
 * CancelCurrentPurchase destroys it. Upgrades and research are confirmed immediately.
 * CurrentPurchase holds the index of the item being bought, or -1 when idle, and BuildReference
 * holds the spawned building while it is positioned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class used to handle the objects that are spawned in the menu (Grid Layout Group) that handles the SO_Data.
/// </summary>
public class SO_UI_Root : MonoBehaviour
{
	[Header("Window Info")]
	public int ThisWindowIndex = 0; //Switch window instructs it to switch to that specific panel
	WindowManager windowManager;

	int CurrentPurchase = -1;

	/*Purchasing Window HANDLER*/
	public int ConfirmPurchasePanelIndex = 0;
	public int ConfirmPurchaseBuildingIndex = 1;
	[Header("Purchase Confirm")]
	public GameObject ConfirmPurchaseBuilding, Confirm_Money, Confirm_Research;
	Slider BuildPanel_Slider;
	Image BuildPanel_ItemIcon, BuildPanel_ItemIconOutline;
	Text BuildPanel_WindowTitle;

	[Header("Menu Prefabs")]
	public GameObject BuildingPrefab;
	public GameObject UpgradePrefab, ResearchPrefab;

    [Header("ItemData")]
    public Object[] items; // DROPDOWN LIST EDITOR -- ONLY HOLD THE SO DATAS
	SO_UI_Item[] instances;
	SO_UI_Item[,] multipleInstances;
	GameObject BuildReference;
	PlaceableObject buildPlaceable;
	/// <summary>
	/// Set by UpdateAllItems and consumed in Update, so several requests within one frame start a
	/// single refresh coroutine.
	/// </summary>
	bool UpdateItems;
	public Transform BuildingParent; //Hold reference to where it spawns

	Tutorial tutorial;
	public bool IsPurchasing ()
	{
		return CurrentPurchase != -1;
	}

	/// <summary>
	/// GetComponentInChildren returns the first match, so the title is the first Text under the
	/// panel. The icon and outline are found by the Image names Icon and Outline. The empty catch
	/// leaves these fields null if the panel is missing.
	/// </summary>
	public void LoadConfirmPanel()
	{
		windowManager = FindObjectOfType<WindowManager> ();

		try
		{
			BuildPanel_Slider = ConfirmPurchaseBuilding.GetComponentInChildren<Slider>();
			BuildPanel_WindowTitle = ConfirmPurchaseBuilding.GetComponentInChildren<Text>();

			Image[] childs = ConfirmPurchaseBuilding.GetComponentsInChildren<Image>();
			foreach(Image i in childs){
				if(i.name == "Icon"){
					BuildPanel_ItemIcon = i;
				}
				else if(i.name == "Outline"){
					BuildPanel_ItemIconOutline = i;
				}
			}
		}catch{ }
	}

	void Start()
	{
        LoadConfirmPanel();
        InstantiateItems();
	}

	void Update()
	{
		if(BuildReference != null)
		{
			// The slider is reset to 0 the first time a newly spawned building is seen. After
			// that, the slider value drives the building's rotation each frame.
			if(buildPlaceable == null)
			{
				BuildPanel_Slider.value = 0;
				buildPlaceable = BuildReference.GetComponent<PlaceableObject>();
			}

			try{
				buildPlaceable.Rotation = BuildPanel_Slider.value;
			}
			catch{ }
		}else
			buildPlaceable = null;

		if(UpdateItems)
		{
			StartCoroutine(updateAllSmooth());
			UpdateItems = false;
		}
	}

	public void SetBuildReference(GameObject build)
	{
		BuildReference = build;
	}
	public void ClearBuildReference()
	{
		BuildReference = null;
		buildPlaceable = null;
	}

	/*	Purchasing Building/Upgrades/Research	------	Area Start */
	public void PrepareBuildWindow(SO_Build item)
	{
		// Activates the ancestor four levels up, which EndBuildWindow deactivates again, so both
		// depend on this fixed hierarchy depth.
		transform.parent.parent.parent.parent.gameObject.SetActive(true);

		// Both window flags set here are reverted in EndBuildWindow.
		windowManager.DisableOnClose = false;
		windowManager.Display(ConfirmPurchaseBuildingIndex);
		windowManager.BlockSwitch = true;

		BuildPanel_ItemIcon.sprite = item.Icon;
		// The outline sprite is found by naming convention under Resources/Outline. A missing file
		// makes Resources.Load return null.
		BuildPanel_ItemIconOutline.sprite = Resources.Load<Sprite>("Outline/outline_" + item.Icon.name);
		string title = "建造";
		if(GameManager.language == SystemLanguage.Portuguese){
			title = "Construir";
		}else if(GameManager.language == SystemLanguage.Spanish){
			title = "Construir";
		}
		BuildPanel_WindowTitle.text = title;

		GameManagerClasses.ActiveRedMesh(true);
		try{
			FindObjectOfType<PurchaseField>().enabled = false;
		}catch{}
	}

	public void EndBuildWindow()
	{
		GameManagerClasses.ActiveRedMesh(false);

		try{
			FindObjectOfType<PurchaseField>().enabled = false;
		}catch{}

		windowManager.BlockSwitch = false;
		windowManager.DisableOnClose = true;
		windowManager.CloseAll();

		transform.parent.parent.parent.parent.gameObject.SetActive(false);
	}

	public void PurchaseItem(int index)
	{
		float price = ((SO_Base)items[index]).GetPrice();
		// Affordability is checked against Money for every item type. A visible Locked overlay on
		// the entry also blocks the purchase.
		if(GameManager.Money < price || instances[index].Locked.activeSelf) return;
		CurrentPurchase = index;

		//if it is a Building Menu Item
		if(items[index].GetType() == typeof(SO_Build))
		{
			SO_Build build = (SO_Build)items[index];
			//Open Purchase Window
			PrepareBuildWindow(build);

			//Spawn Building
			BuildReference = Instantiate(build.Prefab, BuildingParent);
            PlaceableObject po = BuildReference.GetComponent<PlaceableObject> ();
			PObject_Base building = BuildReference.GetComponent<PObject_Base>();
			// The building stays disabled until ConfirmCurrentPurchase places it, so its logic
			// does not run while it is being positioned.
			building.enabled = false;

            // Static objects keep their spawn position and skip raycast placement.
            if (po.staticObject){
				po.Placed = false;
				return;
			}

			po.Placed = false;
			po.enabled = true;

			//Place Building        *###  FOR DESKTOP TESTING (So it doesn't push the gizmo away)
			Ray ray = Camera.main.ScreenPointToRay(new Vector3(Screen.width/2, Screen.height/2, 0));
			RaycastHit[] hits = Physics.RaycastAll(ray);
            // Starts at negative infinity so any water hit replaces it. River hits count only for
            // placeOnTerrain objects, while Ocean hits always count.
            Vector3 prevHitMax = Vector3.negativeInfinity;
			bool gotTerrain = false;
			foreach(RaycastHit hit in hits)
			{
				if(hit.transform.CompareTag("Terrain"))
				{
					gotTerrain = true;
					BuildReference.transform.position = hit.point;
				}
                else if(po.placeOnTerrain)  //Set Building River/Terrain (PRIORITY) based on hits
                {
                    if(hit.transform.CompareTag("River"))
                    {
                        if(hit.point.y > prevHitMax.y)
                            prevHitMax = hit.point;
                    }
                }

                if (hit.transform.CompareTag("Ocean"))
                {
                    if (hit.point.y > prevHitMax.y)
                        prevHitMax = hit.point;
                }
            }
			// Without terrain, the highest water hit is used. With terrain, a water hit above the
			// terrain point wins: terrain at y 2 and a river at y 3 put the building on the river.
			if(!gotTerrain)
				BuildReference.transform.position = prevHitMax;
			else if(prevHitMax.y > BuildReference.transform.position.y)
				BuildReference.transform.position = prevHitMax;

			// The tutorial component is looked up once and cached.
			if(tutorial == null)
				tutorial = FindObjectOfType<Tutorial>();
			
			tutorial.StartTutorial(Tutorial.Tutoriais.BuildingPanel, BuildReference.transform);
			return;
		}

		if(items[index].GetType() == typeof(SO_Upgrade))
		{
			SO_Upgrade upgrade = (SO_Upgrade)items[index];
			Confirm_Money.SetActive(true); Confirm_Research.SetActive(false);
			Confirm_Money.GetComponentInChildren<Text>().text = GameManagerClasses.FormatCurrency(upgrade.GetPrice());

			// Non-building items are bought immediately, without waiting for placement.
			ConfirmCurrentPurchase();
		}
		else
		{
			// Any entry that is neither SO_Build nor SO_Upgrade is cast to SO_Research here.
			SO_Research research = (SO_Research)items[index];
			Confirm_Money.SetActive(false); Confirm_Research.SetActive(true);
			Confirm_Research.GetComponentInChildren<Text>().text = GameManagerClasses.FormatCurrency(research.GetPrice());

			ConfirmCurrentPurchase();
		}
	}

	//Purchases the item being asked for purchase
	public void ConfirmCurrentPurchase()
	{
		if(CurrentPurchase != -1)
		{
			//Build placing
			if(BuildReference != null)
			{
				// Place() decides whether the spot is accepted. On false nothing is charged, and
				// the building stays in place for further adjustment.
				if(BuildReference.GetComponent<PlaceableObject>().Place())
				{
					BuildReference.GetComponentInChildren<AdjustRedMesh>().DeformMesh();
					PObject_Base building = BuildReference.GetComponent<PObject_Base>();
					building.enabled = true;
					GameManager.GameBuildings.Add(building);
					// Money is charged only after a successful placement. The reference is then
					// cleared before cancelling, so CancelCurrentPurchase does not destroy the
					// placed building.
					GameManagerClasses.RemoveMoney(((SO_Build)items[CurrentPurchase]).GetPrice());
                    if (GameManagerClasses.IsEqualOrSubClass(building, typeof(GenericEnergyTechnology)))
                        (building as GenericEnergyTechnology).EnableAutoRepair(true);

                    BuildReference = null;
					CancelCurrentPurchase();
				}
			//If Upgrades or Researches
			}else{ //it was an item that are not Building
				// Harbor entries are matched by asset name. They also upgrade the Porto in the
				// scene, and UpdateItem refreshes that entry's level text.
				if(items[CurrentPurchase].name.Contains("Harbor")){
					FindObjectOfType<Porto>().Upgrade();
					UpdateItem(CurrentPurchase);
				}
				GameManagerClasses.RemoveMoney(((SO_Base)items[CurrentPurchase]).GetPrice());
				((SO_Base)items[CurrentPurchase]).OnPurchase();
				CancelCurrentPurchase();
			}
		}
	}

	public void CancelCurrentPurchase()
	{
		if( CurrentPurchase != -1)
		{
			// Destroys an unplaced building, and closes the build window only for building
			// purchases.
			if(BuildReference != null)
				Destroy(BuildReference);
			if(items[CurrentPurchase].GetType() == typeof(SO_Build))
				EndBuildWindow();

			CameraTouchControl.forceNoMovement = false;
			BuildReference = null;
			CurrentPurchase = -1;
		}
	}

	void InstantiateItems()
	{
		// One UI entry per asset, index-aligned with items, so PurchaseItem(index) and
		// UpdateItem(index) refer to the same asset.
		instances = new SO_UI_Item[items.Length];

		for(int i = 0; i < items.Length; i ++)
		{
			if(items[i].GetType() == typeof(SO_Build))
			{
				instances[i] = Instantiate(BuildingPrefab, transform).GetComponent<SO_UI_Item>();
			}else{
				instances[i] = Instantiate(UpgradePrefab, transform).GetComponent<SO_UI_Item>();
			}

			UpdateItem(i);
		}
	}

	public void UpdateAllItems()
	{
		UpdateItems = true;
	}

	/// <summary>
	/// Refreshes one entry per frame to spread the work across frames.
	/// </summary>
	IEnumerator updateAllSmooth()
	{
		for(int i = 0; i < instances.Length; i++)
		{
			UpdateItem(i);
			yield return null;
		}
	}

	void UpdateItem(int index)
	{
		SO_Base item = (SO_Base)items[index];
		
		bool hideItem = false;

		if(item.GetType() == typeof(SO_Build))
		{
			//Hide Item if not selected country
			if(GameManager.CurrentMapIndex == 1)
				hideItem = !(item as SO_Build).map1;
			else
				hideItem = !(item as SO_Build).map2;
		}

		// Items above the current level are hidden regardless of the map flags.
		hideItem = (item.UnlockLevel > GameManager.Level) || hideItem;

		//if IN 2 GAME MODE OR HAS HELIPORT HIDE FOR SHOW DELIVERY
		if(GameManager.hasHeliport || GameManager.CurrentMapIndex == 2){
			// Heliport entries are hidden once a heliport exists or on map 2.
			if(item.name.Contains("Heliporto"))
				hideItem = true;
		}

		instances[index].index = index;
		// Harbor entries are hidden when no Porto exists, when it is at level 3, or when it can't
		// upgrade now. Their description ends with the next level clamped to 1..3: Porto level 1
		// shows 2, and no Porto shows 1.
		if(items[index].name.Contains("Harbor")){
			Porto p = FindObjectOfType<Porto>();
			if(p == null) 
				hideItem = true;
			else if(p.GetLevel() == 3 || !p.CanUpgradeNow()){
				hideItem = true;
			}
			instances[index].UpdateUi(item.GetName(), (item.GetDescription() + (Mathf.Clamp((p != null ? p.GetLevel() : 0) + 1, 1, 3)) + "."), item.GetPrice(), item.Icon, hideItem);
		}else{
			instances[index].UpdateUi(item.GetName(), item.GetDescription(), item.GetPrice(), item.Icon, hideItem);
		}
	}
}
