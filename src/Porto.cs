/*
 * Runs a harbor that keeps delivered goods both as per-item totals and as container objects in the
 * areas of its current level, 1 to 3. An order placed through SucessSold starts a countdown;
 * HarborStaticUpdate ticks the static timers, dispatches the ship when the countdown ends and
 * announces arrival, and the instance Update unloads the ship once it is at the harbor. Unloading
 * moves containers into the areas, adds the goods to storage and splits them into per-container
 * amounts, which GetFromStorage later draws down smallest first. Order, timer, path and
 * container-value state is static, so it outlives harbor instances; GetDataToSave and
 * LoadSavedData write and read it in one fixed byte order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static GameManagerClasses;

public class Porto : PObject_Base {
    [Header("Icons")]
    public Sprite[] sprites;

    [Header("Container Storage")]
    public Navio.ContainerArea[] containerAreaLVL1;
    public Navio.ContainerArea[] containerAreaLVL2;
    public Navio.ContainerArea[] containerAreaLVL3;

    /// <summary>
    /// Units per container for each stackItem index: Coal holds 5000, and Oil, NaturalGas and
    /// Nuclear hold 1000 each.
    /// </summary>
    private static int[] containerCapacity = { 5000, 1000, 1000, 1000 };

    /// <summary>
    /// One stored container: how much of its item it still holds.
    /// </summary>
    private class InsideContainerData {
        public int value;
        public stackItem item;

        public InsideContainerData(int value, stackItem item) {
            this.value = value;
            this.item = item;
        }
    }

    public enum stackItem {
        Coal,
        Oil,
        NaturalGas,
        Nuclear,
        /// <summary>
        /// Not an item: its value, 4, is the item count and sizes storage and the other per-item
        /// arrays.
        /// </summary>
        Length
    }

    /// <summary>
    /// Remaining content of each stored container, in the order they were unloaded. Static, so it
    /// persists across harbor instances; a load replaces it.
    /// </summary>
    static List<InsideContainerData> containerInsideValue = new List<InsideContainerData>();

    /// <summary>
    /// Last harbor byte snapshot, taken by GetDataToSave or LoadSavedData;
    /// SaveCurrentProgress(true) restores from it.
    /// </summary>
    private static byte[] currentSave;

    public Navio ship;
    private bool shipUnloaded = false;
    /// <summary>
    /// Total stored amount per stackItem; the container objects and containerInsideValue track the
    /// same goods container by container.
    /// </summary>
    public int[] storage = new int[(int)stackItem.Length];
    private int currentLevel = 1;

    /// <summary>
    /// Trip time of each path to the harbor, indexed by selectedPathToHarbor.
    /// </summary>
    public float[] timeToHarbor = { 87.5f, 38.7f };

    private int currentShippingPrice = 0;
    /// <summary>
    /// Amounts per item of the order on its way; null when no order is pending.
    /// </summary>
    private static int[] shippingIncoming = null;
    /// <summary>
    /// Countdown before the ship leaves for the harbor; -5 marks no countdown, and IsShipInProgress
    /// treats any value of 0 or more as running.
    /// </summary>
    private static float timeRemaining = -5;
    private static float initialTime = -1;
    /// <summary>
    /// Countdown until arrival, covering the wait plus the trip; -1 means nothing pending. Update
    /// unloads once it is 0.5 or less.
    /// </summary>
    public static float globalShippingTimeInfo = -1;
    private static bool shipIsComing = false;
    private bool startedShipUnload = false;
    private int loadedPathLevel = 1;
    public int[] GetContainerCapacity() { return containerCapacity; }
    protected override void Start() {
        base.Start();

        notification = FindObjectOfType<Notification>();

        ship = FindObjectOfType<Navio>();

        // Paths are static, so they load once and are kept across instances until nulled.
        if (toPath == null) {
            LoadPaths(currentLevel);
        }

        LoadIcon(currentLevel);

        // Fallback when storage was set to null: 200 of NaturalGas, index 2, and nothing else.
        if (storage == null) {
            storage = new int[] { 0, 0, 200, 0 };
        }

        // Each area is set up with the ship's axes before any container is added or loaded into
        // it.
        for (int i = 0; i < containerAreaLVL1.Length; i++) {
            containerAreaLVL1[i].Init(ship.yAxisUp, ship.zAxisForward);
        }

        for (int i = 0; i < containerAreaLVL2.Length; i++) {
            containerAreaLVL2[i].Init(ship.yAxisUp, ship.zAxisForward);
        }

        for (int i = 0; i < containerAreaLVL3.Length; i++) {
            containerAreaLVL3[i].Init(ship.yAxisUp, ship.zAxisForward);
        }

        // Children are the harbor models by level, in order; only child currentLevel - 1 is left
        // active.
        for (int i = 0; i < transform.childCount; i++) {
            transform.GetChild(i).gameObject.SetActive(false);
        }

        transform.GetChild(currentLevel - 1).gameObject.SetActive(true);
    }

    protected override void OnDestroy() {
        base.OnDestroy();
    }

    protected override void Update() {
        base.Update();

        // shipUnloaded makes this fire once per arrival; UnloadShip clears it again through a
        // later scheduled callback.
        if (Navio.IsOnHarbor() && !shipUnloaded && globalShippingTimeInfo <= 0.5f) {
            shipUnloaded = true;
            UnloadShip();
        }
    }

    #region Ship Control

    /// <summary>
    /// Built on first use and kept in static fields, so every harbor instance reuses the same
    /// lambdas.
    /// </summary>
    private static Action<Navio.ContainerArea[]> removeLastContainer;
    private static Action<Navio.ContainerArea[], Transform> addContainerToArea;
    void RemoveLastContainer() {
        if (removeLastContainer == null) {
            // Walks the areas while each holds containers; at the first empty area it destroys a
            // container from the area before it, or from area 0 when the first is empty, and if
            // none is empty it destroys one from the last area. For example, counts 6, 4, 0
            // destroy one container from area 1.
            removeLastContainer = (c) => {
                int lastFilled = 0;

                for (int i = 0; i < c.Length; i++) {
                    if (c[i].GetContainerCount() > 0) {
                        lastFilled = i;
                        continue;
                    } else {
                        Destroy(c[lastFilled].GetContainer().gameObject);
                        lastFilled = -1;
                        break;
                    }
                }

                if (lastFilled != -1) {
                    Destroy(c[lastFilled].GetContainer().gameObject);
                }
            };
        }

        var func = removeLastContainer;

        // Levels 1 and 2 pick their own arrays; any other level uses the level 3 areas. The same
        // choice recurs throughout this class.
        if (currentLevel == 1) {
            func(containerAreaLVL1);
        } else if (currentLevel == 2) {
            func(containerAreaLVL2);
        } else {
            func(containerAreaLVL3);
        }
    }

    /// <summary>
    /// Sums containers over the current level's areas; HarborStorageWindow shows it against
    /// GetHarborMaxCapacity.
    /// </summary>
    public int GetCurrentContainerCount() {
        var count = 0;

        var func = new Action<Navio.ContainerArea[]>((area) => {
            for (int i = 0; i < area.Length; i++) {
                count += area[i].GetContainerCount();
            }
        });

        if (currentLevel == 1) {
            func(containerAreaLVL1);
        } else if (currentLevel == 2) {
            func(containerAreaLVL2);
        } else {
            func(containerAreaLVL3);
        }

        return count;
    }

    #endregion

    #region Getter / Setter

    /// <summary>
    /// False only while a ship is on its way.
    /// </summary>
    public bool CanUpgradeNow() {
        return !shipIsComing;
    }

    public int GetLevel() {
        return currentLevel;
    }

    /// <summary>
    /// Clamped to 0..initialTime, so the -5 idle value reads as 0.
    /// </summary>
    public float GetShipTimeRemaining() {
        return Mathf.Clamp(timeRemaining, 0, initialTime);
    }
    public int[] GetCurrentShipping() {
        return shippingIncoming;
    }

    /// <summary>
    /// True while the countdown runs (any value of 0 or more) or the ship is coming.
    /// </summary>
    public bool IsShipInProgress() {
        return timeRemaining >= 0 || shipIsComing ? true : false;
    }
    public float GetShipStartTime() {
        return initialTime;
    }

    /// <summary>
    /// Level is capped at 3. Every container is moved area by area into the next level; when an
    /// area refuses one, the same container goes to the next area.
    /// </summary>
    public void Upgrade() {
        if (currentLevel == 3)
            return;

        for (int i = 0; i < transform.childCount; i++) {
            transform.GetChild(i).gameObject.SetActive(false);
        }

        currentLevel++;
        Debug.Log("A");
        transform.GetChild(currentLevel - 1).gameObject.SetActive(true);

        LoadIcon(currentLevel);
        // Nulled so LoadPaths reloads the paths for the new level, as LoadSavedData does.
        toPath = null;
        // LoadPaths rebuilds both path arrays when either is null, so nulling toPath also reloads
        // fromPath; levels 1 and 2 get the offset, level 3 does not.
        LoadPaths(currentLevel);

        // targetArea is shared by all source areas, so filling resumes in the target area where
        // the previous source area left off.
        int targetArea = 0;
        if (currentLevel == 2) {

            targetArea = 0;
            for (int i = 0; i < containerAreaLVL1.Length; i++) {
                // An index past the end of the target areas throws here; the exception is logged
                // and that container, already taken from its area, is left where it stands.
                for (Transform c = containerAreaLVL1[i].GetContainer(); c != null; c = containerAreaLVL1[i].GetContainer())
                try {
                    if (!containerAreaLVL2[targetArea].AddContainer(c)) {
                        targetArea++;
                        containerAreaLVL2[targetArea].AddContainer(c);
                    }
                } catch {
                    Debug.Log("Deu pau");
                }
                Debug.Log("Loop2");
            }
        } else if (currentLevel == 3) {
            targetArea = 0;
            for (int i = 0; i < containerAreaLVL2.Length; i++) {
                for (Transform c = containerAreaLVL2[i].GetContainer(); c != null; c = containerAreaLVL2[i].GetContainer())
                try {
                    if (!containerAreaLVL3[targetArea].AddContainer(c)) {
                        targetArea++;
                        containerAreaLVL3[targetArea].AddContainer(c);
                    }
                } catch {
                    Debug.Log("Deu pau");
                }
                Debug.Log("Loop3");
            }
        }

        Debug.Log("Ok");
    }

    /// <summary>
    /// Width times height summed over the current level's areas; for example areas of 4x3 and 5x2
    /// give 22. A level outside 1 to 3 yields 0.
    /// </summary>
    public int GetHarborMaxCapacity() {
        var total = 0;
        switch (currentLevel) {
            case 1:
                for (int i = 0; i < containerAreaLVL1.Length; i++) {
                    total += containerAreaLVL1[i].maxWidth * containerAreaLVL1[i].maxHeight;
                }
                break;
            case 2:
                for (int i = 0; i < containerAreaLVL2.Length; i++) {
                    total += containerAreaLVL2[i].maxWidth * containerAreaLVL2[i].maxHeight;
                }

                break;
            case 3:
                for (int i = 0; i < containerAreaLVL3.Length; i++) {
                    total += containerAreaLVL3[i].maxWidth * containerAreaLVL3[i].maxHeight;
                }
                break;
        }

        return total;
    }

    #endregion

    #region Data Control
    /// <summary>
    /// Counts one container per full or partial load of each item: {12000, 1500, 0, 0} needs 3 Coal
    /// and 2 Oil containers, 5 in all. Works on a clone, so the caller's array is left unchanged;
    /// zero and negative amounts add none.
    /// </summary>
    public static int GetContainersCount(int[] si) {
        int[] s = si.Clone() as int[];

        int[] totalType = new int[(int)stackItem.Length];
        int containers = 0;

        for (int i = 0; i < s.Length; i++) {
            while (s[i] > 0) {
                s[i] -= containerCapacity[i];

                if (s[i] < 0) {
                    totalType[i] += (containerCapacity[i] - (s[i] * -1));
                    s[i] = 0;
                } else {
                    totalType[i] += containerCapacity[i];
                }

                containers++;
            }
        }

        return containers;
    }

    /// <summary>
    /// Takes up to amount of item, returns what was really taken, and draws the same quantity from
    /// that item's containers, smallest first.
    /// </summary>
    public int GetFromStorage(stackItem item, int amount) {
        storage[(int)item] -= amount;
        // Short stock: with 300 stored and 500 asked, storage reaches -200, so amount becomes 300
        // and storage 0.
        if (storage[(int)item] < 0) {
            // Faltou
            amount += storage[(int)item];
            storage[(int)item] = 0;
        }

        int taken = amount;

        List<int> removeIndexes = new List<int>();
        // Collects the index of every container holding this item.
        for (int i = containerInsideValue.Count - 1; i >= 0; i--) {
            if (containerInsideValue[i].item == item && !removeIndexes.Contains(i)) {
                removeIndexes.Add(i);
            }
        }

        var sortedRemovers = removeIndexes.ToArray();
        // Bubble sort of those indexes by container value, ascending, so the smallest containers
        // are drawn down first.
        for (int i = 0; i < sortedRemovers.Length - 1; i++) {
            for (int j = 0; j < sortedRemovers.Length - i - 1; j++) {
                if (containerInsideValue[sortedRemovers[j]].value > containerInsideValue[sortedRemovers[j + 1]].value) {
                    var tmp = sortedRemovers[j];

                    sortedRemovers[j] = sortedRemovers[j + 1];
                    sortedRemovers[j + 1] = tmp;
                }
            }
        }

        // The array holds the same objects as the list, so lowering a value here changes the
        // shared entries.
        var copyContainerData = containerInsideValue.ToArray();
        // Example: Coal containers of 2000 and 5000, taking 3000: the 2000 one goes to -1000 and
        // is dropped with 1000 carried on, then the 5000 one drops to 4000 and the loop stops.
        for (int i = 0; i < sortedRemovers.Length; i++) {
            copyContainerData[sortedRemovers[i]].value -= amount;

            if (copyContainerData[sortedRemovers[i]].value < 0) {
                // Carries the shortfall on: the next container owes what this one lacked. For
                // example, if 700 is taken from a 500 container, value becomes -200 and amount
                // becomes 200.
                amount = -copyContainerData[sortedRemovers[i]].value;

                // Every dropped entry also removes one container object from the current level's
                // areas.
                copyContainerData[sortedRemovers[i]] = null;
                RemoveLastContainer();
            } else if (copyContainerData[sortedRemovers[i]].value > 0) {
                break;
            } else {
                copyContainerData[sortedRemovers[i]] = null;
                RemoveLastContainer();
                break;
            }
        }

        // Rebuilt without the dropped entries, keeping the order of the rest.
        containerInsideValue = new List<InsideContainerData>();
        for (int i = 0; i < copyContainerData.Length; i++) {
            if (copyContainerData[i] != null) {
                containerInsideValue.Add(copyContainerData[i]);
            }
        }

        return taken;
    }

    /// <summary>
    /// Splits the arrived order into per-container entries in item order: Coal 12000 adds 5000,
    /// 5000 and 2000. It works on shippingIncoming itself, driving each positive amount to zero, so
    /// it must run after those amounts are added to storage.
    /// </summary>
    void CalculateContainerValueUnloadOnly() {
        var si = shippingIncoming;

        for (int i = 0; i < si.Length; i++) {
            if (si[i] > 0) {
                si[i] -= containerCapacity[i];

                if (si[i] < 0) {
                    containerInsideValue.Add(new InsideContainerData(si[i] + containerCapacity[i], (stackItem)i));
                    si[i] = 0;
                } else {
                    containerInsideValue.Add(new InsideContainerData(containerCapacity[i], (stackItem)i));
                }
            } else {
                continue;
            }

            // Repeats the same item until its amount is used up; the else branch moves on without
            // this step.
            i--;
        }
    }

    /// <summary>
    /// Index into toPath and timeToHarbor of the path the current ship uses.
    /// </summary>
    static int selectedPathToHarbor = 0;
    private static EditorPathMaker.PathData[] toPath;
    [Header("Paths")]
    public string[] toPathLVL3;
    private static EditorPathMaker.PathData[] fromPath;
    /// <summary>
    /// toPathLVL3 and fromPathLVL3 name the path files LoadPaths reads, one path per entry.
    /// </summary>
    public string[] fromPathLVL3;
    /// <summary>
    /// Moves the ship's containers into the harbor areas at once, reveals them one by one through
    /// scheduled callbacks, then books the goods and sends the ship away.
    /// </summary>
    void UnloadShip() {
        if (ship == null) ship = FindObjectOfType<Navio>();

        startedShipUnload = true;

        if (notification == null) notification = FindObjectOfType<Notification>();

        // Containers expected for the order; this sizes the arrays and the number of reveal
        // callbacks.
        var containerCount = GetContainersCount(shippingIncoming);
        var hiddenIndex = 0;

        if (addContainerToArea == null) {
            // Places a container in the first area that accepts it; if none accepts, it is not
            // placed.
            addContainerToArea = (c, t) => {
                for (int j = 0; j < c.Length; j++) {
                    if (c[j].AddContainer(t)) {
                        break;
                    }
                }
            };
        }
        var func = addContainerToArea;

        var shipContainers = new GameObject[containerCount];
        var originals = new GameObject[containerCount];
        for (int i = 0; i < containerCount; i++) {
            var t = ship.GetContainer();
            if (t == null) {
                break;
            }
            // A copy stays at the original's place under its parent while the hidden original is
            // handed to an area.
            shipContainers[i] = Instantiate(t.gameObject, t.parent);
            originals[i] = t.gameObject;
            t.gameObject.SetActive(false);

            if (currentLevel == 1) {
                func(containerAreaLVL1, t);
            } else if (currentLevel == 2) {
                func(containerAreaLVL2, t);
            } else if (currentLevel == 3) {
                func(containerAreaLVL3, t);
            }
        }

        // Callback i is scheduled with i, the book-keeping one after the last with containerCount
        // + 2, and the shipUnloaded reset with containerCount + 6.
        for (int i = 1; i <= containerCount; i++) {
            StartCoroutine(WaitThenDo(i, () => {
                // Each run finds the first original still hidden, destroys its copy and shows the
                // original, so harbor containers appear one per callback.
                hiddenIndex = 0;

                if (originals[hiddenIndex] != null) {
                    while (originals[hiddenIndex].activeSelf) {
                        hiddenIndex++;
                    }

                    Destroy(shipContainers[hiddenIndex]);
                    originals[hiddenIndex].SetActive(true);
                }
            }));
        }

        var text = "Your order was delivered to the harbor.";
        if (GameManager.language == SystemLanguage.Portuguese) {
            text = "Sua encomenda foi entregue ao porto.";
        } else if (GameManager.language == SystemLanguage.Spanish) {
            text = "Su pedido fue entregado al puerto.";
        }

        StartCoroutine(WaitThenDo(containerCount + 2, () => {
            // Storage must take the order before CalculateContainerValueUnloadOnly, which zeroes
            // shippingIncoming in place.
            for (int i = 0; i < storage.Length; i++) {
                storage[i] += shippingIncoming[i];
            }

            CalculateContainerValueUnloadOnly();

            // Reset to zeros here; MoveAwayFromHarbor then sets it to null.
            shippingIncoming = new int[storage.Length];
            notification.DisplayNotification(text, Notification.Type.Hint);

            MoveAwayFromHarbor();
            startedShipUnload = false;
        }));

        StartCoroutine(WaitThenDo(containerCount + 6, () => {
            shipUnloaded = false;
        }));
    }

    private void LoadIcon(int level) {
        // The index is clamped to 0..2, so sprites needs three entries.
        build.Icon = sprites[Mathf.Clamp(level - 1, 0, 2)];
    }

    private void LoadPaths(int level) {
        // Rebuilds only when a path array is null; otherwise the loaded paths stay as they are.
        if (toPath == null || fromPath == null) {
            toPath = new EditorPathMaker.PathData[toPathLVL3.Length];

            for (int i = 0; i < toPathLVL3.Length; i++) {
                toPath[i] = EditorPathMaker.LoadPathFile(toPathLVL3[i]);
            }

            fromPath = new EditorPathMaker.PathData[fromPathLVL3.Length];

            for (int i = 0; i < fromPathLVL3.Length; i++) {
                fromPath[i] = EditorPathMaker.LoadPathFile(fromPathLVL3[i]);
            }

            // Levels 1 and 2 use the level 3 path files shifted in x and z by the offset below.
            if (level != 3) {


                var offset = Vector3.zero;
                offset.x = -34.2f;
                offset.z = 15.7f;

                Debug.Log(offset + " AAAAAAAAAAAAA");
                for (int i = 0; i < toPath.Length; i++) {
                    for (int j = 0; j < toPath[i].data.Length; j++) {
                        toPath[i].data[j].x += offset.x;
                        toPath[i].data[j].z += offset.z;
                    }
                }

                for (int i = 0; i < fromPath.Length; i++) {
                    for (int j = 0; j < fromPath[i].data.Length; j++) {
                        fromPath[i].data[j].x += offset.x;
                        fromPath[i].data[j].z += offset.z;
                    }
                }
            }

            // Records the level the paths were built for; it is saved and loaded with the other
            // fields.
            loadedPathLevel = level;
        }
    }

    public float GetShipRealTripTime() {
        return timeToHarbor[selectedPathToHarbor];
    }

    public int GetCurrentShippingPrice() {
        return currentShippingPrice;
    }

    /// <summary>
    /// Sends the ship along the chosen harbor path and marks it as coming, which makes
    /// CanUpgradeNow false until MoveAwayFromHarbor or CancelShipping.
    /// </summary>
    static void MoveToHarbor(int containerCount) {
        Navio.MoveToHarbor(toPath[selectedPathToHarbor], containerCount, selectedPathToHarbor);
        shipIsComing = true;
        UpdateUI_Data();
    }

    private void MoveAwayFromHarbor() {
        currentShippingPrice = 0;
        shippingIncoming = null;
        shipIsComing = false;

        // Reseeds Unity's global random state from the current millisecond, 0 to 999, before
        // picking a return path.
        UnityEngine.Random.InitState(System.DateTime.Now.Millisecond);
        var index = UnityEngine.Random.Range(0, fromPath.Length);
        ship.MoveAwayFromHarbor(fromPath[index], index);
        UpdateUI_Data();
    }

    /// <summary>
    /// Returns to the idle values: no order, countdown -5, no arrival pending. The ship itself is
    /// not moved.
    /// </summary>
    public void CancelShipping() {
        currentShippingPrice = 0;
        shippingIncoming = null;
        shipIsComing = false;

        timeRemaining = -5;
        globalShippingTimeInfo = -1;
    }

    /// <summary>
    /// Call when starting a new game so the order, ship timers, stored container values and paths
    /// of a previous run are dropped.
    /// </summary>
    public static void RestartStaticVars() {
        containerInsideValue = new List<InsideContainerData>();
        currentSave = null;
        shippingIncoming = null;
        timeRemaining = -5;
        initialTime = -1;
        globalShippingTimeInfo = -1;
        shipIsComing = false;
        selectedPathToHarbor = 0;
        toPath = null;
        fromPath = null;
    }

    /// <summary>
    /// Records the order and picks a random path. Countdown is 30 per container and arrival adds
    /// the path's trip time: 4 containers on path 0 give 120, then 87.5 + 120 = 207.5. values is
    /// kept by reference, so unloading later zeroes its positive entries.
    /// </summary>
    public void SucessSold(int containerCount, int[] values, int price) {
        currentShippingPrice = price;

        UnityEngine.Random.InitState(System.DateTime.Now.Millisecond);
        selectedPathToHarbor = UnityEngine.Random.Range(0, toPath.Length);

        shippingIncoming = values;

        timeRemaining = initialTime = (containerCount * 30);
        globalShippingTimeInfo = GetShipRealTripTime() + GetShipTimeRemaining();
    }
    #endregion

    /// <summary>
    /// Reads the harbor state written by GetDataToSave from array at index and returns the index
    /// after it. Start runs first so the ship and areas are ready.
    /// </summary>
    public int LoadSavedData(byte[] array, int index, bool includeGlobalTime) {
        int oldIndex = index;
        Start();

        // BASIC VARIABLES
        #region START_LOAD
        {
            // Fields are read in the exact order and sizes GetDataToSave writes them; any change
            // must be made on both sides.
            shipIsComing = BitConverter.ToBoolean(array, index);
            index += sizeof(bool);

            shipUnloaded = BitConverter.ToBoolean(array, index);
            index += sizeof(bool);

            startedShipUnload = BitConverter.ToBoolean(array, index);
            index += sizeof(bool);

            currentLevel = BitConverter.ToInt32(array, index);
            index += sizeof(int);

            currentShippingPrice = BitConverter.ToInt32(array, index);
            index += sizeof(int);

            selectedPathToHarbor = BitConverter.ToInt32(array, index);
            index += sizeof(int);

            loadedPathLevel = BitConverter.ToInt32(array, index);
            index += sizeof(int);

            timeRemaining = BitConverter.ToSingle(array, index);
            index += sizeof(float);

            initialTime = BitConverter.ToSingle(array, index);
            index += sizeof(float);

            // Each array is preceded by a presence flag and its length; when absent, the field
            // keeps its current value.
            var present = BitConverter.ToBoolean(array, index);
            index += sizeof(bool);

            if (present) {
                shippingIncoming = new int[BitConverter.ToInt32(array, index)];
                index += sizeof(int);

                for (int i = 0; i < shippingIncoming.Length; i++) {
                    shippingIncoming[i] = BitConverter.ToInt32(array, index);
                    index += sizeof(int);
                }
            }

            present = BitConverter.ToBoolean(array, index);
            index += sizeof(bool);

            if (present) {
                storage = new int[BitConverter.ToInt32(array, index)];
                index += sizeof(int);

                for (int i = 0; i < storage.Length; i++) {
                    storage[i] = BitConverter.ToInt32(array, index);
                    index += sizeof(int);
                }
            }
        }
        #endregion

        #region PORTO_LOAD
        for (int i = 0; i < transform.childCount; i++) {
            transform.GetChild(i).gameObject.SetActive(false);
        }

        transform.GetChild(currentLevel - 1).gameObject.SetActive(true);

        LoadIcon(currentLevel);
        // Both path arrays are nulled so LoadPaths rebuilds them for the loaded level.
        fromPath = null;
        toPath = null;
        LoadPaths(currentLevel);
        {
            // Only the loaded level's areas are read, matching GetDataToSave, which is why
            // currentLevel is read first.
            if (currentLevel == 1) {
                for (int i = 0; i < containerAreaLVL1.Length; i++) {
                    index = containerAreaLVL1[i].LoadSavedData(array, index, ship.containerPrefab, ship.containerTextures);
                }
            } else if (currentLevel == 2) {
                for (int i = 0; i < containerAreaLVL2.Length; i++) {
                    index = containerAreaLVL2[i].LoadSavedData(array, index, ship.containerPrefab, ship.containerTextures);
                }
            } else {
                for (int i = 0; i < containerAreaLVL3.Length; i++) {
                    index = containerAreaLVL3[i].LoadSavedData(array, index, ship.containerPrefab, ship.containerTextures);
                }
            }

            var count = BitConverter.ToInt32(array, index);
            index += sizeof(int);

            containerInsideValue.Clear();
            for (int i = 0; i < count; i++) {
                var value = BitConverter.ToInt32(array, index);
                index += sizeof(int);
                var item = BitConverter.ToInt32(array, index);
                index += sizeof(int);

                containerInsideValue.Add(new InsideContainerData(value, (stackItem)item));
            }

            // A save taken mid-unload restarts the unload from the ship's containers.
            if (startedShipUnload) {
                UnloadShip();
            }
        }
        #endregion

        // Keeps only the harbor's bytes as the snapshot, leaving out the ship data and global time
        // read below.
        currentSave = new byte[index - oldIndex];
        Array.Copy(array, oldIndex, currentSave, 0, index - oldIndex);

        // Set when reading StaticGetDataToSave output, whose harbor bytes are followed by the
        // ship's data and globalShippingTimeInfo; the ship loads with the paths rebuilt above.
        if (includeGlobalTime) {
            index = ship.LoadSavedData(array, index, toPath, fromPath);
            globalShippingTimeInfo = BitConverter.ToSingle(array, index);
            index += sizeof(float);
        }

        return index;
    }

    /// <summary>
    /// Writes booleans, ints and floats with BitConverter in the order LoadSavedData reads them,
    /// then the current level's areas and each container's value and item.
    /// </summary>
    public override byte[] GetDataToSave() {
        List<byte> stream = new List<byte>();

        stream.AddRange(BitConverter.GetBytes(shipIsComing));
        stream.AddRange(BitConverter.GetBytes(shipUnloaded));
        stream.AddRange(BitConverter.GetBytes(startedShipUnload));

        stream.AddRange(BitConverter.GetBytes(currentLevel));
        stream.AddRange(BitConverter.GetBytes(currentShippingPrice));
        stream.AddRange(BitConverter.GetBytes(selectedPathToHarbor));
        stream.AddRange(BitConverter.GetBytes(loadedPathLevel));

        stream.AddRange(BitConverter.GetBytes(timeRemaining));
        stream.AddRange(BitConverter.GetBytes(initialTime));

        // SHIP INCOMING //


        stream.AddRange(BitConverter.GetBytes(shippingIncoming != null));
        if (shippingIncoming != null) {
            stream.AddRange(BitConverter.GetBytes(shippingIncoming.Length));
            for (int i = 0; i < shippingIncoming.Length; i++) {
                stream.AddRange(BitConverter.GetBytes(shippingIncoming[i]));
            }
        }

        // STORAGE ITEMS //

        stream.AddRange(BitConverter.GetBytes(storage != null));
        if (storage != null) {
            stream.AddRange(BitConverter.GetBytes(storage.Length));
            for (int i = 0; i < storage.Length; i++) {
                stream.AddRange(BitConverter.GetBytes(storage[i]));
            }
        }
        // CONTAINERS //

        if (currentLevel == 1) {
            for (int i = 0; i < containerAreaLVL1.Length; i++) {
                stream.AddRange(containerAreaLVL1[i].GetDataToSave(ship.containerTextures));
            }
        } else if (currentLevel == 2) {
            for (int i = 0; i < containerAreaLVL2.Length; i++) {
                stream.AddRange(containerAreaLVL2[i].GetDataToSave(ship.containerTextures));
            }
        } else {
            for (int i = 0; i < containerAreaLVL3.Length; i++) {
                stream.AddRange(containerAreaLVL3[i].GetDataToSave(ship.containerTextures));
            }
        }

        // CONTAINER VALUESS //
        {
            stream.AddRange(BitConverter.GetBytes(containerInsideValue.Count));

            for (int i = 0; i < containerInsideValue.Count; i++) {
                stream.AddRange(BitConverter.GetBytes(containerInsideValue[i].value));
                stream.AddRange(BitConverter.GetBytes((int)containerInsideValue[i].item));
            }
        }

        return stream.ToArray();
    }

    /// <summary>
    /// false snapshots the harbor into currentSave; true reloads that snapshot without ship data or
    /// global time, so a snapshot must exist first.
    /// </summary>
    public static void SaveCurrentProgress(bool load) {
        var port = FindObjectOfType<Porto>();

        if (port == null) return;

        if (!load) {
            currentSave = port.GetDataToSave();
        } else {
            port.LoadSavedData(currentSave, 0, false);
            Debug.Log("Load Harbor");
        }
    }

    /// <summary>
    /// Harbor bytes, then Navio's, then globalShippingTimeInfo: the layout LoadSavedData reads with
    /// includeGlobalTime true. With no harbor in the scene the last snapshot is reused.
    /// </summary>
    public static byte[] StaticGetDataToSave() {
        List<byte> stream = new List<byte>();

        var porto = FindObjectOfType<Porto>();
        if (porto != null) {
            currentSave = porto.GetDataToSave();
        }

        stream.AddRange(currentSave);
        stream.AddRange(Navio.GetDataToSave());

        stream.AddRange(BitConverter.GetBytes(globalShippingTimeInfo));
        return stream.ToArray();
    }

    /// <summary>
    /// Per-frame tick of the static shipping state, independent of any harbor instance.
    /// </summary>
    public static void HarborStaticUpdate() {
        if (globalShippingTimeInfo > 0) {
            globalShippingTimeInfo -= Time.deltaTime;
        } else {
            // -1 marks no arrival pending, so the arrival notice shows once and the timer then
            // returns to -1.
            if (globalShippingTimeInfo != -1) {
                var text = "The ship arrived at the harbor.";
                if (GameManager.language == SystemLanguage.Portuguese) {
                    text = "O navio chegou ao porto.";
                } else if (GameManager.language == SystemLanguage.Spanish) {
                    text = "El barco llegó al puerto.";
                }

                FindObjectOfType<Notification>().DisplayNotification(text, Notification.Type.Hint);
                globalShippingTimeInfo = -1;
            }
        }

        if (timeRemaining > 0) {
            timeRemaining -= Time.deltaTime;
        } else {
            // Once the countdown ends with an order pending and no ship under way, the ship is
            // dispatched with the order's container count and the countdown returns to -5.
            if (!shipIsComing && shippingIncoming != null) {
                Debug.Log("Ta vindo o bixao");
                timeRemaining = -5;
                MoveToHarbor(GetContainersCount(shippingIncoming));
            }
        }
        // Always goes last

        Navio.StaticUpdate();
    }
}
