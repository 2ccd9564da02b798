/*
 * Runs timed removal of trees and rocks on two maps and persists both the running removals and
 * which scene objects remain. The removal state is static and outlives this component: per map,
 * four removal slots, a TreeData with quotas and upgrade values, and a snapshot of every tree and
 * rock child's active flag. StartRemoving claims a free slot and raises counters and percentages;
 * Update counts every slot down and, on the current map only, removes the object and frees the
 * slot. SaveCurrentMapProgress takes snapshots, Start and LoadSavedData apply them, and
 * GetDataToSave and LoadSavedData pack everything into one byte array.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class RockTreeData : MonoBehaviour
{
    // To save later
    // Data Structure:
    // * Array of booleans: specifies if the tree
    //   is active or not;
    static byte[] map1Data = null;
    /// <summary>
    /// Each snapshot is one byte per tree child then one per rock child, in child order, and stays
    /// null until SaveCurrentMapProgress or LoadSavedData fills it.
    /// </summary>
    static byte[] map2Data = null;

    public Transform rockTransform, treeTransform;

    /// <summary>
    /// A slot with removeTime -1 is free; otherwise removeTime starts at baseRemoveTime and counts
    /// down in seconds. A finished slot keeps its index and isTree, so GetRemoveTime can still
    /// match it and return -1 as the time left.
    /// </summary>
    [Serializable]
    struct RemovingData
    {
        public bool isTree;
        public int index;
        public float removeTime;
        public float baseRemoveTime;

        /// <summary>
        /// Builds a free slot with index -1 and both times -1.
        /// </summary>
        public RemovingData(bool init)
        {
            isTree = false;
            index = -1;
            removeTime = -1f;
            baseRemoveTime = -1f;
        }
        public RemovingData(bool isTree, int index, 
            float removeTime, float baseRemoveTime)
        {
            this.isTree = isTree;
            this.index = index;
            this.removeTime = removeTime;
            this.baseRemoveTime = baseRemoveTime;
        }
    }

    /// <summary>
    /// Four slots per map cap how many removals run there at once, together with the MaxRemoving
    /// quotas.
    /// </summary>
    static RemovingData[] removingDataMap1 = new RemovingData[] 
    { new RemovingData(false), new RemovingData(false), 
        new RemovingData(false), new RemovingData(false) };
    static RemovingData[] removingDataMap2 = new RemovingData[] 
    { new RemovingData(false), new RemovingData(false),
        new RemovingData(false), new RemovingData(false) };

    public AudioClip removeTreeClip;
    public AudioClip removeRockClip;

    RemovingData[] debugMap1, debugMap2;
    /// <summary>
    /// Per-map removal quotas, current counts and the Technology values that StartRemoving reads
    /// removal durations from and raises after each start.
    /// </summary>
    public struct TreeData
    {
        public GameManager.Technology TreesRemoveTime;
        public GameManager.Technology RocksRemoveTime; 
        public GameManager.Technology TreesPrice;
        public GameManager.Technology RocksPrice;

        public int MaxRemovingTrees, MaxRemovingRocks;

        public int CurrentRemoveNumberTree;
        public int CurrentRemoveNumberRock;

        public TreeData(float currentPercentage)
        {
            TreesRemoveTime = new GameManager.Technology(5f, currentPercentage, 0);
            RocksRemoveTime = new GameManager.Technology(5f, currentPercentage, 0);
            TreesPrice = new GameManager.Technology(205f, currentPercentage, 0);
            RocksPrice = new GameManager.Technology(340f, currentPercentage, 0);
            MaxRemovingTrees = 2;
            MaxRemovingRocks = 2;
            CurrentRemoveNumberTree = 0;
            CurrentRemoveNumberRock = 0;
        }

        /// <summary>
        /// Unlike the single-argument constructor, takes the quotas and counts from its arguments
        /// and starts from larger price bases.
        /// </summary>
        public TreeData(float currentPercentage, 
            int maxRemTrees, int maxRemRocks, 
            int treeRemNum, int rockRemNum)
        {
            TreesRemoveTime = new GameManager.Technology(5f, currentPercentage, 0);
            RocksRemoveTime = new GameManager.Technology(5f, currentPercentage, 0);
            TreesPrice = new GameManager.Technology(605f, currentPercentage, 0);
            RocksPrice = new GameManager.Technology(940f, currentPercentage, 0);
            MaxRemovingTrees = maxRemTrees;
            MaxRemovingRocks = maxRemRocks;
            CurrentRemoveNumberTree = treeRemNum;
            CurrentRemoveNumberRock = rockRemNum;
        }
    }

    /// <summary>
    /// Both are static fields, so the increments and percentage changes made elsewhere act on these
    /// stored values directly.
    /// </summary>
    public static TreeData rockTreeData = new TreeData(1f); 
    public static TreeData rockTreeData2 = new TreeData(20f); 

    /// <summary>
    /// Clears both maps' slots and snapshots; the TreeData quotas, counters and percentages are
    /// left as they are.
    /// </summary>
    public static void RestartStaticVars()
    {
        removingDataMap1 = new RemovingData[]
        { new RemovingData(false), new RemovingData(false),
        new RemovingData(false), new RemovingData(false) };
        removingDataMap2 = new RemovingData[]
        { new RemovingData(false), new RemovingData(false),
        new RemovingData(false), new RemovingData(false) };

        map2Data = null;
        map1Data = null;
    }

    // Is this tree being removed?
    public bool ImBeingRemoved(int myIndex, bool isTree)
    {
        // Only a slot still counting (removeTime not -1) matches; a map index other than 1 or 2
        // always gives false.
        if (GameManager.CurrentMapIndex == 1)
        {
            for (int i = 0; i < removingDataMap1.Length; i++)
            {
                if (removingDataMap1[i].index == myIndex && removingDataMap1[i].isTree == isTree &&
                    removingDataMap1[i].removeTime != -1f)
                {
                    return true;
                }
            }
        }
        else if (GameManager.CurrentMapIndex == 2)
        {
            for (int i = 0; i < removingDataMap2.Length; i++)
            {
                if (removingDataMap2[i].index == myIndex && removingDataMap2[i].isTree == isTree &&
                   removingDataMap2[i].removeTime != -1f)
                {
                    return true;
                }
            }
        }
        return false;
    }

    // Store this tree/rocks and start its removing timer
    public bool StartRemoving(int index, bool isTree)
    {
        RemovingData d;
         
        if(GameManager.CurrentMapIndex == 1)
        {
            // The nested checks mean a full tree quota blocks only trees and a full rock quota
            // blocks only rocks.
            if (rockTreeData.CurrentRemoveNumberTree == rockTreeData.MaxRemovingTrees)
                if (isTree)
                    return false;

            if (rockTreeData.CurrentRemoveNumberRock == rockTreeData.MaxRemovingRocks)
                if (!isTree)
                    return false;

            // The duration is read before the increases below, so this removal uses the value from
            // before its own start; removeTime and baseRemoveTime get the same value.
            if (isTree)
                d = new RemovingData(isTree, index, rockTreeData.TreesRemoveTime.GetTreeProduction(), rockTreeData.TreesRemoveTime.GetTreeProduction());
            else
                d = new RemovingData(isTree, index, rockTreeData.RocksRemoveTime.GetTreeProduction(), rockTreeData.RocksRemoveTime.GetTreeProduction());

            // The first free slot is taken; with all four busy nothing is counted or raised and
            // the method ends at the final return false.
            for (int i = 0; i < removingDataMap1.Length; i++)
            {
                if (removingDataMap1[i].removeTime == -1f)
                {
                    if (isTree)
                    {
                        rockTreeData.CurrentRemoveNumberTree++;
                        rockTreeData.TreesRemoveTime.IncreasePercentage(0.4f);
                        rockTreeData.TreesPrice.IncreasePercentage(0.4f);
                    }
                    else
                    {
                        rockTreeData.CurrentRemoveNumberRock++;
                        rockTreeData.RocksRemoveTime.IncreasePercentage(0.4f);
                        rockTreeData.RocksPrice.IncreasePercentage(0.4f);
                    }

                    removingDataMap1[i] = d;
                    return true;
                }
            }
        }
        else if(GameManager.CurrentMapIndex == 2)
        {
            // Same steps as map 1, using rockTreeData2 and the map 2 slots.
            if (rockTreeData2.CurrentRemoveNumberTree == rockTreeData2.MaxRemovingTrees)
                if (isTree)
                    return false;
            if (rockTreeData2.CurrentRemoveNumberRock == rockTreeData2.MaxRemovingRocks)
                if (!isTree)
                    return false;

            if (isTree)
                d = new RemovingData(isTree, index, rockTreeData2.TreesRemoveTime.GetTreeProduction(), rockTreeData2.TreesRemoveTime.GetTreeProduction());
            else
                d = new RemovingData(isTree, index, rockTreeData2.RocksRemoveTime.GetTreeProduction(), rockTreeData2.RocksRemoveTime.GetTreeProduction());

            for (int i = 0; i < removingDataMap2.Length; i++)
            {
                if(removingDataMap2[i].removeTime == -1f)
                {
                    if (isTree)
                    {
                        rockTreeData2.CurrentRemoveNumberTree++;
                        rockTreeData2.TreesRemoveTime.IncreasePercentage(0.4f);
                        rockTreeData2.TreesPrice.IncreasePercentage(0.4f);
                    }
                    else
                    {
                        rockTreeData2.CurrentRemoveNumberRock++;
                        rockTreeData2.RocksRemoveTime.IncreasePercentage(0.4f);
                        rockTreeData2.RocksPrice.IncreasePercentage(0.4f);
                    }

                    removingDataMap2[i] = d;
                    return true;
                }
            }
        }

        return false;
    }

    public float GetRemoveTime(int index, bool isTree, bool baseTime)
    {
        // Loops over the map 1 length for both maps, which holds while both arrays have four
        // slots. Returns -1 when no slot holds this index of this kind.
        for(int i = 0; i < removingDataMap1.Length; i++)
        {
            if(GameManager.CurrentMapIndex == 1)
            {
                if (removingDataMap1[i].index == index && removingDataMap1[i].isTree == isTree)
                {
                    return baseTime ? removingDataMap1[i].baseRemoveTime : removingDataMap1[i].removeTime;
                }
            }
            else if(GameManager.CurrentMapIndex == 2)
            {
                if (removingDataMap2[i].index == index && removingDataMap2[i].isTree == isTree)
                {
                    return baseTime ? removingDataMap2[i].baseRemoveTime : removingDataMap2[i].removeTime;
                }
            }
        }

        return -1f;
    }

    void Awake()
    {

    }

    private void Start()
    {
        // Restores the snapshot taken the last time this map was saved or loaded; with none, the
        // scene keeps its own flags.
        if (map2Data != null && GameManager.CurrentMapIndex == 2)
        {
            LoadMapData(map2Data);
        }
        else if(map1Data != null && GameManager.CurrentMapIndex == 1)
        {
            LoadMapData(map1Data);
        }
    }

    // Update tree's times
    void Update()
    {
        debugMap1 = removingDataMap1;
        debugMap2 = removingDataMap2;

        // Both maps' timers run every frame whatever the current map; a slot of the other map that
        // reaches zero waits with its negative time until that map is current, then completes on
        // its first frame. Example: 0.3 seconds left and a 0.5 second frame leave -0.2, handled on
        // the next frame.
        for (int i = 0; i < removingDataMap1.Length; i++)
        {
            if (removingDataMap1[i].removeTime > 0f)
            {
                removingDataMap1[i].removeTime -= Time.deltaTime;
            }
            else
            {
                if (GameManager.CurrentMapIndex == 1 && removingDataMap1[i].removeTime != -1f)
                {
                    if (removingDataMap1[i].isTree)
                    {
                        // The slot index is the child index under treeTransform, so the child
                        // order must match the one used when the removal started.
                        treeTransform.GetChild(removingDataMap1[i].index).GetComponent<RemovableSceneObject>().Remove(removeTreeClip);
                        rockTreeData.CurrentRemoveNumberTree--;
                    }
                    else
                    {
                        rockTransform.GetChild(removingDataMap1[i].index).GetComponent<RemovableSceneObject>().Remove(removeRockClip);
                        rockTreeData.CurrentRemoveNumberRock--;
                    }
                    // Frees the slot, which also ends the ImBeingRemoved match.
                    removingDataMap1[i].removeTime = -1f;
                }
            }

            if (removingDataMap2[i].removeTime > 0f)
            {
                removingDataMap2[i].removeTime -= Time.deltaTime;
            }
            else
            {
                if (GameManager.CurrentMapIndex == 2 && removingDataMap2[i].removeTime != -1f)
                {
                    if (removingDataMap2[i].isTree)
                    {
                        treeTransform.GetChild(removingDataMap2[i].index).GetComponent<RemovableSceneObject>().Remove(removeTreeClip);
                        rockTreeData2.CurrentRemoveNumberTree--;
                    }
                    else
                    {
                        rockTransform.GetChild(removingDataMap2[i].index).GetComponent<RemovableSceneObject>().Remove(removeRockClip);
                        rockTreeData2.CurrentRemoveNumberRock--;
                    }
                    removingDataMap2[i].removeTime = -1f;
                }
            }
        }
    }

    public void SaveCurrentMapProgress()
    {
        List<byte> saveRes = new List<byte>();

        for (int i = 0; i < treeTransform.childCount; i++)
        {
            // Trees first, then rocks, one byte each for activeSelf; LoadMapData reads the same
            // order.
            saveRes.AddRange(BitConverter.GetBytes(treeTransform.GetChild(i).gameObject.activeSelf));
        }

        for (int i = 0; i < rockTransform.childCount; i++)
        {
            saveRes.AddRange(BitConverter.GetBytes(rockTransform.GetChild(i).gameObject.activeSelf));
        }

        // A map index other than 1 or 2 builds the snapshot but keeps neither.
        if (GameManager.CurrentMapIndex == 1)
        {
            map1Data = saveRes.ToArray();
        }
        else if(GameManager.CurrentMapIndex == 2)
        {
            map2Data = saveRes.ToArray();
        }
    }

    /// <summary>
    /// Layout: map 1 rock count, tree count, rock and tree percentages (4 bytes each); four slots
    /// of index (4), isTree (1), removeTime (4), baseRemoveTime (4); length-prefixed map 1 bytes; a
    /// flag byte; then, when map 2 has data, the same block for map 2. The current map's snapshot is
    /// taken anew; the other map's is the one kept from the last trip or load.
    /// </summary>
    public byte[] GetDataToSave()
    {
        // Refreshes the current map's snapshot first so the saved flags match the scene; the map 1
        // block is written from map1Data either way.
        SaveCurrentMapProgress();

        List<byte> saveData = new List<byte>();

        // Store tree stuff
        saveData.AddRange(BitConverter.GetBytes(rockTreeData.CurrentRemoveNumberRock));
        saveData.AddRange(BitConverter.GetBytes(rockTreeData.CurrentRemoveNumberTree));
        // Only the remove-time percentages are written; LoadSavedData gives the prices the same
        // percentages.
        saveData.AddRange(BitConverter.GetBytes(rockTreeData.RocksRemoveTime.GetPercentage()));
        saveData.AddRange(BitConverter.GetBytes(rockTreeData.TreesRemoveTime.GetPercentage()));
        // Removing
        for (int i = 0; i < removingDataMap1.Length; i++)
        {
            saveData.AddRange(BitConverter.GetBytes(removingDataMap1[i].index));
            saveData.AddRange(BitConverter.GetBytes(removingDataMap1[i].isTree));
            saveData.AddRange(BitConverter.GetBytes(removingDataMap1[i].removeTime));
            saveData.AddRange(BitConverter.GetBytes(removingDataMap1[i].baseRemoveTime));
        }

        // Store map data
        saveData.AddRange(BitConverter.GetBytes(map1Data.Length));
        saveData.AddRange(map1Data);

        if(map2Data == null)
        {
            saveData.AddRange(BitConverter.GetBytes(false));
        }
        else
        {
            saveData.AddRange(BitConverter.GetBytes(true));

            // Store tree stuff
            saveData.AddRange(BitConverter.GetBytes(rockTreeData2.CurrentRemoveNumberRock));
            saveData.AddRange(BitConverter.GetBytes(rockTreeData2.CurrentRemoveNumberTree));
            saveData.AddRange(BitConverter.GetBytes(rockTreeData2.RocksRemoveTime.GetPercentage()));
            saveData.AddRange(BitConverter.GetBytes(rockTreeData2.TreesRemoveTime.GetPercentage()));
            // Removing
            for (int i = 0; i < removingDataMap2.Length; i++)
            {
                saveData.AddRange(BitConverter.GetBytes(removingDataMap2[i].index));
                saveData.AddRange(BitConverter.GetBytes(removingDataMap2[i].isTree));
                saveData.AddRange(BitConverter.GetBytes(removingDataMap2[i].removeTime));
                saveData.AddRange(BitConverter.GetBytes(removingDataMap2[i].baseRemoveTime));
            }

            // Store map data
            saveData.AddRange(BitConverter.GetBytes(map2Data.Length));
            saveData.AddRange(map2Data);
        }

        return saveData.ToArray();
    }

    /// <summary>
    /// Reads one byte per current child, trees then rocks; the snapshot needs at least that many
    /// bytes, and extra bytes are ignored.
    /// </summary>
    void LoadMapData(byte[] map)
    {
        int index = 0;
        for (int i = 0; i < treeTransform.childCount; i++)
        {
            treeTransform.GetChild(i).gameObject.SetActive(BitConverter.ToBoolean(map, index));
            index += 1;
        }

        for (int i = 0; i < rockTransform.childCount; i++)
        {
            rockTransform.GetChild(i).gameObject.SetActive(BitConverter.ToBoolean(map, index));
            index += 1;
        }
    }

    /// <summary>
    /// Reads the layout written by GetDataToSave starting at index and returns the index just past
    /// it, so the caller can keep reading; a short array makes BitConverter or Array.Copy throw.
    /// </summary>
    public int LoadSavedData(byte[] array, int index)
    {
        rockTreeData.CurrentRemoveNumberRock = BitConverter.ToInt32(array, index);
        index += 4;
        rockTreeData.CurrentRemoveNumberTree = BitConverter.ToInt32(array, index);
        index += 4;
        rockTreeData.RocksRemoveTime.SetPercentage(BitConverter.ToSingle(array, index));
        index += 4;
        rockTreeData.TreesRemoveTime.SetPercentage(BitConverter.ToSingle(array, index));
        index += 4;

        // Prices take the same percentages as the matching remove times, since only those were
        // saved.
        rockTreeData.RocksPrice.SetPercentage(rockTreeData.RocksRemoveTime.GetPercentage());
        rockTreeData.TreesPrice.SetPercentage(rockTreeData.TreesRemoveTime.GetPercentage());

        for (int i = 0; i < removingDataMap1.Length; i++)
        {
            removingDataMap1[i].index = BitConverter.ToInt32(array, index);
            index += 4;
            removingDataMap1[i].isTree = BitConverter.ToBoolean(array, index);
            index += 1;
            removingDataMap1[i].removeTime = BitConverter.ToSingle(array, index);
            index += 4;
            removingDataMap1[i].baseRemoveTime = BitConverter.ToSingle(array, index);
            index += 4;
        }

        // A 4-byte length precedes the snapshot bytes, which are copied out so map1Data does not
        // share the input array.
        map1Data = new byte[BitConverter.ToInt32(array, index)];
        index += 4;
        Array.Copy(array, index, map1Data, 0, map1Data.Length);
        index += map1Data.Length;

        // When the flag is false the map 2 block was never written, and the map 2 state stays as
        // it was.
        bool hasMap2Data = BitConverter.ToBoolean(array, index);
        index += 1;

        if (hasMap2Data)
        {
            rockTreeData2.CurrentRemoveNumberRock = BitConverter.ToInt32(array, index);
            index += 4;
            rockTreeData2.CurrentRemoveNumberTree = BitConverter.ToInt32(array, index);
            index += 4;
            rockTreeData2.RocksRemoveTime.SetPercentage(BitConverter.ToSingle(array, index));
            index += 4;
            rockTreeData2.TreesRemoveTime.SetPercentage(BitConverter.ToSingle(array, index));
            index += 4;

            rockTreeData2.RocksPrice.SetPercentage(rockTreeData2.RocksRemoveTime.GetPercentage());
            rockTreeData2.TreesPrice.SetPercentage(rockTreeData2.TreesRemoveTime.GetPercentage());

            for (int i = 0; i < removingDataMap2.Length; i++)
            {
                removingDataMap2[i].index = BitConverter.ToInt32(array, index);
                index += 4;
                removingDataMap2[i].isTree = BitConverter.ToBoolean(array, index);
                index += 1;
                removingDataMap2[i].removeTime = BitConverter.ToSingle(array, index);
                index += 4;
                removingDataMap2[i].baseRemoveTime = BitConverter.ToSingle(array, index);
                index += 4;
            }

            map2Data = new byte[BitConverter.ToInt32(array, index)];
            index += 4;
            Array.Copy(array, index, map2Data, 0, map2Data.Length);
            index += map2Data.Length;
        }

        // Applies the map 1 snapshot to the scene's trees and rocks, whatever the current map.
        LoadMapData(map1Data);

        // FindObjectsOfType returns only active objects, so RemoveCheck runs on the objects left
        // active by the flags just applied.
        RemovableSceneObject[] objects = FindObjectsOfType<RemovableSceneObject>();
        foreach (RemovableSceneObject r in objects)
        {
            r.RemoveCheck();
        }

        return index;
    }
}
