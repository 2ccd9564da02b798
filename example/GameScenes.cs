// The game's scenes and assets, made as the editor would have made them: Unity loads scene files, which do not exist
// here, so these builders create the objects that the game's scripts find or are handed. Build index 0 is the boot
// scene, 1 and 2 the maps, 3 the scene shared by both maps. Register() also makes the project's assets (the build
// items and the prefabs they place), which outlive scene loads as assets do.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityStandIn;
using EnergyType = GameManager.EnergyType;
using BuildLevel = GameManager.BuildLevel;

/// <summary>
/// Builds in code every object that the game's four scenes and its assets hold, so that the engine
/// host can create a scene whenever its build index is loaded. Register makes the shared assets
/// once: the materials, the UI and building prefabs, the SO_Build catalogue and the upgrades. It
/// then registers one builder per index, and those builders hand the same static assets to the
/// components they create on each load. One flag switches the shared New helper between making
/// prefabs and making scene objects, so every small maker serves both. Scene 3 is built by
/// BuildShared, which first calls BuildGame for the manager and interface and then adds the world
/// that both maps share.
/// </summary>
public static class GameScenes
{
    /// <summary>Game seconds from SceneManager.LoadScene(0) until LoadGame has hidden its overlay.</summary>
    public const float BootSeconds = 8f;

    // Assets. The catalogue's order is the save's: buildings are stored by their index in it.
    public static SO_Build[] Catalogue;
    /// <summary>
    /// Kept out of the catalogue: it is the build of the two prebuilt ElectricCentral objects that
    /// BuildShared places, one per map.
    /// </summary>
    public static SO_Build CentralBuild;
    /// <summary>
    /// Ten entries: nine energy upgrades in the order of the upgraded list in MakeAssets, then the
    /// harbour upgrade as the last one.
    /// </summary>
    public static SO_Upgrade[] Upgrades;
    /// <summary>
    /// The same object as the last Upgrades entry; it is also handed to the Porto as its build.
    /// </summary>
    public static SO_Upgrade HarborUpgrade;
    /// <summary>
    /// Builds of the removable trees and rocks made by TreesAndRocks: plain SO_Base assets with a
    /// name, price and icon but no prefab or energy type.
    /// </summary>
    public static SO_Base TreeBuild, RockBuild;

    /// <summary>
    /// Made once by MakeAssets while asAsset is set, then handed out on every scene load, so each
    /// load reuses the same prefab objects.
    /// </summary>
    static GameObject plugPrefab, menuItemPrefab, rowPrefab, connectionRowPrefab, shipRowPrefab, shipProgressPrefab,
        removingIconPrefab, overloadSignPrefab, containerPrefab;
    /// <summary>
    /// Made before asAsset is set, since they are not game objects. Every building model and the
    /// rain share buildingMaterial; the cable material goes to the taps and the water wheels.
    /// </summary>
    static Material buildingMaterial, cableMaterial, ropeMaterial;

    /// <summary>
    /// Registers the four scenes and makes the assets. Call after EngineHost.Reset (which drops both), then
    /// SceneManager.LoadScene(0) boots the game.
    /// </summary>
    public static void Register()
    {
        // A path set before Register is kept. Otherwise resources are read from a Resources folder
        // beside the program, set before MakeAssets loads its icons and clips through
        // Resources.Load.
        if (EngineHost.ResourcesPath == null)
            EngineHost.ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        // Assets come first, because every scene builder reads the static fields that MakeAssets
        // fills.
        MakeAssets();
        EngineHost.RegisterScene(0, BuildBoot);
        EngineHost.RegisterScene(1, BuildMap1);
        EngineHost.RegisterScene(2, BuildMap2);
        EngineHost.RegisterScene(3, BuildShared);
    }

    // ---------------------------------------------------------------- small makers

    static bool asAsset;

    /// <summary>
    /// Parenting comes before the position, so x, y and z are local to the parent when one is given
    /// and world coordinates otherwise. For example, New("Tip", plug, 0, 1, 0) stands one unit
    /// above its plug.
    /// </summary>
    static GameObject New(string name, Transform parent = null, float x = 0, float y = 0, float z = 0, string tag = null)
    {
        GameObject g = asAsset ? EngineHost.NewPrefab(name) : new GameObject(name);
        if (parent != null) g.transform.SetParent(parent, false);
        g.transform.localPosition = new Vector3(x, y, z);
        if (tag != null) g.tag = tag;
        return g;
    }

    static T Add<T>(GameObject g) where T : Component => g.AddComponent<T>();

    /// <summary>
    /// Center and size are in the object's local space: a box of size (2h, 2h, 2h) centred at (0,
    /// h, 0) rests on the object's origin.
    /// </summary>
    static BoxCollider Box(GameObject g, Vector3 center, Vector3 size)
    {
        BoxCollider box = g.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        return box;
    }

    // A UI element: a RectTransform, then the component asked for.
    static T Ui<T>(Transform parent, string name, float x = 0, float y = 0, float w = 100, float h = 100) where T : Component
    {
        // Made through New, so under asAsset a UI element with no parent becomes a prefab root.
        GameObject g = New(name, parent);
        RectTransform rt = g.AddComponent<RectTransform>();
        rt.anchoredPosition = new Vector2(x, y);
        rt.sizeDelta = new Vector2(w, h);
        // When T is RectTransform, the new RectTransform itself is returned, since a second one
        // cannot be added. Any other T is added beside it.
        return rt is T same ? same : g.AddComponent<T>();
    }

    /// <summary>
    /// These three helpers place the element at the parent's origin, with a 100 by 100 size unless
    /// they are given another.
    /// </summary>
    static Transform Rect(Transform parent, string name, float w = 100, float h = 100) => Ui<RectTransform>(parent, name, 0, 0, w, h);
    static Text Txt(Transform parent, string name, string text = "") { Text t = Ui<Text>(parent, name); t.text = text; return t; }
    static Image Img(Transform parent, string name) => Ui<Image>(parent, name);

    static Button Btn(Transform parent, string name, UnityAction onClick = null, string label = null)
    {
        // The Image and the Button share one object. A label, when given, is a child Text named
        // "Label", and the left menu later finds its texts by that name.
        Button b = Img(parent, name).gameObject.AddComponent<Button>();
        if (label != null) Txt(b.transform, "Label", label);
        if (onClick != null) b.onClick.AddPersistentListener(onClick); // wired as in the editor: kept by RemoveAllListeners
        return b;
    }

    static Slider Bar(Transform parent, string name, float min, float max)
    {
        Slider s = Ui<Slider>(parent, name);
        s.minValue = min;
        s.maxValue = max;
        return s;
    }

    static Dropdown Drop(Transform parent, string name, int options)
    {
        Dropdown d = Ui<Dropdown>(parent, name);
        // Options are named after the dropdown and numbered from 0, so Drop(panel, "Language", 3)
        // gives "Language 0", "Language 1" and "Language 2".
        for (int i = 0; i < options; i++) d.options.Add(new Dropdown.OptionData(name + " " + i));
        return d;
    }

    static ParticleSystem Particles(Transform parent, string name) => Add<ParticleSystem>(New(name, parent));

    /// <summary>
    /// Icons are found by name under the Icons folder and clips under SFX, so renaming an asset
    /// also changes the file it loads.
    /// </summary>
    static Sprite Icon(string name) => Resources.Load<Sprite>("Icons/" + name);
    static AudioClip Clip(string name) => Resources.Load<AudioClip>("SFX/" + name);
    /// <summary>
    /// Every material uses the Standard shader and differs only by its name.
    /// </summary>
    static Material Mat(string name) => new Material(Shader.Find("Standard")) { name = name };

    /// <summary>
    /// Each description is the name with a full stop added, in all three languages; the harbour
    /// upgrade overwrites its descriptions afterwards. The icon is looked up by the asset name, so
    /// renaming an asset changes which icon file it needs.
    /// </summary>
    static T Named<T>(T asset, string name, string en, string pt, string es, float price, int unlockLevel) where T : SO_Base
    {
        asset.name = name;
        asset.EN_Name = en; asset.PT_Name = pt; asset.ES_Name = es;
        asset.EN_Description = en + "."; asset.PT_Description = pt + "."; asset.ES_Description = es + ".";
        asset.price = price;
        asset.UnlockLevel = unlockLevel;
        asset.Icon = Icon(name);
        return asset;
    }

    // ---------------------------------------------------------------- assets

    static void MakeAssets()
    {
        buildingMaterial = Mat("Building");
        cableMaterial = Mat("Cable");
        ropeMaterial = Mat("Rope");
        asAsset = true;

        // The plug prefab is an empty root with one child, "Tip", one unit above it.
        plugPrefab = New("CablePlug");
        New("Tip", plugPrefab.transform, 0, 1, 0);

        // The row prefabs are made once here and later handed to the lists of the menus and the
        // building panel through their prefab fields.
        menuItemPrefab = MenuItem();
        rowPrefab = Row("InfoRow");
        connectionRowPrefab = ConnectionRow();
        shipRowPrefab = ShipRow("ShipItem", true).gameObject;
        // The same ShipRow maker makes both rows; only the order row gets the four amount buttons.
        shipProgressPrefab = ShipRow("ShipProgressItem", false).gameObject;

        // Rect and Img with a null parent make root objects, which under asAsset are prefab roots.
        removingIconPrefab = Rect(null, "RemovingIcon").gameObject;
        Img(removingIconPrefab.transform, "Fill");
        Txt(removingIconPrefab.transform, "Time");
        overloadSignPrefab = Img(null, "OverloadSign").gameObject;

        containerPrefab = New("ShipContainer");
        Add<MeshRenderer>(containerPrefab).material = Mat("Container");

        // Named fills only the SO_Base fields, so the energy type and the size are set after it;
        // the central is free and unlocked from level 0.
        CentralBuild = Named(ScriptableObject.CreateInstance<SO_Build>(), "Electric Central", "Electric central", "Central elétrica", "Central eléctrica", 0, 0);
        CentralBuild.EnergyType = EnergyType.ElectricCentral;
        CentralBuild.Level = BuildLevel.Big;

        // Trees and rocks go through Named too, so they load the icons "Icons/Tree" and
        // "Icons/Rock" and cost 0.
        TreeBuild = Named(ScriptableObject.CreateInstance<SO_Base>(), "Tree", "Tree", "Árvore", "Árbol", 0, 0);
        RockBuild = Named(ScriptableObject.CreateInstance<SO_Base>(), "Rock", "Rock", "Pedra", "Roca", 0, 0);

        // Each entry builds its prefab first and then its asset. The save stores the index of an
        // entry, so new buildings belong at the end of this array. Example: the wind turbine is
        // index 2, costs 4000 and unlocks at level 1.
        Catalogue = new[]
        {
            Building(Energy<GenericEnergyTechnology>("Transformer", 3, 2), "Transformer", "Transformador", "Transformador", 1000, 0, EnergyType.Transformator, BuildLevel.Medium),
            Building(Energy<SolarTechnology>("Solar Panel", 0, 1), "Solar panel", "Painel solar", "Panel solar", 1500, 0, EnergyType.Solar, BuildLevel.Small),
            Building(Eolic(), "Wind turbine", "Turbina eólica", "Turbina eólica", 4000, 1, EnergyType.Eolic, BuildLevel.Medium),
            Building(Prefab<GenericResearch>("Research Center", 6), "Research center", "Centro de pesquisa", "Centro de investigación", 3000, 0, EnergyType.ResearchCenter, BuildLevel.Medium),
            Building(Furnace(), "Furnace", "Fornalha", "Horno", 8000, 2, EnergyType.Furnace, BuildLevel.Medium),
            Building(Energy<NuclearTechnology>("Nuclear Plant", 0, 3, 10), "Nuclear plant", "Usina nuclear", "Central nuclear", 30000, 4, EnergyType.Nuclear, BuildLevel.Big),
            Building(WaterWheel(), "Water wheel", "Roda d'água", "Rueda de agua", 5000, 2, EnergyType.WaterWheel, BuildLevel.Small),
            Building(Dam(), "Dam", "Barragem", "Presa", 40000, 3, EnergyType.Dam, BuildLevel.Big),
            Building(Heliport(), "Heliport", "Heliporto", "Helipuerto", 15000, 3, EnergyType.None, BuildLevel.Small),
        };
        // The water wheel (6) and the dam (7) have their map1 flag cleared, and the heliport (8)
        // has its map2 flag cleared.
        Catalogue[6].map1 = Catalogue[7].map1 = false;
        Catalogue[8].map2 = false;

        // This order sets each upgrade's index in Upgrades: the central's upgrade is 0 and the
        // dam's is 8.
        EnergyType[] upgraded = { EnergyType.ElectricCentral, EnergyType.Transformator, EnergyType.ResearchCenter, EnergyType.Eolic,
            EnergyType.Solar, EnergyType.Furnace, EnergyType.Nuclear, EnergyType.WaterWheel, EnergyType.Dam };
        // One slot more than the list, kept for the harbour upgrade.
        Upgrades = new SO_Upgrade[upgraded.Length + 1];
        for (int i = 0; i < upgraded.Length; i++)
        {
            string kind = upgraded[i].ToString();
            // Names come from the enum's text: EnergyType.Solar gives the asset "Solar Upgrade"
            // with the English name "Solar upgrade". Each of the nine costs 2500, unlocks at level
            // 0 and carries a Percentage of 25.
            Upgrades[i] = Named(ScriptableObject.CreateInstance<SO_Upgrade>(), kind + " Upgrade", kind + " upgrade", "Melhoria " + kind, "Mejora " + kind, 2500, 0);
            Upgrades[i].Upgrade = upgraded[i];
            Upgrades[i].Percentage = 25;
        }
        // Index 9 is upgraded.Length. The asset is stored in the array and in HarborUpgrade in one
        // step, so both refer to one object.
        HarborUpgrade = Upgrades[upgraded.Length] = Named(ScriptableObject.CreateInstance<SO_Upgrade>(), "Harbor Upgrade", "Harbor", "Porto", "Puerto", 25000, 0);
        // These descriptions end in "level " with a trailing space, so a level number can follow
        // them directly.
        HarborUpgrade.EN_Description = "Upgrades the harbor to level ";
        HarborUpgrade.PT_Description = "Melhora o porto para o nível ";
        HarborUpgrade.ES_Description = "Mejora el puerto al nivel ";
        // None ties this upgrade to no energy building.
        HarborUpgrade.Upgrade = EnergyType.None;

        // From here on, New makes scene objects again, which every scene builder relies on.
        asAsset = false;
    }

    static SO_Build Building(GameObject prefab, string en, string pt, string es, float price, int unlockLevel, EnergyType type, BuildLevel level)
    {
        // The asset takes the prefab's name, so the catalogue's icons follow the prefabs, for
        // example "Icons/Solar Panel".
        SO_Build build = Named(ScriptableObject.CreateInstance<SO_Build>(), prefab.name, en, pt, es, price, unlockLevel);
        build.EnergyType = type;
        build.Level = level;
        build.Prefab = prefab;
        // Links the prefab back to its asset. Every catalogue prefab carries a PObject_Base
        // subtype added by Prefab<T>, so GetComponent finds one.
        prefab.GetComponent<PObject_Base>().build = build;
        return build;
    }

    // A placeable building: tapped through its box collider, placed by PlaceableObject over the footprint that
    // AdjustRedMesh lays on the terrain.
    static GameObject Prefab<T>(string name, float half, float x = 0, float y = 0, float z = 0) where T : PObject_Base
    {
        // Tagged PlaceableObject, as is every tappable object the scenes place.
        GameObject g = New(name, null, x, y, z, "PlaceableObject");
        // A cube of side 2*half standing on the origin. With half 5, the centre is at y 5 and the
        // box runs from 0 to 10.
        Box(g, new Vector3(0, half, 0), new Vector3(2 * half, 2 * half, 2 * half));
        Add<MeshRenderer>(New("Model", g.transform)).material = buildingMaterial;
        GameObject footprint = New("Footprint", g.transform);
        // The footprint's vertices are the four corners of the same 2*half square, at ground
        // height, listed in turn around the square.
        Add<MeshFilter>(footprint).mesh = new Mesh { vertices = new[] {
            new Vector3(-half, 0, -half), new Vector3(half, 0, -half), new Vector3(half, 0, half), new Vector3(-half, 0, half) } };
        Add<MeshRenderer>(footprint);
        Add<AdjustRedMesh>(footprint);
        Add<PlaceableObject>(g);
        Add<T>(g);
        return g;
    }

    static GameObject Energy<T>(string name, int inputs, int outputs, float half = 5, float x = 0, float y = 0, float z = 0) where T : GenericEnergyTechnology
    {
        // Half defaults to 5, which gives the transformer, solar panel and research-sized
        // buildings a 10-wide box.
        GameObject g = Prefab<T>(name, half, x, y, z);
        // Every energy building gets a child particle system named "Explosion".
        Particles(g.transform, "Explosion");
        T tech = g.GetComponent<T>();
        // Inputs sit on the -x face and outputs on the +x face, at the edge of the box.
        tech.InputCableConnector = Connectors(g.transform, "Input", inputs, -half);
        tech.OutputCableConnector = Connectors(g.transform, "Output", outputs, half);
        return g;
    }

    static Transform[] Connectors(Transform parent, string name, int count, float x)
    {
        Transform[] connectors = new Transform[count];
        // Connectors stand 6 up and 2 apart along z, centred on 0. For a count of 3 the z values
        // are -2, 0 and 2; for 2 they are -1 and 1; a count of 0 gives an empty array.
        for (int i = 0; i < count; i++) connectors[i] = New(name + i, parent, x, 6, 2 * i - count + 1).transform;
        return connectors;
    }

    static GameObject Eolic()
    {
        // Half 4, no inputs and one output; the rotor stands 20 up, well above the 8-high box.
        GameObject g = Energy<EolicTechnology>("Wind Turbine", 0, 1, 4);
        Transform rotor = New("Rotor", g.transform, 0, 20, 0).transform;
        // The RodaAroda sits on the Blades child and turns about z, while the EolicTechnology's
        // rotation field points at the Rotor parent.
        Add<RodaAroda>(New("Blades", rotor)).direction = new Vector3(0, 0, 1);
        g.GetComponent<EolicTechnology>().rotation = rotor;
        return g;
    }

    static GameObject Furnace()
    {
        // Half 6, no inputs and two outputs. Each effect field is an array holding one particle
        // system.
        GameObject g = Energy<FurnaceTechnology>("Furnace", 0, 2, 6);
        FurnaceTechnology furnace = g.GetComponent<FurnaceTechnology>();
        furnace.vfx_blueFire = new[] { Particles(g.transform, "BlueFire") };
        furnace.vfx_whiteSmoke = new[] { Particles(g.transform, "Smoke") };
        return g;
    }

    static GameObject WaterWheel()
    {
        GameObject g = Energy<WaterWheelTechnology>("Water Wheel", 0, 1, 3);
        // Unlike every other building here, the water wheel is placed without following the
        // terrain.
        g.GetComponent<PlaceableObject>().placeOnTerrain = false;
        WaterWheelTechnology wheel = g.GetComponent<WaterWheelTechnology>();
        wheel.motionSpeed = 0.5f;
        // Each reference is its own child object. The connection box starts hidden.
        wheel.mesh = New("Wheel", g.transform);
        wheel.connectionBox = New("ConnectionBox", g.transform).transform;
        wheel.connectionBox.gameObject.SetActive(false);
        wheel.vfx = New("Splash", g.transform);
        wheel.ropeMaterial = ropeMaterial;
        wheel.cableMaterial = cableMaterial;
        // The cable leaves 3 up at the centre, and the ropes leave 1 up at 2 units to each side.
        wheel.cableOutput = New("CableOutput", g.transform, 0, 3, 0).transform;
        wheel.rightRopeOutput = New("RightRope", g.transform, 2, 1, 0).transform;
        wheel.leftRopeOutput = New("LeftRope", g.transform, -2, 1, 0).transform;
        return g;
    }

    // The dam is placed where its prefab stands: across the river of map 2.
    static GameObject Dam()
    {
        // Half 20, standing at (500, 0, 120). That is on x 500, the line of map 2's river bed and
        // of the river water in scene 3.
        GameObject g = Energy<BarragemTechnology>("Dam", 0, 2, 20, 500, 0, 120);
        // Marked static, unlike the other buildings.
        g.GetComponent<PlaceableObject>().staticObject = true;
        BarragemTechnology dam = g.GetComponent<BarragemTechnology>();
        Transform flows = New("Flows", g.transform).transform;
        // Two water flows, 5 units to either side of the centre.
        dam.waterFlow = new[] { New("Flow0", flows, -5).transform, New("Flow1", flows, 5).transform };
        Transform wheels = New("Wheels", g.transform).transform;
        dam.waterWheel = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            // The wheels stand at x -8, 0 and 8, 15 units forward, and all start hidden.
            dam.waterWheel[i] = New("Wheel" + i, wheels, 8 * i - 8, 0, 15);
            dam.waterWheel[i].SetActive(false);
        }
        // BurstEffects holds the Spray particles and starts hidden.
        dam.efeitosEstourar = New("BurstEffects", g.transform);
        Particles(dam.efeitosEstourar.transform, "Spray");
        dam.efeitosEstourar.SetActive(false);
        GameObject wall = New("Wall", g.transform);
        New("WallLeft", wall.transform, -10);
        New("WallRight", wall.transform, 10);
        // estoura holds the one Wall object, whose two halves stand 10 units to each side.
        dam.estoura = new[] { wall };
        New("Agua", g.transform, 0, 5, -10);
        return g;
    }

    static GameObject Heliport(float x = 0, float z = 0, Transform parent = null)
    {
        // With no parent, this is the catalogue prefab, boxed by Prefab with half 8. With a
        // parent, it is the map's scene copy, tagged, boxed and given its build here by hand.
        GameObject g = parent == null ? Prefab<Heliporto>("Heliporto", 8) : New("Heliporto", parent, x, 0, z, "PlaceableObject");
        if (parent != null)
        {
            // A box 16 wide and 8 high on the origin. Its build is Catalogue[8], so this path must
            // run only after MakeAssets has finished; the prefab path runs while Catalogue is
            // still being built and never reads it.
            Box(g, new Vector3(0, 4, 0), new Vector3(16, 8, 16));
            Add<Heliporto>(g).build = Catalogue[8];
        }
        // The helicopter sits 2 up. Its main rotor is 3 above it and its tail rotor 6 behind, and
        // the Heliporto's helicoptero field points at it.
        Helicoptero helicopter = Add<Helicoptero>(New("Helicopter", g.transform, 0, 2, 0));
        helicopter.helices = new[] { New("MainRotor", helicopter.transform, 0, 3, 0).transform, New("TailRotor", helicopter.transform, 0, 2, -6).transform };
        g.GetComponent<Heliporto>().helicoptero = helicopter;
        return g;
    }

    static GameObject MenuItem()
    {
        // The root is an Image with a Button. SO_UI_Item's fields point to its children, and
        // Locked is kept as a game object.
        Image bg = Img(null, "MenuItem");
        bg.gameObject.AddComponent<Button>();
        SO_UI_Item item = bg.gameObject.AddComponent<SO_UI_Item>();
        item.Image = Img(bg.transform, "Icon");
        item.Name = Txt(bg.transform, "Name");
        item.Description = Txt(bg.transform, "Description");
        item.Price = Txt(bg.transform, "Price");
        item.Locked = Img(bg.transform, "Locked").gameObject;
        return bg.gameObject;
    }

    // A row of the building panel: an information line or a home button.
    static GameObject Row(string name)
    {
        // Made without a click action, so the row's behaviour is left to whatever uses the prefab.
        Button button = Btn(null, name);
        HomeWindow_UIPrefabInfo info = button.gameObject.AddComponent<HomeWindow_UIPrefabInfo>();
        info.Background = button.GetComponent<Image>();
        info.IconBackground = Img(button.transform, "IconBackground");
        info.Icon = Img(info.IconBackground.transform, "Icon");
        info.Title = Txt(button.transform, "Title");
        info.Description = Txt(button.transform, "Description");
        // The money and research tags each hold a "Value" text and start hidden.
        info.MoneyWindow = Img(button.transform, "Money").gameObject;
        Txt(info.MoneyWindow.transform, "Value");
        info.MoneyWindow.SetActive(false);
        info.ResearchWindow = Img(button.transform, "Research").gameObject;
        Txt(info.ResearchWindow.transform, "Value");
        info.ResearchWindow.SetActive(false);
        return button.gameObject;
    }

    static GameObject ConnectionRow()
    {
        Button button = Btn(null, "ConnectionRow");
        UI_InputOutputItemlistPrefab row = button.gameObject.AddComponent<UI_InputOutputItemlistPrefab>();
        row.Background = button.GetComponent<Image>();
        row.Icon = Img(button.transform, "Icon");
        row.Title = Txt(button.transform, "Title");
        row.Description = Txt(button.transform, "Description");
        return button.gameObject;
    }

    static ShipItem_PrefabData ShipRow(string name, bool buttons, Transform parent = null)
    {
        // The root is a RectTransform carrying ShipItem_PrefabData, and its value text starts at
        // "0".
        ShipItem_PrefabData row = Ui<ShipItem_PrefabData>(parent, name);
        row.title = Txt(row.transform, "Title");
        row.value = Txt(row.transform, "Value", "0");
        row.icon = Img(row.transform, "Icon");
        if (buttons)
        {
            // Field names and labels differ: sub10 gets the -1000 button, sub1 the -100, add1 the
            // +100 and add10 the +1000.
            row.sub10 = Btn(row.transform, "Sub1000", null, "-1000");
            row.sub1 = Btn(row.transform, "Sub100", null, "-100");
            row.add1 = Btn(row.transform, "Add100", null, "+100");
            row.add10 = Btn(row.transform, "Add1000", null, "+1000");
        }
        return row;
    }

    // ---------------------------------------------------------------- scene 0: boot

    // The boot scene holds the loading overlay alone: LoadGame loads map 1 and then scene 3, which holds the game.
    static void BuildBoot()
    {
        // Loading overlay: shown from the start, so LoadGame fades it out once the game is loaded.
        Camera loadCamera = Add<Camera>(New("LoadCamera"));
        // The boot scene has its own 1920 by 1080 canvas and its own camera, both separate from
        // scene 3's.
        RectTransform loadingCanvas = Ui<RectTransform>(null, "LoadingCanvas", 0, 0, 1920, 1080);
        loadingCanvas.gameObject.AddComponent<Canvas>();
        GameObject loading = Rect(loadingCanvas, "Loading", 1920, 1080).gameObject;
        // Alpha starts at 1, so the overlay covers the screen from the first frame.
        loading.AddComponent<CanvasGroup>().alpha = 1;
        LoadGame loadGame = loading.AddComponent<LoadGame>();
        loadGame.gameLogo = Ui<RectTransform>(loading.transform, "Logo", 0, 200, 600, 300);
        loadGame.rotor = Ui<RectTransform>(loading.transform, "Rotor", 0, -100);
        loadGame.loadingText = Txt(loading.transform, "LoadingText");
        loadGame.progressBar = Bar(loading.transform, "ProgressBar", 0, 1);
        loadGame.loadCamera = loadCamera;
    }

    // The game manager and the game's interface, in scene 3: the options start as it loads, with the world's
    // TextureRenderController there, before the WindowManager hides their panel.
    static void BuildGame()
    {
        // The four sounds are loaded from the SFX folder by name.
        GameObject managerObject = New("GameManager");
        GameManager manager = Add<GameManager>(managerObject);
        manager.buttonSound = Clip("Button");
        manager.buildingSound = Clip("Building");
        manager.levelUpSound = Clip("LevelUp");
        manager.moneySound = Clip("Money");

        // An empty root, given to both menus as the parent of the buildings.
        Transform buildings = New("Buildings").transform;
        TapOnObject tap = Add<TapOnObject>(New("TapOnObject"));
        // The probe stands at (500, 30, 500) and is handed to the options panel.
        ReflectionProbe probe = Add<ReflectionProbe>(New("ReflectionProbe", null, 500, 30, 500));

        RectTransform canvas = Ui<RectTransform>(null, "Canvas", 0, 0, 1920, 1080);
        canvas.gameObject.AddComponent<Canvas>();

        // Panels of the WindowManager, by child index (WindowManager.windows: generator 3, ports 6).
        Transform windowsRoot = Rect(canvas, "Windows", 1920, 1080);
        // Each purchase menu gets its own pair of price tags, which are wired to the matching menu
        // below; the research menu's pair is discarded.
        SO_UI_Root buildMenu = MenuPanel<SO_UI_Root>(windowsRoot, "BuildMenu", out GameObject buildMoney, out GameObject buildResearch);
        SO_UI_Root upgradeMenu = MenuPanel<SO_UI_Root>(windowsRoot, "UpgradeMenu", out GameObject upgradeMoney, out GameObject upgradeResearch);
        SO_UI_Research research = MenuPanel<SO_UI_Research>(windowsRoot, "ResearchMenu", out _, out _);
        // The research menu lists the whole catalogue, using the menu item prefab.
        research.buildings = Catalogue;
        research.prefab = menuItemPrefab;
        // Saved hidden: the research menu starts when first shown, after the save's level is loaded.
        windowsRoot.GetChild(2).gameObject.SetActive(false);

        // Child 3 of Windows, the generator panel. Its Ok and Cancel buttons are persistent
        // listeners on the build menu's confirm and cancel methods.
        Transform placement = Rect(windowsRoot, "BuildPlacement", 600, 300);
        Txt(placement, "Title");
        Bar(placement, "Rotation", 0, 180);
        Img(placement, "Icon");
        Img(placement, "Outline");
        Btn(placement, "Ok_Button", buildMenu.ConfirmCurrentPurchase);
        Btn(placement, "Cancel_Button", buildMenu.CancelCurrentPurchase);

        // Child 4, the confirmation panel: the index given to both menus as
        // ConfirmPurchasePanelIndex and to the plots as ConfirmationWindowIndex.
        Rect(windowsRoot, "Confirmation", 600, 300);
        // Child 5, the options panel.
        OptionWindow options = Options(windowsRoot, probe);

        // Child 6, the connection panel. Adding a panel before it would shift this index away from
        // WindowManager.windows.ports.
        Transform ports = Rect(windowsRoot, "Connection", 600, 300);
        tap.connectionUI_WindowIndex = (int)WindowManager.windows.ports;
        tap.connectionUI_WindowTitle = Txt(ports, "Title");
        tap.connectionUI_InfoText = Txt(ports, "Info");
        tap.connectionUI_BuildIcon = Img(ports, "Icon");
        tap.connectionUI_BuildIconOutline = Img(ports, "Outline");
        Btn(ports, "Cancel_Button", tap.ConnectionUI_CancelConnection);

        foreach (SO_UI_Root menu in new[] { buildMenu, upgradeMenu })
        {
            // ThisWindowIndex matches the child order: the build menu is 0 and the upgrade menu 1.
            menu.ThisWindowIndex = menu == buildMenu ? 0 : 1;
            menu.ConfirmPurchasePanelIndex = 4;
            menu.ConfirmPurchaseBuildingIndex = (int)WindowManager.windows.generator;
            menu.ConfirmPurchaseBuilding = placement.gameObject;
            menu.Confirm_Money = menu == buildMenu ? buildMoney : upgradeMoney;
            menu.Confirm_Research = menu == buildMenu ? buildResearch : upgradeResearch;
            // One menu item prefab serves as the building, upgrade and research prefab of both
            // menus.
            menu.BuildingPrefab = menu.UpgradePrefab = menu.ResearchPrefab = menuItemPrefab;
            menu.BuildingParent = buildings;
        }
        buildMenu.items = Catalogue;
        upgradeMenu.items = Upgrades;
        // The manager reaches the build menu through souiRoot.
        manager.souiRoot = buildMenu;

        // Added after its panels, so the menus start before it hides them.
        WindowManager windowManager = windowsRoot.gameObject.AddComponent<WindowManager>();
        windowManager.CanvasRoot = canvas;

        Transform hud = Rect(canvas, "HUD", 1920, 1080);
        // The left menu stands at x -900, with its toggle button, arrow and a vertical group of
        // buttons as children.
        Show_HideLeftMenu leftMenu = Ui<Show_HideLeftMenu>(hud, "LeftMenu", -900, 0);
        leftMenu.mask = Rect(leftMenu.transform, "Mask");
        leftMenu.imageToRotate = Img(Btn(leftMenu.transform, "Toggle", leftMenu.MenuButton).transform, "Arrow").transform;
        leftMenu.lgroup = Ui<VerticalLayoutGroup>(leftMenu.transform, "Buttons");
        string[] menuNames = { "Build", "Upgrades", "Research", "Options" };
        // The panel each button opens: Build 0, Upgrades 1, Research 2 and Options 5, skipping
        // placement and confirmation.
        int[] menuPanels = { 0, 1, 2, 5 };
        leftMenu.Objects = new Transform[menuNames.Length];
        Translations translations = hud.gameObject.AddComponent<Translations>();
        translations.data = new Translations.Data[menuNames.Length];
        string[,] labels = { { "Construir", "Build", "Construir" }, { "Melhorias", "Upgrades", "Mejoras" }, { "Pesquisa", "Research", "Investigación" }, { "Opções", "Options", "Opciones" } };
        for (int i = 0; i < menuNames.Length; i++)
        {
            // A fresh local on each pass. The lambda captures it, so each button opens its own
            // panel instead of all of them sharing the loop counter's last value.
            int index = menuPanels[i];
            Button button = Btn(leftMenu.lgroup.transform, menuNames[i], () => windowManager.Display(index), menuNames[i]);
            leftMenu.Objects[i] = button.transform;
            // Where the vertical layout group puts the buttons: a column under the toggle.
            ((RectTransform)button.transform).anchoredPosition = new Vector2(0, -120 * (i + 1));
            // The label columns are pt, en, es. The Text is found as the "Label" child that Btn
            // made from the button's name.
            translations.data[i] = new Translations.Data { text = button.transform.Find("Label").GetComponent<Text>(), pt = labels[i, 0], en = labels[i, 1], es = labels[i, 2] };
        }

        // A full-canvas root for icons, plus the prefabs and material the TapOnObject uses for
        // plugs, cables, removal timers and the overload sign.
        tap.IconsParent = Rect(canvas, "Icons", 1920, 1080);
        tap.ConnectionPrefab = plugPrefab;
        tap.CableMaterial = cableMaterial;
        tap.RemovingUIPrefab = removingIconPrefab;
        tap.buildingSigns = new[] { overloadSignPrefab };
        // The building panel starts hidden and is handed to TapOnObject as its ObjectUI.
        UIPanelItem panel = BuildingPanel(canvas, buildMenu);
        tap.ObjectUI = panel.gameObject;

        Notification notification = Ui<Notification>(canvas, "Notifications", 0, 400);
        notification.notificationPool = Rect(notification.transform, "Pool");
        // Three notification slots, all at y 80. Each has two "Color" images, an icon inside a
        // background, and a text.
        for (int i = 0; i < 3; i++)
        {
            Image slot = Ui<Image>(notification.notificationPool, "Slot" + i, 0, 80, 600, 80);
            Img(slot.transform, "Color");
            Img(slot.transform, "Color");
            Img(Img(slot.transform, "IconBackground").transform, "Icon");
            Txt(slot.transform, "Text");
        }
        notification.alertSprite = Icon("Alert");
        notification.hintSprite = Icon("Hint");
        notification.errorSprite = Icon("Error");
        notification.notificationSound = Clip("Notification");

        Image gameOverBackground = Img(canvas, "GameOver");
        // Only the Image is disabled: the object and its CheckGameOver stay active.
        gameOverBackground.enabled = false;
        CheckGameOver gameOver = gameOverBackground.gameObject.AddComponent<CheckGameOver>();
        // The chance-spent text and the game-over window both start hidden. The window holds the
        // text and the Continue and Restart buttons, whose colours are set below.
        gameOver.janelaChanceGasta = Txt(gameOverBackground.transform, "ChanceSpent", "Continue").gameObject;
        gameOver.janelaChanceGasta.SetActive(false);
        gameOver.janelaGameOver = Rect(gameOverBackground.transform, "Window").gameObject;
        gameOver.textoContinuar = Txt(gameOver.janelaGameOver.transform, "Text");
        gameOver.continuar = Btn(gameOver.janelaGameOver.transform, "Continue", null, "Continue");
        gameOver.reiniciar = Btn(gameOver.janelaGameOver.transform, "Restart", null, "Restart");
        gameOver.continuarColor = Color.white;
        gameOver.reiniciarColor = Color.red;
        gameOver.janelaGameOver.SetActive(false);

        // The first left-menu button, Build, is the one a tutorial balloon forces.
        Tutorials(canvas, leftMenu.Objects[0].GetComponent<Button>());
        // The FPS text is made last, directly under the canvas, starts hidden and is handed to the
        // options.
        options.fpsText = Txt(canvas, "FPS", "60 FPS").gameObject;
        options.fpsText.SetActive(false);
    }

    // A menu panel: Panel/Body/Scroll/Viewport/Content, the content four levels under the panel, plus the
    // money and research price tags of a purchase.
    static T MenuPanel<T>(Transform windows, string name, out GameObject money, out GameObject research) where T : Component
    {
        // Every menu panel is 1400 by 900. The content is the only element that gets T, and the
        // scroll gets a ScrollRect.
        Transform panel = Rect(windows, name, 1400, 900);
        Transform scroll = Rect(Rect(panel, "Body"), "Scroll");
        scroll.gameObject.AddComponent<ScrollRect>();
        T content = Ui<T>(Rect(scroll, "Viewport"), "Content");
        // The price tags are children of the panel, not of its scrolling content.
        money = Img(panel, "Money").gameObject;
        Txt(money.transform, "Value");
        research = Img(panel, "Research").gameObject;
        Txt(research.transform, "Value");
        return content;
    }

    static OptionWindow Options(Transform windows, ReflectionProbe probe)
    {
        // Built shown, so the options start as scene 3 loads; the WindowManager, added after it, then hides it.
        Transform panel = Rect(windows, "Options", 1400, 900);
        // The panel's controls are its direct children and are all assigned to the OptionWindow.
        OptionWindow options = panel.gameObject.AddComponent<OptionWindow>();
        options.applyButton = Btn(panel, "Apply", null, "Apply");
        options.revertButton = Btn(panel, "Revert", null, "Revert");
        options.fpsToggle = Ui<Toggle>(panel, "FPS");
        options.soundVolume = Bar(panel, "Volume", 0, 1);
        options.soundSliderText = Txt(panel, "VolumeText");
        // The render scale slider runs from 0.5 to 1, and the volume slider from 0 to 1.
        options.renderScale = Bar(panel, "RenderScale", 0.5f, 1);
        options.renderScaleSliderText = Txt(panel, "RenderScaleText");
        options.languageDropdown = Drop(panel, "Language", 3);
        options.reflectionProbe = probe;
        // Preset, textures, anti-aliasing, shadows, shadow distance, reflections, day cycle, terrain detail,
        // detail distance: one row each in the advanced list, which resizes to the rows shown.
        Transform advanced = Rect(panel, "Advanced");
        advanced.gameObject.AddComponent<ContentSizeFitter>();
        // Nine rows; row 3, the shadows, gets five options and the others four.
        int[] counts = { 4, 4, 4, 5, 4, 4, 4, 4, 4 };
        options.dSettings = new Dropdown[counts.Length];
        // Each dropdown sits inside its own "Row" object under Advanced.
        for (int i = 0; i < counts.Length; i++) options.dSettings[i] = Drop(Rect(advanced, "Row" + i), "Setting" + i, counts[i]);
        return options;
    }

    static UIPanelItem BuildingPanel(Transform canvas, SO_UI_Root buildMenu)
    {
        // Starts hidden. The eight ActiveWindows flags match the eight tabs and the eight pages
        // made below.
        UIPanelItem panel = Ui<UIPanelItem>(canvas, "ObjectUI", 0, 0, 1200, 800);
        panel.gameObject.SetActive(false);
        panel.BuildUiScript = buildMenu;
        panel.ActiveWindows = new bool[8];
        Transform header = Rect(panel.transform, "Header");
        // Each header field is an array holding a single element.
        panel.itemOutlineIcon = new[] { Img(header, "Outline") };
        panel.itemIcon = new[] { Img(header, "Icon") };
        panel.itemTitle = new[] { Txt(header, "Title") };
        panel.itemDescription = new[] { Txt(header, "Description") };

        // Tabs: one button per page, then the title bar.
        TopWindowMenu tabs = Ui<TopWindowMenu>(panel.transform, "Tabs");
        tabs.gameObject.AddComponent<HorizontalLayoutGroup>();
        // Eight tab buttons with no actions come first, so the title bar added after them is child
        // 8 of Tabs.
        for (int i = 0; i < 8; i++) Btn(tabs.transform, "Tab" + i);
        Image titleBar = Img(tabs.transform, "TitleBar");
        tabs.titleBar = titleBar.transform;
        tabs.innerImgs = new[] { titleBar };
        tabs.outerImgs = new[] { Img(titleBar.transform, "Outline") };
        tabs.currentWindowTitle = Txt(titleBar.transform, "Title");
        // All eight tabs share the same colours: white inside, black outline and black text.
        tabs.colors = new TopWindowMenu.BarColors[8];
        for (int i = 0; i < 8; i++)
            tabs.colors[i] = new TopWindowMenu.BarColors { innerColor = Color.white, outerColor = Color.black, textColor = Color.black };

        Transform pages = Rect(panel.transform, "Pages", 800, 600);
        pages.gameObject.AddComponent<HorizontalLayoutGroup>().spacing = 20;
        // The pages sit side by side, 20 apart, in one container that the panel and the tabs
        // share.
        panel.windowContainer = tabs.windowContainer = pages;

        // 0: overview (information rows and home buttons).
        Transform overview = Rect(pages, "Overview", 800, 600);
        // The overview holds InformationPanel and UIHomeWindow on the same object, and both use
        // the same row prefab.
        InformationPanel info = overview.gameObject.AddComponent<InformationPanel>();
        info.buildDateTitle = Txt(overview, "BuildDateTitle");
        info.buildDateValue = Txt(overview, "BuildDate");
        info.totalTimeIngameTitle = Txt(overview, "TimeInGameTitle");
        info.totalTimeIngameValue = Txt(overview, "TimeInGame");
        info.container = Rect(overview, "Information");
        info.infoPrefab = rowPrefab;
        info.ElectricityIcon = Icon("Electricity");
        info.ResearchIcon = Icon("ResearchPoints");
        info.MoneyIcon = Icon("Money");
        // Output is red and input green, the same colours the cable pages below use.
        info.OutputColor = Color.red;
        info.InputColor = Color.green;
        info.ElectricityColor = Color.yellow;
        info.ResearchColor = Color.blue;
        info.BackgroundColor = Color.white;
        UIHomeWindow home = overview.gameObject.AddComponent<UIHomeWindow>();
        home.container = Rect(overview, "Buttons");
        home.fillImage = Img(overview, "Damage");
        home.buttonPrefab = rowPrefab;
        // Each row holds the EN title, EN text, PT title, PT text, ES title and ES text. The row
        // order follows UIHomeWindow.Items, whose value names also pick the icons.
        string[][] texts =
        {
            new[] { "Move", "Place it elsewhere", "Mover", "Colocar em outro lugar", "Mover", "Colocar en otro lugar" },
            new[] { "Repair", "Restore health", "Reparar", "Restaurar a vida", "Reparar", "Restaurar la salud" },
            new[] { "Destroy", "Remove it", "Destruir", "Remover", "Destruir", "Eliminar" },
            new[] { "Sell energy", "Sell the stored energy", "Vender energia", "Vender a energia guardada", "Vender energía", "Vender la energía guardada" },
            new[] { "Travel", "Fly to the other map", "Viajar", "Voar para o outro mapa", "Viajar", "Volar al otro mapa" },
            new[] { "Wind speed", "Current wind", "Velocidade do vento", "Vento atual", "Velocidad del viento", "Viento actual" },
            new[] { "Water wheel", "Add a water wheel", "Roda d'água", "Adicionar uma roda d'água", "Rueda de agua", "Añadir una rueda de agua" },
        };
        home.buttons = new UIHomeWindow.Buttons[texts.Length];
        // Example: row 4 takes the icon named after Items value 4 and the title "Travel".
        for (int i = 0; i < texts.Length; i++)
            home.buttons[i] = new UIHomeWindow.Buttons
            {
                icon = Icon(((UIHomeWindow.Items)i).ToString()), icon_Color = Color.white, icon_BackgroundColor = Color.black, backgroundColor = Color.white,
                textData = new UIHomeWindow.TextData
                {
                    EN_Text = new[] { texts[i][0], texts[i][1] }, PT_Text = new[] { texts[i][2], texts[i][3] }, ES_Text = new[] { texts[i][4], texts[i][5] }
                }
            };

        // 1, 2: input and output cables.
        for (int i = 0; i < 2; i++)
        {
            // The first pass makes the green input page and the second the red output page.
            Transform page = Rect(pages, i == 0 ? "Input" : "Output", 800, 600);
            InputOutputWindow window = page.gameObject.AddComponent<InputOutputWindow>();
            window.inputWindow = i == 0;
            window.texts = new[] { Txt(page, "Title"), Txt(page, "ListTitle") };
            window.hintText = Txt(page, "Hint");
            window.uiPrefab = connectionRowPrefab;
            window.Container = Rect(page, "List");
            window.mainColor = i == 0 ? Color.green : Color.red;
            // The "+" button is wired persistently to that page's own AddConnectionButton.
            window.addConnectionButton = Btn(page, "AddConnection", window.AddConnectionButton, "+").gameObject;
        }

        // 3: harbour orders.
        ShipOrdersWindow orders = Ui<ShipOrdersWindow>(pages, "Orders", 0, 0, 800, 600);
        orders.buyWindow = Rect(orders.transform, "Buy").gameObject;
        // The buy view has three title and value pairs; the progress view below has three more.
        orders.infoTitles = new Text[3];
        orders.infoValues = new Text[3];
        for (int i = 0; i < 3; i++)
        {
            orders.infoTitles[i] = Txt(orders.buyWindow.transform, "InfoTitle" + i);
            orders.infoValues[i] = Txt(orders.buyWindow.transform, "InfoValue" + i);
        }
        orders.ConfirmButton = Btn(orders.buyWindow.transform, "Confirm", null, "OK");
        orders.ResetButton = Btn(orders.buyWindow.transform, "Reset", null, "Reset");
        Transform itemsScroll = Rect(orders.buyWindow.transform, "Scroll");
        itemsScroll.gameObject.AddComponent<ScrollRect>();
        orders.container = Rect(itemsScroll, "Items");
        orders.uiPrefab = shipRowPrefab;
        // The columns are pt, es, en, unlike the left menu's pt, en, es. The row order follows
        // Porto.stackItem, which also names the icons; uranium, row 3, costs 25.
        string[,] fuels = { { "Carvão", "Carbón", "Coal" }, { "Petróleo", "Petróleo", "Oil" }, { "Gás natural", "Gas natural", "Natural gas" }, { "Urânio", "Uranio", "Uranium" } };
        int[] fuelPrices = { 1, 3, 4, 25 };
        orders.shipItems = new ShipOrdersWindow.ShipItem[4];
        for (int i = 0; i < 4; i++)
            orders.shipItems[i] = new ShipOrdersWindow.ShipItem
            { name_pt = fuels[i, 0], name_es = fuels[i, 1], name_en = fuels[i, 2], icon = Icon(((Porto.stackItem)i).ToString()), price = fuelPrices[i] };
        orders.progressWindow = Rect(orders.transform, "Progress").gameObject;
        orders.refundButton = Btn(orders.progressWindow.transform, "Refund", null, "Refund");
        orders.prgInfoTitles = new Text[3];
        orders.prgInfoValues = new Text[3];
        for (int i = 0; i < 3; i++)
        {
            orders.prgInfoTitles[i] = Txt(orders.progressWindow.transform, "InfoTitle" + i);
            orders.prgInfoValues[i] = Txt(orders.progressWindow.transform, "InfoValue" + i);
        }
        orders.fillTimer = Img(orders.progressWindow.transform, "Timer");
        orders.prgContainer = Rect(orders.progressWindow.transform, "Items");
        orders.prgPrefab = shipProgressPrefab;
        // The ship icon is created at x -235, the same as targetPos, while startPos is +235.
        orders.shipIcon = Ui<RectTransform>(orders.progressWindow.transform, "Ship", -235, 0);
        orders.startPos = new Vector2(235, 0);
        orders.targetPos = new Vector2(-235, 0);
        orders.progressWindow.SetActive(false);
        orders.lockScreen = Rect(orders.transform, "Lock").gameObject;
        orders.lockScreenFillImage = Img(orders.lockScreen.transform, "Fill");
        // The progress view and the lock screen both start hidden, so the buy view shows first.
        orders.lockScreen.SetActive(false);

        // 4: dam.
        UIBarragem dam = Ui<UIBarragem>(pages, "Dam", 0, 0, 800, 600);
        // Two dam water rects and two river water rects.
        dam.bWater = new[] { Ui<RectTransform>(dam.transform, "DamWater0"), Ui<RectTransform>(dam.transform, "DamWater1") };
        dam.rWater = new[] { Ui<RectTransform>(dam.transform, "RiverWater0"), Ui<RectTransform>(dam.transform, "RiverWater1") };
        dam.bFillText = Txt(dam.transform, "Fill");
        dam.controleVazao = Bar(dam.transform, "FlowRate", 0, 1);
        dam.vazaoText = Txt(dam.transform, "FlowRateText");

        // 5: furnace.
        SteamTechWindow furnace = Ui<SteamTechWindow>(pages, "Furnace", 0, 0, 800, 600);
        furnace.fuelText = Txt(furnace.transform, "FuelTitle");
        furnace.statusText = Txt(furnace.transform, "Status");
        furnace.onOffButton = Btn(furnace.transform, "OnOff");
        // onOffImage is the OnOff button's own Image.
        furnace.onOffImage = furnace.onOffButton.GetComponent<Image>();
        furnace.gearImage = Img(furnace.transform, "Gear");
        furnace.changeButton = Btn(furnace.transform, "ChangeFuel");
        furnace.itemIconImage = Img(furnace.transform, "FuelIcon");
        furnace.itemNameText = Txt(furnace.transform, "FuelName");
        furnace.itemStorageText = Txt(furnace.transform, "FuelStock");

        // 6: nuclear plant.
        NuclearTechWindow nuclear = Ui<NuclearTechWindow>(pages, "Nuclear", 0, 0, 800, 600);
        nuclear.temperatureSlider = Bar(nuclear.transform, "Temperature", 0, 1);
        // The Fill image is a child of the temperature slider.
        nuclear.sliderFill = Img(nuclear.temperatureSlider.transform, "Fill");
        nuclear.temperatureText = Txt(nuclear.transform, "TemperatureTitle");
        nuclear.lowTemperatureText = Txt(nuclear.transform, "Low");
        nuclear.highTemperatureText = Txt(nuclear.transform, "High");
        nuclear.fuelText = Txt(nuclear.transform, "FuelTitle");
        nuclear.itemNameText = Txt(nuclear.transform, "FuelName");
        nuclear.itemValueText = Txt(nuclear.transform, "FuelStock");
        nuclear.stepFuelText = Txt(nuclear.transform, "StepTitle");
        nuclear.stepFuelValueText = Txt(nuclear.transform, "Step");
        nuclear.addButton = Btn(nuclear.transform, "Add", null, "+");
        nuclear.subtractButton = Btn(nuclear.transform, "Subtract", null, "-");
        nuclear.statusText = Txt(nuclear.transform, "Status");
        nuclear.onOffButton = Btn(nuclear.transform, "OnOff");
        nuclear.onOffImage = nuclear.onOffButton.GetComponent<Image>();
        nuclear.gearImage = Img(nuclear.transform, "Gear");
        // The nuclear page and the storage page both link to the same orders page.
        nuclear.shipWindow = orders;

        // 7: harbour storage, one row per fuel.
        HarborStorageWindow storage = Ui<HarborStorageWindow>(pages, "Storage", 0, 0, 800, 600);
        storage.ordersWindow = orders;
        storage.listParent = Rect(storage.transform, "List");
        // Four fuel rows made in place under List, without amount buttons and not from the prefab.
        for (int i = 0; i < 4; i++) ShipRow("Fuel" + i, false, storage.listParent);
        storage.containerCountTitle = Txt(storage.transform, "ContainersTitle");
        storage.containerCount = Txt(storage.transform, "Containers");
        return panel;
    }

    // One group of balloons per Tutorial.Tutoriais value, in the enum's order.
    static void Tutorials(Transform canvas, Button buildButton)
    {
        // The Tutorial sits on a full-screen Image, and each group below is a child of it.
        Tutorial tutorial = Ui<Image>(canvas, "Tutorial", 0, 0, 1920, 1080).gameObject.AddComponent<Tutorial>();
        // Each group holds balloon 0 in EN, PT and ES, then balloon 1. Index 3*b plus the language
        // picks the text, so b = 1 reads 3, 4 and 5.
        string[][] groups =
        {
            new[] { "Welcome! Sell energy to earn money.", "Bem-vindo! Venda energia para ganhar dinheiro.", "¡Bienvenido! Vende energía para ganar dinero.",
                    "Open the building menu.", "Abra o menu de construções.", "Abre el menú de construcciones." },
            new[] { "Drag the building to a free spot.", "Arraste a construção para um lugar livre.", "Arrastra la construcción a un lugar libre.",
                    "Press OK to build it.", "Aperte OK para construir.", "Pulsa OK para construirla." },
            new[] { "This panel shows the building.", "Este painel mostra a construção.", "Este panel muestra la construcción.",
                    "Use the tabs to connect cables.", "Use as abas para conectar cabos.", "Usa las pestañas para conectar cables." },
        };
        for (int g = 0; g < groups.Length; g++)
        {
            // Group objects take the enum's names, so group 0 is named after Tutorial.Tutoriais
            // value 0.
            Transform group = Rect(tutorial.transform, ((Tutorial.Tutoriais)g).ToString());
            for (int b = 0; b < 2; b++)
            {
                TutorialBalloon balloon = Ui<Image>(group, "Balloon" + b, 0, 0, 500, 200).gameObject.AddComponent<TutorialBalloon>();
                balloon.text = Txt(balloon.transform, "Text");
                balloon.en_Text = groups[g][3 * b];
                balloon.ptbr_Text = groups[g][3 * b + 1];
                balloon.es_Text = groups[g][3 * b + 2];
                // Empty arrays and fresh events, so none of these fields is left null.
                balloon.blockButtons = new Button[0];
                balloon.onStart = new Button.ButtonClickedEvent();
                balloon.onEnd = new Button.ButtonClickedEvent();
                // The Basic group's second balloon uses the Build button instead of a button of
                // its own; every other balloon gets a Button with a "Label" text.
                if (g == (int)Tutorial.Tutoriais.Basic && b == 1)
                    balloon.forceButton = buildButton;
                else
                {
                    balloon.button = Btn(balloon.transform, "Button");
                    balloon.buttonText = Txt(balloon.button.transform, "Label");
                }
                // Only the first balloon of the BuildingPanel group is set on by script, and only
                // its second tracks the first transformer.
                balloon.setOnScript = g == (int)Tutorial.Tutoriais.BuildingPanel && b == 0;
                if (g == (int)Tutorial.Tutoriais.BuildingPanel && b == 1)
                    balloon.trackBuilding = TutorialBalloon.TrackBuilding.FirstTransformer;
            }
        }
    }

    // ---------------------------------------------------------------- scene 3: shared by both maps

    static void BuildShared()
    {
        // BuildGame runs first, so the manager and the interface exist before the world objects
        // made below.
        BuildGame();

        // The two prebuilt centrals, map 1's first.
        Transform centrals = New("Centrals").transform;
        // Map 1's central stands at (140, 0, 255) and map 2's at (300, 0, 360). Both live in the
        // shared scene, and builtMapIndex records which map each belongs to.
        Central(centrals, 1, 140, 255);
        Central(centrals, 2, 300, 360);

        // The camera rig: rig / pivot / wall pass / camera; its pose is map 1's start.
        GameObject rig = New("CameraRig", null, 115.8262f, 0, 296.8188f);
        rig.transform.eulerAngles = new Vector3(0, -220, 0);
        // Drag 5 on the rig's Rigidbody; the sphere collider is added disabled.
        Add<Rigidbody>(rig).drag = 5;
        Add<SphereCollider>(rig).enabled = false;
        CameraTouchControl touch = Add<CameraTouchControl>(rig);
        // The camera distance is kept between 20 and 150.
        touch.minCameraDistance = 20;
        touch.maxCameraDistance = 150;
        // The pivot stands about 84.5 up and tilts about 46 degrees on x.
        Transform pivot = New("Pivot", rig.transform, 0, 84.47601f, 0).transform;
        pivot.localEulerAngles = new Vector3(-45.906f, -0.012f, -0.2f);
        GameObject wallPassObject = New("WallPass", pivot);
        // The wall pass is turned 90 degrees on x. The camera sits 45 back along its local z, the
        // same as the wall pass's maxDistance of 45.
        wallPassObject.transform.localEulerAngles = new Vector3(90, 0, 0);
        CameraWallPass wallPass = Add<CameraWallPass>(wallPassObject);
        wallPass.zAxis = true;
        wallPass.sphereRadius = 1;
        wallPass.maxDistance = 45;
        wallPass.distanceFromWall = 2;
        wallPass.movementSmoothness = 5;
        // Tagged MainCamera. This camera is the one that renders into the World raw image below.
        Camera camera = Add<Camera>(New("Main Camera", wallPassObject.transform, 0, 0, -45, "MainCamera"));

        // The rain stands at (500, 150, 500), with its particle system on the same object.
        GameObject rainObject = New("Rain", null, 500, 150, 500);
        Chuva rain = Add<Chuva>(rainObject);
        rain._Chuva = Add<ParticleSystem>(rainObject);
        rain.Light_Trovao = New("Lightning", rainObject.transform, 0, 100, 0);
        Add<Light>(rain.Light_Trovao);
        // The lightning light is 100 above the rain and starts hidden.
        rain.Light_Trovao.SetActive(false);
        rain.Chuva_Audio = Clip("Rain");
        rain.Relampagos = new[] { Clip("Thunder1"), Clip("Thunder2") };
        rain.Raios = new[] { Clip("Lightning1"), Clip("Lightning2") };
        // The rain is given only the shared building material.
        rain.Materials = new[] { buildingMaterial };

        Add<WindControl>(New("Wind"));

        // Map 2's river and dam water: RiverController shows its children on map 2 only.
        GameObject riverObject = New("River", null, 500, 0, 0);
        RiverController river = Add<RiverController>(riverObject);
        // The river water's height runs from -5 to -1, and the dam's maximum is 8 at level 0 and
        // 10 at level 1.
        river.minHeight = -5;
        river.maxHeight = -1;
        river.maxHeightLVL0 = 8;
        river.maxHeightLVL1 = 10;
        // In world terms this is (500, -5, 500). The box is 40 wide and 1000 long, tagged River,
        // with its top at y -5.
        GameObject riverWater = New("RiverWater", riverObject.transform, 0, -5, 500, "River");
        Box(riverWater, new Vector3(0, -0.5f, 0), new Vector3(40, 1, 1000));
        river.aguaRio = riverWater.transform;
        // DamWater stands at world z 60. Flood0 is there, and Flood1 is 50 further back at z 10;
        // both start hidden.
        river.aguaBarrada = New("DamWater", riverObject.transform, 0, -5, 60).transform;
        New("Flood0", river.aguaBarrada, 0, 0, 0).SetActive(false);
        New("Flood1", river.aguaBarrada, 0, 0, -50).SetActive(false);
        river.pathParent = New("RiverPath", riverObject.transform).transform;
        // i <= 10 gives 11 points from z 0 to 1000, 100 apart, the length of the river water.
        for (int i = 0; i <= 10; i++) New("Point" + i, river.pathParent, 0, 0, 100 * i);

        RectTransform hud = Ui<RectTransform>(null, "HUD", 0, 0, 1920, 1080);
        hud.gameObject.AddComponent<Canvas>();
        // The World raw image fills the HUD, and the TextureRenderController is given the main
        // camera and this raw image.
        RawImage world = Ui<RawImage>(hud, "World", 0, 0, 1920, 1080);
        TextureRenderController render = world.gameObject.AddComponent<TextureRenderController>();
        render.renderCamera = camera;
        render.rawImage = world;
        Image skyFog = Img(hud, "SkyFog");
        // The sky fog is white with alpha 0, so it starts invisible.
        skyFog.color = new Color(1, 1, 1, 0);
        // The CameraMode button calls ChangeMode, and its Image is the one given the rotate and
        // move sprites.
        touch.buttonImage = Btn(hud, "CameraMode", touch.ChangeMode).GetComponent<Image>();
        touch.rotateSprite = Icon("Rotate");
        touch.moveSprite = Icon("Move");

        GameObject sun = New("Sun", null, 0, 300, 0);
        Add<Light>(sun);
        DayManager day = Add<DayManager>(sun);
        CicloDiaNoite cycle = Add<CicloDiaNoite>(sun);
        cycle.estrelas = Particles(sun.transform, "Stars");
        // The stars play one 60 s timeline: fading in up to 30 s, out after it.
        ParticleSystem.MainModule stars = cycle.estrelas.main;
        stars.loop = false;
        stars.duration = 60;
        cycle.skyFogImage = skyFog;
        cycle.renderCameraColor = camera;
        cycle.birdsDayTime = Clip("Birds");
        cycle.cricketsNightTime = Clip("Crickets");
        day.sprite_sol = Icon("Sun");
        day.sprite_chuva = Icon("Rain");
        day.sprite_tempestade = Icon("Storm");
        day.Icone_Tempo = Img(hud, "Weather");
        // The weather icon starts on the sun sprite.
        day.Icone_Tempo.sprite = day.sprite_sol;
        day._DisplayDias = Txt(hud, "Day");
        day._DisplayHorario = Txt(hud, "Clock");
        day._DisplayPrevisaoTempo = Txt(hud, "Forecast");
        day.ObjChuva = rainObject;
        // The ">>" button calls the day cycle's ButtonSkipTime.
        Btn(hud, "SkipTime", cycle.ButtonSkipTime, ">>");

        // The land plot buttons; FieldsData of the loaded map hands over its plots. Off until the plots button.
        PurchaseField fields = Ui<PurchaseField>(hud, "Plots");
        // Areas starts as three empty slots and Terrain as an empty array, while Prices are map
        // 1's. ConfirmationWindowIndex 4 is the Confirmation panel of scene 3's windows.
        fields.enabled = false;
        fields.Areas = new Transform[3];
        fields.Prices = Map1Prices;
        fields.Terrain = new PurchaseField.Fences[0];
        fields.ConfirmationWindowIndex = 4;
        for (int i = 0; i < 3; i++)
        {
            // Three plot buttons, each with a label, an icon and a price tag holding a "Value"
            // text.
            Button plot = Btn(fields.transform, "Plot" + i);
            Txt(plot.transform, "Label");
            Img(plot.transform, "Icon");
            Txt(Img(plot.transform, "Price").transform, "Value");
        }
        fields.Money_UI = Img(hud, "PlotMoney").gameObject;
        Txt(fields.Money_UI.transform, "Value");
        fields.Research_UI = Img(hud, "PlotResearch").gameObject;
        Txt(fields.Research_UI.transform, "Value");
        // PlotsButton calls ButtonEnable on the plots.
        Btn(hud, "PlotsButton", fields.ButtonEnable);
    }

    static void Central(Transform parent, int map, float x, float z)
    {
        // A 12-unit cube resting on the origin, tagged like the placed buildings.
        GameObject g = New("ElectricCentral" + map, parent, x, 0, z, "PlaceableObject");
        Box(g, new Vector3(0, 6, 0), new Vector3(12, 12, 12));
        Add<MeshRenderer>(New("Model", g.transform)).material = buildingMaterial;
        ElectricCentral central = Add<ElectricCentral>(g);
        central.build = CentralBuild;
        central.builtMapIndex = map;
        // Four inputs on the -x face at z -3, -1, 1 and 3; the central has no outputs.
        central.InputCableConnector = Connectors(g.transform, "Input", 4, -6);
        central.OutputCableConnector = new Transform[0];
    }

    // ---------------------------------------------------------------- scenes 1 and 2: the maps

    static readonly int[] Map1Prices = { 20000, 35000, 50000 }, Map2Prices = { 30000, 45000, 60000 };

    static void BuildMap1()
    {
        // The land's top is at y 1, above the y 0 that PlaceableObject takes when no water is hit.
        GameObject terrain = New("Terrain", null, 0, 0, 0, "Terrain");
        // The box's centre is at y -4 and it is 10 high, so it spans y -9 to 1, and x and z 0 to
        // 1000.
        Box(terrain, new Vector3(500, -4, 500), new Vector3(1000, 10, 1000));
        GameObject ocean = New("Ocean", null, 0, -1, 0, "Ocean");
        // The ocean object stands at y -1 and its box is offset -0.5, so it spans y -2 to -1 and x
        // -2000 to 0, west of the land, and z -1000 to 2000.
        Box(ocean, new Vector3(-1000, -0.5f, 500), new Vector3(2000, 1, 3000));

        // Three plots priced 20000, 35000 and 50000, the same array the plot buttons start with.
        Plots(new[] { new Vector3(330, 0, 250), new Vector3(330, 0, 350), new Vector3(230, 0, 450) }, Map1Prices);
        // Three trees and two rocks, named Tree0 to Tree2 and then Rock3 and Rock4.
        TreesAndRocks(new[] { new Vector3(175, 0, 300), new Vector3(185, 0, 315), new Vector3(165, 0, 325) },
            new[] { new Vector3(110, 0, 335), new Vector3(95, 0, 345) });
        Harbor();
        Details();
    }

    static void BuildMap2()
    {
        // Two banks and the river bed between them (the river's water is in scene 3).
        Transform terrain = New("Terrain").transform;
        // The banks span x 0 to 480 and 520 to 1000, both with their top at y 1. The bed fills the
        // 40-wide gap between them, with its top at y -8.
        Box(New("WestBank", terrain, 0, 0, 0, "Terrain"), new Vector3(240, -4, 500), new Vector3(480, 10, 1000));
        Box(New("EastBank", terrain, 0, 0, 0, "Terrain"), new Vector3(760, -4, 500), new Vector3(480, 10, 1000));
        Box(New("RiverBed", terrain, 0, 0, 0, "Terrain"), new Vector3(500, -13, 500), new Vector3(40, 10, 1000));

        Plots(new[] { new Vector3(360, 0, 320), new Vector3(380, 0, 420), new Vector3(260, 0, 520) }, Map2Prices);
        TreesAndRocks(new[] { new Vector3(220, 0, 350), new Vector3(230, 0, 335) }, new[] { new Vector3(255, 0, 320) });
        // The heliport's scene copy stands at (240, 0, 420) under a "Heliport" root, so it takes
        // its build from Catalogue[8].
        Heliport(240, 420, New("Heliport").transform);
        Details();
    }

    // Unbought plots: colliders under "Terrenos" block building on them; fences stand between neighbours.
    static void Plots(Vector3[] positions, int[] prices)
    {
        // Roots for the plot areas and their fences.
        Transform areas = New("Terrenos").transform;
        Transform fences = New("Fences").transform;
        FieldsData data = Add<FieldsData>(New("FieldsData"));
        data.Areas = new Transform[positions.Length];
        data.Prices = prices;
        data.Terrain = new PurchaseField.Fences[positions.Length];
        // One fence more than there are plots: plot i uses fences i and i+1, so neighbours share
        // one. With three plots, plot 1 has fences 1 and 2.
        GameObject[] fence = new GameObject[positions.Length + 1];
        for (int i = 0; i <= positions.Length; i++) fence[i] = New("Fence" + i, fences);
        for (int i = 0; i < positions.Length; i++)
        {
            GameObject area = New("Area" + i, areas, positions[i].x, positions[i].y, positions[i].z, "PlaceableObject");
            // A 100 by 100 box, 2 high and centred on the plot's position, tagged PlaceableObject.
            Box(area, Vector3.zero, new Vector3(100, 2, 100));
            data.Areas[i] = area.transform;
            data.Terrain[i] = new PurchaseField.Fences { Fence = new[] { fence[i], fence[i + 1] } };
        }
    }

    static void TreesAndRocks(Vector3[] trees, Vector3[] rocks)
    {
        RockTreeData data = Add<RockTreeData>(New("RockTreeData"));
        data.treeTransform = New("Trees", data.transform).transform;
        data.rockTransform = New("Rocks", data.transform).transform;
        data.removeTreeClip = Clip("TreeFall");
        data.removeRockClip = Clip("RockSink");
        // One loop over both lists, trees first. Rock names carry on the count, so map 2 gives
        // Tree0, Tree1 and Rock2.
        for (int i = 0; i < trees.Length + rocks.Length; i++)
        {
            bool tree = i < trees.Length;
            Vector3 p = tree ? trees[i] : rocks[i - trees.Length];
            GameObject g = New((tree ? "Tree" : "Rock") + i, tree ? data.treeTransform : data.rockTransform, p.x, p.y, p.z, "PlaceableObject");
            // Trees get a 4 by 10 by 4 box centred 5 up; rocks get a 6 by 4 by 6 box centred 2 up.
            Box(g, new Vector3(0, tree ? 5 : 2, 0), tree ? new Vector3(4, 10, 4) : new Vector3(6, 4, 6));
            RemovableSceneObject removable = Add<RemovableSceneObject>(g);
            removable.build = tree ? TreeBuild : RockBuild;
            removable.SceneObjectType = tree ? RemovableSceneObject.SceneObject.Tree : RemovableSceneObject.SceneObject.Rock;
        }
    }

    // The harbour on map 1's coast and its ship; the ship's paths are the files under Resources/Paths.
    static void Harbor()
    {
        // The ship starts at (-54, -1, 316), at the ocean's top on map 1's western water.
        GameObject ship = New("Ship", null, -54, -1, 316);
        Navio navio = Add<Navio>(ship);
        navio.audioSrc = Add<AudioSource>(ship);
        // The horn clip is set but does not play on awake.
        navio.audioSrc.playOnAwake = false;
        navio.audioSrc.clip = Clip("ShipHorn");
        // Child 0, the hull, is shown only while the ship moves; the decks the containers stack on are not in it.
        New("Hull", ship.transform);
        Particles(ship.transform, "Wake");
        navio.containerPrefab = containerPrefab;
        navio.containerTextures = new[] { Resources.Load<Texture>("Containers/Red"), Resources.Load<Texture>("Containers/Blue"), Resources.Load<Texture>("Containers/Green") };
        // The offsets the Navio uses when stacking containers: 2.6 up and 6.1 forward.
        navio.yAxisUp = 2.6f;
        navio.zAxisForward = 6.1f;
        // Three decks, each 3 wide and 3 high.
        navio.containerArea = ContainerAreas(ship.transform, "Deck", 3, 3, 3);

        // The Porto stands at (15, 0, 300) under a "Harbor" root, tagged so it can be tapped.
        GameObject porto = New("Porto", New("Harbor").transform, 15, 0, 300, "PlaceableObject");
        Box(porto, new Vector3(0, 5, 0), new Vector3(20, 10, 30));
        Porto harbor = Add<Porto>(porto);
        harbor.build = HarborUpgrade;
        harbor.sprites = new[] { Icon("Harbor1"), Icon("Harbor2"), Icon("Harbor3") };
        // Harbour levels 1, 2 and 3 have 2, 3 and 4 container areas, each 3 by 3.
        harbor.containerAreaLVL1 = ContainerAreas(New("Level1", porto.transform).transform, "Area", 2, 3, 3);
        harbor.containerAreaLVL2 = ContainerAreas(New("Level2", porto.transform).transform, "Area", 3, 3, 3);
        harbor.containerAreaLVL3 = ContainerAreas(New("Level3", porto.transform).transform, "Area", 4, 3, 3);
        harbor.toPathLVL3 = new[] { "ToHarbor0", "ToHarbor1" };
        harbor.fromPathLVL3 = new[] { "FromHarbor0", "FromHarbor1" };
    }

    static Navio.ContainerArea[] ContainerAreas(Transform parent, string name, int count, int width, int height)
    {
        Navio.ContainerArea[] areas = new Navio.ContainerArea[count];
        for (int i = 0; i < count; i++)
            areas[i] = new Navio.ContainerArea { startPoint = New(name + i, parent, 4 * i).transform, maxWidth = width, maxHeight = height };
        return areas;
    }

    // Small scenery that DetailDistance shows by quality and camera distance.
    static void Details()
    {
        // Two groups, Grass_Low and Bushes_Medium, each holding three detail objects.
        DetailDistance details = Add<DetailDistance>(New("Details"));
        details.details = new Transform[2];
        string[] names = { "Grass_Low", "Bushes_Medium" };
        for (int i = 0; i < 2; i++)
        {
            details.details[i] = New(names[i], details.transform).transform;
            // Each group's details stand at x 150, 190 and 230; the grass row is at z 300 and the
            // bushes at z 330.
            for (int j = 0; j < 3; j++) New("Detail" + j, details.details[i], 150 + 40 * j, 0, 300 + 30 * i);
        }
    }
}
