/*
 * Fills a detail panel for the building held in instance, which must be assigned before the object
 * is enabled. OnEnable sets the shared title, icon and description fields, chooses which tab
 * windows the top menu shows and initializes the child windows that match the instance's type.
 * HomeItems picks which home buttons appear and wires their actions, such as buying water wheels,
 * travelling, destroying, moving with a placement copy, repairing and selling energy.
 * RefreshHomeWindowButtons rewrites the labels and prices of those buttons, and Update calls it
 * about once a second for wind and electric-central types. Awake caches the TapOnObject that
 * closes this UI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIPanelItem : MonoBehaviour
{
    /// <summary>
    /// Read by OnEnable and by every button closure, so it must be set before enabling.
    /// </summary>
    [HideInInspector]
    public PObject_Base instance;
    /// <summary>
    /// Each element of these arrays receives the same value, which lets several views show the same
    /// information.
    /// </summary>
    public Image[] itemOutlineIcon, itemIcon;
    public Text[] itemTitle, itemDescription;
    public SO_UI_Root BuildUiScript;
    public Transform windowContainer;
    TopWindowMenu topMenu;
    InputOutputWindow[] inputOutputWindows;
    float updateTime = 0f;

    /// <summary>
    /// Per-tab visibility flags passed to the top menu. ActivateWindows writes indices 1 to 7, so
    /// the array must hold at least 8 entries.
    /// </summary>
    public bool[] ActiveWindows;
    UIHomeWindow homeWindow;
    TapOnObject tapOnObject;


    void Update()
    {
        if (GameManagerClasses.IsEqualOrSubClass(instance, typeof(ElectricCentral)) || instance.GetType() == typeof(EolicTechnology))
        {
            // When the timer reaches 1 s it resets to 0 and drops the overshoot, so each period
            // runs slightly longer than a second.
            if (updateTime >= 1f)
            {
                updateTime = 0f;
                RefreshData();
            }
            else updateTime += Time.deltaTime;
        }
    }

    public void RefreshData()
    {
        RefreshHomeWindowButtons();
    }

    void Awake()
    {
        tapOnObject = FindObjectOfType<TapOnObject>();
    }

    void OnEnable()
    {
        BasicDisplayInfo();
        ActivateWindows();

        // Sits outside the try, so a missing InformationPanel ends OnEnable before the
        // type-specific windows are set up.
        windowContainer.GetComponentInChildren<InformationPanel>().Initialize(instance);

        // Any exception from finding the windows, from HomeItems or from a StartUp call is caught
        // and logged as a warning, and the remaining StartUp calls are skipped. Non-energy
        // instances pass null to StartUp.
        try
        {
            inputOutputWindows = windowContainer.GetComponentsInChildren<InputOutputWindow>();
            HomeItems();
            foreach (InputOutputWindow i in inputOutputWindows) i.StartUp(instance as GenericEnergyTechnology);
        }
        catch { Debug.LogWarning("Sem janelas de INPUT / OUTPUT!!"); }

        // Porto and BarragemTechnology are matched on exact type, unlike the furnace and nuclear
        // checks, which also accept subclasses.
        if (instance.GetType() == typeof(Porto))
        {
            windowContainer.GetComponentInChildren<ShipOrdersWindow>().Initialize((Porto)instance);
            windowContainer.GetComponentInChildren<HarborStorageWindow>().Initialize((Porto)instance);
        }
        if (instance.GetType() == typeof(BarragemTechnology))
        {
            UIBarragem[] barragemWindows = windowContainer.GetComponentsInChildren<UIBarragem>();
            foreach (UIBarragem i in barragemWindows) i.Initialize(instance);
        }

        if (GameManagerClasses.IsEqualOrSubClass(instance, typeof(FurnaceTechnology)))
        {
            windowContainer.GetComponentInChildren<SteamTechWindow>().Initialize(instance);
        }

        if (GameManagerClasses.IsEqualOrSubClass(instance, typeof(NuclearTechnology)))
        {
            windowContainer.GetComponentInChildren<NuclearTechWindow>().Initialize(instance);
        }
    }

    void BasicDisplayInfo()
    {
        // The outline sprite is looked up by icon name; for example, an icon named "mill" loads
        // "Outline/outline_mill". Resources.Load returns null when no such sprite exists.
        Sprite outline = Resources.Load<Sprite>("Outline/outline_" + instance.build.Icon.name);
        for (int i = 0; i < itemOutlineIcon.Length; i++) itemOutlineIcon[i].sprite = outline;
        for (int i = 0; i < itemIcon.Length; i++) itemIcon[i].sprite = instance.build.Icon;
        for (int i = 0; i < itemTitle.Length; i++) itemTitle[i].text = instance.build.GetName();
        for (int i = 0; i < itemDescription.Length; i++) itemDescription[i].text = instance.build.GetDescription();
    }

    void HomeItems()
    {
        // One flag per home button slot; only index 1 is tied by this code to the repair action.
        bool[] itemStates = new bool[7];
        if (instance.GetType() == typeof(EolicTechnology)) itemStates[5] = true;
        if (instance.GetType() == typeof(BarragemTechnology)) itemStates[6] = true;
        // In this chain the first match wins. Porto gets no flags and Heliporto gets 4. Energy
        // technologies other than exact ElectricCentral get 0, 1 and 2, the ElectricCentral family
        // gets 3, and exact RemovableSceneObject gets 2.
        if (instance.GetType() == typeof(Porto)) { }
        else if (instance.GetType() == typeof(Heliporto)) itemStates[4] = true;
        else if (GameManagerClasses.IsEqualOrSubClass(instance, typeof(GenericEnergyTechnology)) && instance.GetType() != typeof(ElectricCentral))
        {
            itemStates[2] = true;
            itemStates[0] = true;
            itemStates[1] = true;
        }
        else if (GameManagerClasses.IsEqualOrSubClass(instance, typeof(ElectricCentral))) itemStates[3] = true;
        else if (instance.GetType() == typeof(RemovableSceneObject)) itemStates[2] = true;

        // These overrides run after the chain and replace whatever it set for these two types.
        if (instance.GetType() == typeof(GenericResearch)) { itemStates[2] = true; itemStates[0] = true; itemStates[1] = false; }
        if (instance.GetType() == typeof(BarragemTechnology)) itemStates[0] = false;
        if (instance.GetType() == typeof(BarragemTechnology)) itemStates[2] = false;

        homeWindow = GetComponentInChildren<UIHomeWindow>();
        homeWindow.Initialize(itemStates, instance);

        if (instance.GetType() == typeof(BarragemTechnology))
        {
            // The label reads as title, then "current/max" wheels, priced at half the build price;
            // a price of 1000 shows 500.
            homeWindow.TryUpdateButtonInfo(UIHomeWindow.Items.AddWaterWheel, homeWindow.GetButtonTitle(UIHomeWindow.Items.AddWaterWheel)
                + " - " + ((BarragemTechnology)instance).GetWaterWheelAmount() + "/" + ((BarragemTechnology)instance).GetMaxWaterWheelAmount(), GameManagerClasses.FormatCurrency(instance.build.GetPrice() / 2f), GameManager.Currency.Money);
            homeWindow.TryUpdateButtonAction(UIHomeWindow.Items.AddWaterWheel, () =>
            {
                GameManagerClasses.PlayButtonSound();
                // Short-circuiting means BuyWaterWheel is only attempted when the money covers the
                // cost. Money is taken only if the purchase succeeds, and the label is then
                // updated.
                if (GameManager.Money >= instance.build.GetPrice() / 2f && ((BarragemTechnology)instance).BuyWaterWheel())
                {
                    GameManagerClasses.RemoveMoney(instance.build.GetPrice() / 2f);
                    homeWindow.TryUpdateButtonInfo(UIHomeWindow.Items.AddWaterWheel, homeWindow.GetButtonTitle(UIHomeWindow.Items.AddWaterWheel)
                        + " - " + ((BarragemTechnology)instance).GetWaterWheelAmount() + "/" + ((BarragemTechnology)instance).GetMaxWaterWheelAmount(), GameManagerClasses.FormatCurrency(instance.build.GetPrice() / 2f), GameManager.Currency.Money);
                }
            });
        }

        if (instance.GetType() == typeof(Porto)) { }
        else if (instance.GetType() == typeof(Heliporto))
        {
            // Captured by the closure, so after the first tap later taps return early; it resets
            // only when HomeItems runs again.
            bool FOI_PORRA_FOI_VIAGEM_PRA_Q = false;
            homeWindow.TryUpdateButtonAction(UIHomeWindow.Items.TravelToOtherMap, () =>
            {
                GameManagerClasses.PlayButtonSound();
                if (FOI_PORRA_FOI_VIAGEM_PRA_Q) return;

                GameManager gm = FindObjectOfType<GameManager>();
                gm.SaveGame();
                FOI_PORRA_FOI_VIAGEM_PRA_Q = true;

                // From map 1 the trip goes to map 2, and from any other map it goes to map 1.
                if (GameManager.CurrentMapIndex == 1) ((Heliporto)instance).IniciaViagem(2);
                else ((Heliporto)instance).IniciaViagem(1);

                tapOnObject.CloseUI();
            });
        }
        else if (instance.GetType() != typeof(ElectricCentral) && !GameManagerClasses.IsEqualOrSubClass(instance, typeof(RemovableSceneObject)))
        {

            //DELETE
            homeWindow.TryUpdateButtonAction(UIHomeWindow.Items.Destroy, () =>
            {
                GameManagerClasses.PlayButtonSound();
                tapOnObject.CloseUI();

                // Removing the instance from the building list first keeps the list free of an
                // object that Destroy will remove at the end of the frame.
                GameManager.GameBuildings.Remove(instance);
                Destroy(instance.gameObject);
            });

            //MOVE
            homeWindow.TryUpdateButtonAction(UIHomeWindow.Items.Move, () =>
            {
                BuildUiScript.ClearBuildReference();
                tapOnObject.CloseUI();
                BuildUiScript.PrepareBuildWindow((SO_Build)instance.build);
                // The OK and cancel buttons are found by name under the WindowManager's fourth
                // child, and the move needs both of them.
                Button[] buttons = FindObjectOfType<WindowManager>().transform.GetChild(3).GetComponentsInChildren<Button>();
                Button cancelBtn = null, okBtn = null;
                for (int i = 0; i < buttons.Length; i++)
                {
                    if (buttons[i].name.Contains("Ok_")) okBtn = buttons[i];
                    else if (buttons[i].name.Contains("Cancel_")) cancelBtn = buttons[i];
                }
                // Keeps the default click events aside, the move using fresh ones, so that both the
                // OK and cancel paths can restore them once the move has ended.
                Button.ButtonClickedEvent[] buttonsDefaultAct = new Button.ButtonClickedEvent[] { okBtn.onClick, cancelBtn.onClick };
                okBtn.onClick = new Button.ButtonClickedEvent();
                cancelBtn.onClick = new Button.ButtonClickedEvent();

                // Disabling the component before Instantiate makes the clone's copy start
                // disabled, so it gets no OnEnable or Update until it is enabled after placement.
                instance.enabled = false;
                GameObject build = Instantiate(instance.gameObject, BuildUiScript.BuildingParent);
                instance.enabled = true;
                PObject_Base po = build.GetComponent<PObject_Base>();
                BuildUiScript.SetBuildReference(build);
                okBtn.onClick.AddListener(() =>
                {
                    GameManagerClasses.PlayButtonSound();
                    // If the original was destroyed while the copy was being placed, the move is
                    // cancelled instead.
                    if (instance == null) { cancelBtn.onClick.Invoke(); return; }

                    if (GameManagerClasses.IsEqualOrSubClass(instance, typeof(GenericEnergyTechnology)))
                    {
                        //if instance is at max damage, cancel movement
                        if (((GenericEnergyTechnology)instance).GetHealth() <= 0 || ((GenericEnergyTechnology)instance).GetHealth() == 999)
                        {
                            cancelBtn.onClick.Invoke();
                            return;
                        }
                    }

                    // If Place returns false, the move listeners stay attached, so the player can
                    // adjust the copy and press OK again.
                    if (build.GetComponent<PlaceableObject>().Place())
                    {
                        // The placed position and rotation are kept aside so the copy stays where
                        // it was placed after it loads the original's saved data.
                        Vector3 pos = po.transform.position;
                        Quaternion rot = po.transform.rotation;
                        // The first matching test decides which cast's GetDataToSave supplies the
                        // data, so the narrower types are tested before the broader ones.
                        if (GameManagerClasses.IsEqualOrSubClass(instance, typeof(NuclearTechnology)))
                            po.LoadSavedData(((NuclearTechnology)instance).GetDataToSave(), 0);
                        else if (GameManagerClasses.IsEqualOrSubClass(instance, typeof(FurnaceTechnology)))
                            po.LoadSavedData(((FurnaceTechnology)instance).GetDataToSave(), 0);
                        else if (GameManagerClasses.IsEqualOrSubClass(instance, typeof(GenericResearch)))
                            po.LoadSavedData(((GenericResearch)instance).GetDataToSave(), 0);
                        else if (GameManagerClasses.IsEqualOrSubClass(instance, typeof(GenericEnergyProducer)))
                            po.LoadSavedData(((GenericEnergyProducer)instance).GetDataToSave(), 0);
                        else if (GameManagerClasses.IsEqualOrSubClass(instance, typeof(GenericEnergyTechnology)))
                            po.LoadSavedData(((GenericEnergyTechnology)instance).GetDataToSave(), 0);
                        else po.LoadSavedData(instance.GetDataToSave(), 0);
                        po.transform.position = pos;
                        po.transform.rotation = rot;
                        if (GameManagerClasses.IsEqualOrSubClass(instance, typeof(WaterWheelTechnology)))
                            ((WaterWheelTechnology)po).ForgetCopiedPlace();
                        build.GetComponentInChildren<AdjustRedMesh>().DeformMesh();
                        // The copy takes the original's place in the building list before it is
                        // enabled and the original is destroyed.
                        GameManager.GameBuildings.Remove(instance);
                        GameManager.GameBuildings.Add(po);
                        po.enabled = true;
                        Destroy(instance.gameObject);

                        // The same teardown as cancel: it closes the build window, frees the
                        // camera and puts back the click events stored before the move.
                        BuildUiScript.EndBuildWindow();
                        BuildUiScript.ClearBuildReference();
                        CameraTouchControl.forceNoMovement = false;
                        okBtn.onClick.RemoveAllListeners();
                        cancelBtn.onClick.RemoveAllListeners();
                        okBtn.onClick = buttonsDefaultAct[0];
                        cancelBtn.onClick = buttonsDefaultAct[1];
                    }
                });
                cancelBtn.onClick.AddListener(() =>
                {
                    GameManagerClasses.PlayButtonSound();
                    Destroy(build);
                    BuildUiScript.EndBuildWindow();
                    BuildUiScript.ClearBuildReference();
                    CameraTouchControl.forceNoMovement = false;
                    okBtn.onClick.RemoveAllListeners();
                    cancelBtn.onClick.RemoveAllListeners();
                    okBtn.onClick = buttonsDefaultAct[0];
                    cancelBtn.onClick = buttonsDefaultAct[1];
                });

                // The copy starts on top of the original, marked unplaced and enabled for
                // dragging, after its listeners are already attached.
                build.transform.position = instance.transform.position;
                build.transform.rotation = instance.transform.rotation;
                PlaceableObject p = build.GetComponent<PlaceableObject>();
                p.Placed = false;
                p.enabled = true;
            });

            //REPAIR
            if (GameManagerClasses.IsEqualOrSubClass(instance, typeof(GenericEnergyTechnology)) && itemStates[1])
            {
                homeWindow.TryUpdateButtonAction(UIHomeWindow.Items.Repair, () =>
                {
                    // Builds with auto repair toggle that mode and refresh the label. Others buy a
                    // 5% repair for 5% of the price; for example, a price of 2000 costs 100.
                    if (((SO_Build)instance.build).GetAutoRepair())
                    {
                        ((GenericEnergyTechnology)instance).EnableAutoRepair(!((GenericEnergyTechnology)instance).IsAutoRepairEnabled());
                        RefreshData();
                    }
                    else
                    {
                        float price = 5f * instance.build.GetPrice() / 100;
                        if (GameManager.Money >= price && ((GenericEnergyTechnology)instance).GetHealth() < 100 && ((GenericEnergyTechnology)instance).Repair(5))
                        {
                            // The cast to int drops the fraction, so a price of 1250 gives 62.5
                            // and charges 62.
                            GameManagerClasses.RemoveMoney((int)price);
                        }
                    }
                });
            }
        }
        else if (GameManagerClasses.IsEqualOrSubClass(instance, typeof(ElectricCentral)))
        {
            //SELL EXTRA ENERGY
            homeWindow.TryUpdateButtonAction(UIHomeWindow.Items.SellElectricity, () =>
            {
                // The money sound plays only when the sale reports success, but the labels refresh
                // either way.
                if (((ElectricCentral)instance).SellAllEnergy()) GameManagerClasses.PlayMoneySound();
                RefreshData();
            });
        }
        else
        {
            // This branch is reached only by the RemovableSceneObject family, which the earlier
            // branches exclude, so the cast holds.
            homeWindow.TryUpdateButtonAction(UIHomeWindow.Items.Destroy, ((RemovableSceneObject)instance).RemoveThis);
        }
        RefreshHomeWindowButtons();
    }

    void RefreshHomeWindowButtons()
    {
        // Unity's null check is true once the instance is destroyed, so a refresh after
        // destruction does nothing.
        if (instance == null) return;

        if (instance.GetType() == typeof(EolicTechnology))
        {
            // The wind speed is rounded to a whole number, so 12.6 shows as "13 KM/H".
            homeWindow.TryUpdateButtonInfo(UIHomeWindow.Items.WindSpeed, homeWindow.GetButtonTitle(UIHomeWindow.Items.WindSpeed),
                (((int)Mathf.Round(WindControl.windSpeed)).ToString() + " KM/H"));
        }
        if (GameManagerClasses.IsEqualOrSubClass(instance, typeof(GenericEnergyTechnology)) && instance.GetType() != typeof(ElectricCentral))
        {
            if (((SO_Build)instance.build).GetAutoRepair())
            {
                string repairTitle = "Auto repair";
                string repairState = (!((GenericEnergyTechnology)instance).IsAutoRepairEnabled()) ? "Disabled" : "Enabled";
                // English is the default text; only Portuguese and Spanish replace it.
                if (GameManager.language == SystemLanguage.Portuguese)
                {
                    repairState = (!((GenericEnergyTechnology)instance).IsAutoRepairEnabled()) ? "Desativado" : "Ativado";
                    repairTitle = "Auto reparo";
                }
                else if (GameManager.language == SystemLanguage.Spanish)
                {
                    repairState = (!((GenericEnergyTechnology)instance).IsAutoRepairEnabled()) ? "Discapacitado" : "Habilitado";
                    repairTitle = "Auto reparación";
                }
                homeWindow.TryUpdateButtonInfo(UIHomeWindow.Items.Repair, repairTitle, repairState);
            }
            else homeWindow.TryUpdateButtonInfo(UIHomeWindow.Items.Repair, homeWindow.GetButtonTitle(UIHomeWindow.Items.Repair) + " 5%", GameManagerClasses.FormatCurrency(5f * (instance.build.price / 100f)), GameManager.Currency.Money);
        }
        else if (instance.GetType() == typeof(ElectricCentral))
        {
            // Only exact ElectricCentral updates this label, although Update also refreshes for
            // subclasses of ElectricCentral.
            homeWindow.TryUpdateButtonInfo(UIHomeWindow.Items.SellElectricity, homeWindow.GetButtonTitle(UIHomeWindow.Items.SellElectricity),
                GameManagerClasses.FormatCurrency((int)((ElectricCentral)instance).GetExtraEnergy()), GameManager.Currency.Money);
        }
        else if (instance.GetType() == typeof(RemovableSceneObject))
        {
            // Map 1 reads the first rock and tree data set, and any other map reads the second.
            // Every type other than Rock uses the tree counters and price.
            if (((RemovableSceneObject)instance).SceneObjectType == RemovableSceneObject.SceneObject.Rock)
            {
                if (GameManager.CurrentMapIndex == 1) homeWindow.TryUpdateButtonInfo(UIHomeWindow.Items.Destroy,
                        homeWindow.GetButtonTitle(UIHomeWindow.Items.Destroy) +
                        " - " + RockTreeData.rockTreeData.CurrentRemoveNumberRock + " / " + RockTreeData.rockTreeData.MaxRemovingRocks,
                        GameManagerClasses.FormatCurrency((int)RockTreeData.rockTreeData.RocksPrice.GetTreeProduction()), GameManager.Currency.Money);
                else homeWindow.TryUpdateButtonInfo(UIHomeWindow.Items.Destroy,
                        homeWindow.GetButtonTitle(UIHomeWindow.Items.Destroy) +
                        " - " + RockTreeData.rockTreeData2.CurrentRemoveNumberRock + " / " + RockTreeData.rockTreeData2.MaxRemovingRocks,
                        GameManagerClasses.FormatCurrency((int)RockTreeData.rockTreeData2.RocksPrice.GetTreeProduction()), GameManager.Currency.Money);
            }
            else
            {
                if (GameManager.CurrentMapIndex == 1)
                    homeWindow.TryUpdateButtonInfo(UIHomeWindow.Items.Destroy,
                    homeWindow.GetButtonTitle(UIHomeWindow.Items.Destroy) + " - " + RockTreeData.rockTreeData.CurrentRemoveNumberTree + " / " + RockTreeData.rockTreeData.MaxRemovingTrees,
                    GameManagerClasses.FormatCurrency((int)RockTreeData.rockTreeData.TreesPrice.GetTreeProduction()), GameManager.Currency.Money);
                else homeWindow.TryUpdateButtonInfo(UIHomeWindow.Items.Destroy,
                    homeWindow.GetButtonTitle(UIHomeWindow.Items.Destroy) + " - " + RockTreeData.rockTreeData2.CurrentRemoveNumberTree + " / " + RockTreeData.rockTreeData2.MaxRemovingTrees,
                    GameManagerClasses.FormatCurrency((int)RockTreeData.rockTreeData2.TreesPrice.GetTreeProduction()), GameManager.Currency.Money);
            }
        }
    }

    void ActivateWindows()
    {
        // Every tab starts visible and is then switched off by type. Index 0 is never cleared.
        for (int i = 0; i < ActiveWindows.Length; ++i) ActiveWindows[i] = true;

        if (!GameManagerClasses.IsEqualOrSubClass(instance, typeof(NuclearTechnology))) ActiveWindows[6] = false;
        if (!GameManagerClasses.IsEqualOrSubClass(instance, typeof(FurnaceTechnology))) ActiveWindows[5] = false;
        if (instance.GetType() != typeof(Porto))
        {
            ActiveWindows[3] = false;
            ActiveWindows[7] = false;
        }
        if (instance.GetType() != typeof(BarragemTechnology)) ActiveWindows[4] = false;



        if (GameManagerClasses.IsEqualOrSubClass(instance, typeof(GenericEnergyTechnology)))
        {
            // Input and output tabs stay only when the energy technology has connectors on that
            // side.
            if (((GenericEnergyTechnology)instance).InputCableConnector.Length == 0) ActiveWindows[1] = false;
            if (((GenericEnergyTechnology)instance).OutputCableConnector.Length == 0) ActiveWindows[2] = false;
        }
        else ActiveWindows[1] = ActiveWindows[2] = false;

        // The menu is looked up once and reused on later enables.
        if (topMenu == null) topMenu = GetComponentInChildren<TopWindowMenu>();
        topMenu.ActivateWindows(ActiveWindows);
    }
}
