/*
 * Serialises the game state into one binary file under persistentDataPath and rebuilds that state
 * from it on load. The file holds a 4-byte payload length, then sections in a fixed order:
 * buildings, cable lines, per-building cable links, rock/tree data, technology progress, per-build
 * auto-repair flags, and money, research and level. After these come day, port, purchase-field and
 * river data. The first three sections carry their own byte count so the loader can find the next
 * one; later sections rely on each LoadSavedData returning the offset just past what it read.
 * SaveGame and LoadGame must agree on order and sizes, and so_ui_root_items must have the same
 * contents and order on both sides, because buildings are stored as indices into it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class SaveGameManager
{
    static string savePath = Application.persistentDataPath + "/savegame.data";
    /// <summary>
    /// SaveGame writes nothing until this is set to true.
    /// </summary>
    public static bool SafeToSaveGame = false;

    public static void LoadGame(object[] so_ui_root_items, Transform buildingParent)
    {
        // After deletion, the open below throws FileNotFoundException, an IOException, so the
        // catch turns it into a load with no data.
        if (CheckGameOver.DeleteOnStartup())
        {
            Debug.Log("Delete SaveGame");
            File.Delete(savePath);
        }

        byte[] newData = null;
        try
        {
            using BinaryReader br = new BinaryReader(new FileStream(savePath, FileMode.Open));
            // An empty file returns before the tutorial check and before anything is applied.
            if (br.BaseStream.Length == 0)
            {
                Debug.Log("Save game file doesnt exists");
                br.Close();
                return;
            }
            // The file starts with a 4-byte length of the payload that follows; a file shorter
            // than that yields fewer bytes and ToInt32 throws ArgumentException, which the catch
            // below also turns into a no-load. The stream is closed either way.
            int dataSize = BitConverter.ToInt32(br.ReadBytes(4), 0);
            newData = br.ReadBytes(dataSize);
            br.Close();
        }
        catch (Exception e) when (e is IOException || e is ArgumentException)
        {
            Debug.Log("Failed to load game: " + e.Message);
        }

        // Until the BasicTutorial preference is nonzero, data that was read is discarded and
        // nothing is applied.
        if (PlayerPrefs.GetInt("BasicTutorial", 0) == 0)
        {
            return;
        }

        if (newData != null)
        {
            int index = 0;

            // The section length is turned into an end offset. For example, a 120-byte section
            // starting after the 4-byte prefix ends at 124.
            int fullSize = BitConverter.ToInt32(newData, index);
            index += 4;
            fullSize += index;
            int p = index;
            while (p < fullSize)
            {
                int itemIndex = BitConverter.ToInt32(newData, p);
                p += 4;

                // Negative indices mark ElectricCentral records: SaveGame writes -builtMapIndex,
                // so -1 means map 1 and -2 means map 2. Centrals are taken from the scene, not
                // instantiated, and a matching central is chosen only when exactly two exist.
                if (itemIndex == -1)
                {
                    Debug.Log("Load map1 Central");
                    ElectricCentral[] central = GameObject.FindObjectsOfType<ElectricCentral>();
                    if (central != null && central.Length == 2)
                    {
                        if (central[0].builtMapIndex == 1)
                        {
                            p = central[0].LoadSavedData(newData, p);
                        }
                        else
                        {
                            p = central[1].LoadSavedData(newData, p);
                        }
                    }
                    continue;
                }
                else if (itemIndex == -2)
                {
                    Debug.Log("Load map2 Central");
                    ElectricCentral[] central = GameObject.FindObjectsOfType<ElectricCentral>();
                    if (central != null && central.Length == 2)
                    {
                        if (central[0].builtMapIndex == 2)
                        {
                            p = central[0].LoadSavedData(newData, p);
                        }
                        else
                        {
                            p = central[1].LoadSavedData(newData, p);
                        }
                    }
                    continue;
                }

                // Any other index selects a build definition, whose prefab is instantiated under
                // buildingParent and then fills itself from the bytes at p.
                GameObject copy = UnityEngine.GameObject.Instantiate(((SO_Build)so_ui_root_items[itemIndex]).Prefab, buildingParent);
                PObject_Base copyPObj = copy.GetComponent<PObject_Base>();

                // The first type in this chain that matches decides which LoadSavedData reads the
                // record.
                if (GameManagerClasses.IsEqualOrSubClass(copyPObj, typeof(BarragemTechnology)))
                {
                    p = ((BarragemTechnology)copyPObj).LoadSavedData(newData, p);
                }
                else if (GameManagerClasses.IsEqualOrSubClass(copyPObj, typeof(NuclearTechnology)))
                {
                    p = ((NuclearTechnology)copyPObj).LoadSavedData(newData, p);
                }
                else if (GameManagerClasses.IsEqualOrSubClass(copyPObj, typeof(FurnaceTechnology)))
                {
                    p = ((FurnaceTechnology)copyPObj).LoadSavedData(newData, p);
                }
                else if (GameManagerClasses.IsEqualOrSubClass(copyPObj, typeof(WaterWheelTechnology)))
                {
                    p = ((WaterWheelTechnology)copyPObj).LoadSavedData(newData, p);
                }
                else if (GameManagerClasses.IsEqualOrSubClass(copyPObj, typeof(GenericEnergyProducer)))
                {
                    p = ((GenericEnergyProducer)copyPObj).LoadSavedData(newData, p);
                }
                else if (GameManagerClasses.IsEqualOrSubClass(copyPObj, typeof(GenericEnergyTechnology)))
                {
                    p = ((GenericEnergyTechnology)copyPObj).LoadSavedData(newData, p);
                }
                else if (GameManagerClasses.IsEqualOrSubClass(copyPObj, typeof(GenericResearch)))
                {
                    p = ((GenericResearch)copyPObj).LoadSavedData(newData, p);
                }
                else
                {
                    p = copyPObj.LoadSavedData(newData, p);
                }

                copyPObj.enabled = true;
                // The cable-link section addresses buildings by their position in GameBuildings,
                // so it depends on the order of these appends.
                GameManager.GameBuildings.Add(copyPObj);
            }

            GameManagerClasses.ActiveRedMesh(false);

            index = fullSize;

            fullSize = BitConverter.ToInt32(newData, index);
            Debug.Log("Buildings size = " + fullSize);
            index += 4;
            fullSize += index;

            TapOnObject tapOnObj = UnityEngine.Object.FindObjectOfType<TapOnObject>();

            // The saved ID counter sizes loadedCables, so every stored cable ID must be below it.
            // A counter of 5, for example, gives slots 0–4.
            GenericEnergyTechnology.cableID = BitConverter.ToUInt32(newData, index);
            index += 4;

            GenericEnergyTechnology.loadedCables = new GameObject[GenericEnergyTechnology.cableID];

            p = index;
            while (p < fullSize)
            {
                uint cableId = BitConverter.ToUInt32(newData, p);
                // The cable object is named after its ID because SaveGame parses the name back
                // into the ID.
                GameObject cable = new GameObject(cableId.ToString());
                p += 4;

                cable.tag = "ElectricCable";
                LineRenderer cableLine = cable.AddComponent<LineRenderer>();

                cableLine.material = tapOnObj.CableMaterial;
                cableLine.widthMultiplier = 0.3f;

                // Each cable record is a 4-byte ID, a 4-byte point count and 12 bytes per point.
                // Three points take 4 + 4 + 36 = 44 bytes.
                cableLine.positionCount = BitConverter.ToInt32(newData, p);
                p += 4;

                for (int cnt = 0; cnt < cableLine.positionCount; cnt++)
                {
                    Vector3 pt;
                    pt.x = BitConverter.ToSingle(newData, p);
                    p += 4;
                    pt.y = BitConverter.ToSingle(newData, p);
                    p += 4;
                    pt.z = BitConverter.ToSingle(newData, p);
                    p += 4;
                    cableLine.SetPosition(cnt, pt);
                }

                Debug.Log("Index:: " + cableId + "   Leng =" + GenericEnergyTechnology.loadedCables.Length);
                // Stored by ID for the link section that follows; loadedCables is set back to null
                // right after that section.
                GenericEnergyTechnology.loadedCables[cableId] = cable;
            }

            index = fullSize;

            fullSize = BitConverter.ToInt32(newData, index);
            Debug.Log("Buildings size = " + fullSize);
            index += 4;
            fullSize += index;

            p = index;
            while (p < fullSize)
            {
                // Each link record is a GameBuildings index followed by bytes that the building's
                // LoadSavedCableData reads.
                int buildingIndex = BitConverter.ToInt32(newData, p);
                p += 4;
                Debug.Log("Index:: " + buildingIndex);

                if (GameManagerClasses.IsEqualOrSubClass(GameManager.GameBuildings[buildingIndex], typeof(GenericEnergyTechnology)))
                {
                    p = ((GenericEnergyTechnology)GameManager.GameBuildings[buildingIndex]).LoadSavedCableData(newData, p);
                }
            }

            GenericEnergyTechnology.loadedCables = null;

            index = fullSize;

            // SaveGame adds no prefix before the rock/tree data, so this int is the first 4 bytes
            // of RockTreeData's own block. It is only logged, and RockTreeData reads from the same
            // offset.
            fullSize = BitConverter.ToInt32(newData, index);
            Debug.Log("Buildings size = " + fullSize);

            index = GameObject.FindObjectOfType<RockTreeData>().LoadSavedData(newData, index);

            // A count, then for each technology a 4-byte float percentage and a 4-byte int upgrade
            // level, applied by position.
            int len = BitConverter.ToInt32(newData, index);
            index += 4;

            for (int i = 0; i < len; i++)
            {
                GameManager.technologies[i].SetPercentage(BitConverter.ToSingle(newData, index));
                index += 4;
                GameManager.technologies[i].SetUpgradeLevel(BitConverter.ToInt32(newData, index));
                index += 4;
            }

            GameManagerClasses.CleanUpBuildFiles();

            // A count, then one byte per build definition, applied to so_ui_root_items by
            // position.
            len = BitConverter.ToInt32(newData, index);
            index += 4;

            for (int i = 0; i < len; i++)
            {
                ((SO_Build)so_ui_root_items[i]).SetAutoRepair(BitConverter.ToBoolean(newData, index));
                index += 1;
            }

            // Money, research and level take 12 bytes.
            GameManager.Money = BitConverter.ToSingle(newData, index);
            index += 4;
            GameManager.Research = BitConverter.ToSingle(newData, index);
            index += 4;
            GameManager.Level = BitConverter.ToInt32(newData, index);
            index += 4;

            // Each component reads its own block and returns the next offset. This order must
            // match the writes at the end of SaveGame.
            index = GameObject.FindObjectOfType<DayManager>().LoadSavedData(newData, index);
            index = GameObject.FindObjectOfType<Porto>().LoadSavedData(newData, index, true);
            index = GameObject.FindObjectOfType<PurchaseField>().LoadSavedData(newData, index);

            index = GameObject.FindObjectOfType<RiverController>().LoadSavedData(newData, index);
        }
    }

    public static void SaveGame(object[] so_ui_root_items)
    {
        if (!SafeToSaveGame)
        {
            return;
        }

        List<byte> saveData = new List<byte>();
        List<byte> tempData = new List<byte>();

        for (int i = 0; i < GameManager.GameBuildings.Count; i++)
        {
            // Linear search for the building's definition. The last equal entry wins, and -1 stays
            // if none matches.
            int buildIndex = -1;

            for (int j = 0; j < so_ui_root_items.Length; j++)
            {
                if (so_ui_root_items[j].Equals(GameManager.GameBuildings[i].build))
                {
                    buildIndex = j;
                }
            }

            if (GameManager.GameBuildings[i].GetType() == typeof(ElectricCentral))
            {
                // Map index 1 or 2 becomes -1 or -2, which LoadGame treats as a central record
                // instead of a definition index.
                buildIndex = GameManager.GameBuildings[i].builtMapIndex * -1;
                tempData.AddRange(BitConverter.GetBytes(buildIndex));
                tempData.AddRange(((ElectricCentral)GameManager.GameBuildings[i]).GetDataToSave());
            }
            else if (GameManagerClasses.IsEqualOrSubClass(GameManager.GameBuildings[i], typeof(BarragemTechnology)))
            {
                tempData.AddRange(BitConverter.GetBytes(buildIndex));
                tempData.AddRange(((BarragemTechnology)GameManager.GameBuildings[i]).GetDataToSave());
            }
            else if (GameManagerClasses.IsEqualOrSubClass(GameManager.GameBuildings[i], typeof(FurnaceTechnology)))
            {
                tempData.AddRange(BitConverter.GetBytes(buildIndex));
                tempData.AddRange(((FurnaceTechnology)GameManager.GameBuildings[i]).GetDataToSave());
            }
            else if (GameManagerClasses.IsEqualOrSubClass(GameManager.GameBuildings[i], typeof(NuclearTechnology)))
            {
                tempData.AddRange(BitConverter.GetBytes(buildIndex));
                tempData.AddRange(((NuclearTechnology)GameManager.GameBuildings[i]).GetDataToSave());
            }
            else if (GameManagerClasses.IsEqualOrSubClass(GameManager.GameBuildings[i], typeof(WaterWheelTechnology)))
            {
                tempData.AddRange(BitConverter.GetBytes(buildIndex));
                tempData.AddRange(((WaterWheelTechnology)GameManager.GameBuildings[i]).GetDataToSave());
            }
            else if (GameManagerClasses.IsEqualOrSubClass(GameManager.GameBuildings[i], typeof(GenericEnergyProducer)))
            {
                tempData.AddRange(BitConverter.GetBytes(buildIndex));
                tempData.AddRange(((GenericEnergyProducer)GameManager.GameBuildings[i]).GetDataToSave());
            }
            else if (GameManagerClasses.IsEqualOrSubClass(GameManager.GameBuildings[i], typeof(GenericResearch)))
            {
                tempData.AddRange(BitConverter.GetBytes(buildIndex));
                tempData.AddRange(((GenericResearch)GameManager.GameBuildings[i]).GetDataToSave());
            }
            else if (GameManagerClasses.IsEqualOrSubClass(GameManager.GameBuildings[i], typeof(GenericEnergyTechnology)))
            {
                tempData.AddRange(BitConverter.GetBytes(buildIndex));
                tempData.AddRange(((GenericEnergyTechnology)GameManager.GameBuildings[i]).GetDataToSave());
            }
            else if (GameManager.GameBuildings[i].GetType() == typeof(Heliporto))
            {
                if (GameManager.GameBuildings[i].builtMapIndex == 1)
                {
                    tempData.AddRange(BitConverter.GetBytes(buildIndex));
                    tempData.AddRange(GameManager.GameBuildings[i].GetDataToSave());
                }
            }
        }

        // Section one is prefixed with its byte count so LoadGame can find where the cable section
        // begins.
        saveData.AddRange(BitConverter.GetBytes(tempData.Count));
        saveData.AddRange(tempData.ToArray());
        tempData.Clear();

        // The ID counter comes first so the loader can size its ID-indexed array. Because of that,
        // the order FindObjectsOfType returns lines in doesn't matter.
        tempData.AddRange(BitConverter.GetBytes(GenericEnergyTechnology.cableID));

        LineRenderer[] allLines = UnityEngine.GameObject.FindObjectsOfType<LineRenderer>();
        for (int i = 0; i < allLines.Length; i++)
        {
            if (allLines[i].CompareTag("ElectricCable"))
            {
                // A cable's name must be its decimal ID; uint.Parse throws FormatException
                // otherwise.
                tempData.AddRange(BitConverter.GetBytes(uint.Parse(allLines[i].name)));
                tempData.AddRange(BitConverter.GetBytes(allLines[i].positionCount));

                for (int j = 0; j < allLines[i].positionCount; j++)
                {
                    Vector3 pt = allLines[i].GetPosition(j);
                    tempData.AddRange(BitConverter.GetBytes(pt.x));
                    tempData.AddRange(BitConverter.GetBytes(pt.y));
                    tempData.AddRange(BitConverter.GetBytes(pt.z));
                }
            }
        }

        saveData.AddRange(BitConverter.GetBytes(tempData.Count));
        saveData.AddRange(tempData.ToArray());
        tempData.Clear();

        for (int i = 0; i < GameManager.GameBuildings.Count; i++)
        {
            if (GameManagerClasses.IsEqualOrSubClass(GameManager.GameBuildings[i], typeof(GenericEnergyTechnology)))
            {
                Debug.Log("Value saved: " + i + "  Build Name: " + GameManager.GameBuildings[i].gameObject.name);
                // Each link record starts with i, the building's current position in
                // GameBuildings.
                tempData.AddRange(BitConverter.GetBytes(i));
                tempData.AddRange(((GenericEnergyTechnology)GameManager.GameBuildings[i]).GetCableDataToSave());
            }
        }

        saveData.AddRange(BitConverter.GetBytes(tempData.Count));
        saveData.AddRange(tempData.ToArray());
        tempData.Clear();

        // Appended without a length prefix, which is why LoadGame hands RockTreeData the raw
        // offset.
        saveData.AddRange(UnityEngine.GameObject.FindObjectOfType<RockTreeData>().GetDataToSave());

        tempData.AddRange(BitConverter.GetBytes(GameManager.technologies.Length));
        for (int i = 0; i < GameManager.technologies.Length; i++)
        {
            // Written as pairs that LoadGame reads back as a 4-byte float and a 4-byte int.
            tempData.AddRange(BitConverter.GetBytes(GameManager.technologies[i].GetPercentage()));
            tempData.AddRange(BitConverter.GetBytes(GameManager.technologies[i].GetUpgradeLevel()));
        }

        saveData.AddRange(tempData.ToArray());
        tempData.Clear();

        saveData.AddRange(BitConverter.GetBytes(so_ui_root_items.Length));
        for (int i = 0; i < so_ui_root_items.Length; i++)
        {
            // One flag per build definition, read back by LoadGame one byte each.
            saveData.AddRange(BitConverter.GetBytes(((SO_Build)so_ui_root_items[i]).GetAutoRepair()));
        }

        saveData.AddRange(BitConverter.GetBytes(GameManager.Money));
        saveData.AddRange(BitConverter.GetBytes(GameManager.Research));
        saveData.AddRange(BitConverter.GetBytes(GameManager.Level));

        saveData.AddRange(UnityEngine.GameObject.FindObjectOfType<DayManager>().GetDataToSave());
        // Written through a static method; LoadGame reads it back through the Porto instance in
        // the scene.
        saveData.AddRange(Porto.StaticGetDataToSave());
        saveData.AddRange(UnityEngine.GameObject.FindObjectOfType<PurchaseField>().GetDataToSave());
        saveData.AddRange(UnityEngine.GameObject.FindObjectOfType<RiverController>().GetDataToSave());

        try
        {
            // Closed even when a write throws.
            using BinaryWriter bw = new BinaryWriter(new FileStream(savePath, FileMode.Create));
            // This outer length is the dataSize that LoadGame reads first. FileMode.Create
            // replaces any existing file.
            bw.Write(BitConverter.GetBytes(saveData.Count));
            bw.Write(saveData.ToArray());
            bw.Close();
        }
        catch (IOException e)
        {
            Debug.Log("Failed to save game: " + e.Message);
        }
    }
}
