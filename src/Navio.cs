/*
 * Moves a ship along a path through a separate tracker object and stacks cargo containers in
 * several grid areas on deck. MoveToHarbor and MoveAwayFromHarbor start a path on the tracker, and
 * Update copies the tracker's pose onto the ship each frame. Update also detects stopping by
 * comparing the position with the previous frame. Trip state and pending cargo live in static
 * fields, so GetDataToSave can still write them when no Navio is found in the scene. Save and load
 * share one byte layout: a cargo flag, the per-area blocks, then the pending count, the trip
 * flags, the progress, the path index and the tracker pose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Navio : MonoBehaviour
{
    [Header("Movement Settings")]
    static float moveSpeed = 20.0f;
    static float turnRate = 2.6f;
    static bool isMoving = false;
    static bool goingToHarbor = false;
    /// <summary>
    /// Starting at positive infinity makes the first Update see a changed position, so that frame
    /// counts as moving.
    /// </summary>
    static Vector3 lastPosition = Vector3.positiveInfinity;
    /// <summary>
    /// -1 means no progress or path index has been recorded yet.
    /// </summary>
    static int currentPathProgress = -1, currentPathIndex = -1;

    [Header("Container")]
    public GameObject containerPrefab;
    public Texture[] containerTextures;
    public ContainerArea[] containerArea = new ContainerArea[3];
    /// <summary>
    /// Spacing between stacked layers (y) and between columns (z), passed to every area's Init.
    /// </summary>
    public float yAxisUp, zAxisForward;
    ParticleSystem[] vfx;
    static EditorPathMaker.PathData currentPath;
    /// <summary>
    /// The object the path actually moves. It must be assigned before the trip, save and load
    /// methods run, because they dereference it.
    /// </summary>
    public static GameObject shipTracker = null;

    [Serializable]
    public class ContainerArea
    {
        public Transform startPoint;
        public int maxHeight;
        public int maxWidth;

        /// <summary>
        /// Allocated lazily on the first AddContainer with maxHeight * maxWidth slots, and kept
        /// across Init and LoadSavedData.
        /// </summary>
        GameObject[] containers;
        int containerIndex;
        int currentYAxis, currentZAxis;
        float yAxis, zAxis;
        bool initializated;

        public bool IsInitializated()
        {
            return initializated;
        }

        public int GetContainerCount()
        {
            return containerIndex;
        }

        public void SetActiveContainer(int index, bool active)
        {
            containers[index].SetActive(active);
        }

        /// <summary>
        /// Only resets the cursors and removes existing children. Unity's Destroy is deferred to
        /// the end of the frame, so childCount stays constant while the loop runs.
        /// </summary>
        public void Init(float yAxis, float zAxis)
        {
            initializated = true;
            this.yAxis = yAxis;
            this.zAxis = zAxis;

            containerIndex = 0;
            currentYAxis = 0;
            currentZAxis = 0;

            //destroy all existing ones;
            for (int i = 0; i < startPoint.childCount; i++) Destroy(startPoint.GetChild(i).gameObject);
        }

        /// <summary>
        /// Reparents an existing object into the next free slot. With maxWidth 3 and maxHeight 2,
        /// the fourth add moves to layer 1, column 0 at local (0, yAxis, 0). The seventh add raises
        /// currentYAxis to 2 and returns false.
        /// </summary>
        public bool AddContainer(Transform obj)
        {
            if (containers == null)
            {
                containers = new GameObject[maxHeight * maxWidth];
            }

            // Once the last layer has overflowed, every later call stops here.
            if (currentYAxis == maxHeight)
            {
                return false;
            }

            if (currentZAxis == maxWidth)
            {
                currentYAxis++;
                currentZAxis = 0;

                if (currentYAxis >= maxHeight) return false;
            }

            obj.SetParent(startPoint);
            obj.transform.localPosition = new Vector3(0, currentYAxis * yAxis, currentZAxis * zAxis);
            containers[containerIndex] = obj.gameObject;
            containerIndex++;
            currentZAxis++;
            return true;
        }

        /// <summary>
        /// Same slot logic as the Transform overload, but it spawns the prefab. Each container gets
        /// its own material copy with _MainTex set, so neighbours can show different textures.
        /// </summary>
        public bool AddContainer(GameObject containerPrefab, Texture texture)
        {
            if (containers == null)
            {
                containers = new GameObject[maxHeight * maxWidth];
            }

            if (currentYAxis == maxHeight)
            {
                return false;
            }

            if (currentZAxis == maxWidth)
            {
                currentYAxis++;
                currentZAxis = 0;

                if (currentYAxis >= maxHeight) return false;
            }

            var instance = Instantiate(containerPrefab, startPoint);
            instance.transform.localPosition = new Vector3(0, currentYAxis * yAxis, currentZAxis * zAxis);
            var render = instance.GetComponent<Renderer>();
            var mat = new Material(render.material);
            mat.SetTexture("_MainTex", texture);
            render.material = mat;
            containers[containerIndex] = instance;
            containerIndex++;
            currentZAxis++;

            return true;
        }

        /// <summary>
        /// Containers are handed out last-in, first-out. The stacking cursors move back with them,
        /// so the freed slot is filled again next.
        /// </summary>
        public Transform GetContainer()
        {
            if (containerIndex > 0)
            {
                containerIndex--;
                // Example: with maxWidth 3, containerIndex goes from 4 to 3, giving layer 1,
                // column 0. The next AddContainer fills that same position.
                currentYAxis = containerIndex / maxWidth;
                currentZAxis = containerIndex % maxWidth;
                return containers[containerIndex].transform;
            }

            return null;
        }




        /// <summary>
        /// Reads one bool byte, then, if it is true, an Int32 count followed by that many Int32
        /// texture indices. It returns the read position just past this area's block, so areas can
        /// be read back to back.
        /// </summary>
        public int LoadSavedData(byte[] array, int index, GameObject containerPrefab, Texture[] containerTextures)
        {
            containerIndex = 0;
            currentYAxis = 0;
            currentZAxis = 0;
            //destroy all existing ones;
            for (int i = 0; i < startPoint.childCount; i++) Destroy(startPoint.GetChild(i).gameObject);

            bool hasContainers = BitConverter.ToBoolean(array, index);
            index++;

            if (hasContainers)
            {
                var count = BitConverter.ToInt32(array, index);
                index += 4;
                for (int i = 0; i < count; i++)
                {
                    // Each stored index picks the texture from containerTextures, so the array
                    // must be in the same order as when the data was saved.
                    AddContainer(containerPrefab, containerTextures[BitConverter.ToInt32(array, index)]);
                    index += 4;
                }
            }
            return index;
        }

        /// <summary>
        /// The flag is true once the containers array has been allocated, even if every container
        /// has since been taken. Each container is written as the first index in containerTextures
        /// whose texture equals its renderer's mainTexture. Example: two containers give 1 + 4 + 8
        /// = 13 bytes.
        /// </summary>
        public byte[] GetDataToSave(Texture[] containerTextures)
        {
            var list = new List<byte>();
            list.AddRange(BitConverter.GetBytes(containers != null));
            if (containers != null)
            {
                list.AddRange(BitConverter.GetBytes(containerIndex));
                Texture texture;
                for (int i = 0; i < containerIndex; i++)
                {
                    texture = containers[i].GetComponentInChildren<Renderer>().material.mainTexture;
                    for (int j = 0; j < containerTextures.Length; j++)
                    {
                        if (containerTextures[j].Equals(texture))
                        {
                            list.AddRange(BitConverter.GetBytes(j));
                            break;
                        }
                    }

                }
            }
            return list.ToArray();
        }
    }

    [Header("Audio")]
    public AudioSource audioSrc;
    /// <summary>
    /// Seconds between engine sound plays while moving, so the first play comes 35 seconds after
    /// movement starts.
    /// </summary>
    float audioCounter = 35;

    void Awake()
    {
        // Cached once; Update uses vfx[0] to decide whether the whole set is playing.
        vfx = GetComponentsInChildren<ParticleSystem>();
    }

    private void Start()
    {
        // The first child stays hidden until Update sees the ship move.
        transform.GetChild(0).gameObject.SetActive(false);

        for (int i = 0; i < containerArea.Length; i++)
        {
            // LoadSavedData calls Start directly. If Start runs again afterwards, this guard keeps
            // Init from wiping the loaded containers, and the count check below keeps
            // containerData from being loaded a second time.
            if (!containerArea[i].IsInitializated())
            {
                containerArea[i].Init(yAxisUp, zAxisForward);
            }
        }


        int count = 0;
        for (int i = 0; i < containerArea.Length; i++)
        {
            count += containerArea[i].GetContainerCount();
        }

        // Restores cargo from the last snapshot only when a fresh ship has no containers. The
        // areas are read in order, matching how Update concatenated them.
        if (containerData != null && count == 0)
        {
            int index = 0;
            for (int i = 0; i < containerArea.Length; i++)
            {
                index = containerArea[i].LoadSavedData(containerData, index, containerPrefab, containerTextures);
            }
        }
    }

    public static bool IsMovingOut()
    {
        return isMoving && !goingToHarbor;
    }

    public static int GetCurrentPathProgress()
    {
        return currentPathProgress;
    }
    
    public static int GetCurrentPathMaxLength()
    {
        // -1 signals that no path is active.
        if(currentPath != null)
        {
            return currentPath.GetMaxPos();
        }

        return -1;
    }

    public void ResumeMovement(int index)
    {
        // Unlike the static movers, this one drives the ship's own transform, with this component
        // as the owner, starting from the given index.
        if(currentPath != null)
            currentPath.StartMoving(this, transform, moveSpeed, turnRate, index);
    }

    /// <summary>
    /// Ignored while already moving. It can be called without a ship instance because the spawning
    /// is deferred: the next Update of a Navio creates pendingContainerCount containers.
    /// </summary>
    public static void MoveToHarbor(EditorPathMaker.PathData path, int containerCount, int pathIndex)
    {
        if (isMoving == false)
        {
            currentPath = path;
            pendingContainerCount = containerCount;

            isMoving = goingToHarbor = true;
            path.StartMoving(FindObjectOfType<GameManager>(), shipTracker.transform, moveSpeed, turnRate);

            //Save for data persistence
            currentPathIndex = pathIndex;
        }
    }

    public void MoveAwayFromHarbor(EditorPathMaker.PathData path, int pathIndex)
    {
        if (isMoving == false)
        {
            currentPath = path;

            // Resetting lastPosition makes the next Update treat the ship as moving. Clearing
            // containerData stops old cargo from being restored onto a new ship instance.
            lastPosition = Vector3.positiveInfinity;
            isMoving = true;
            goingToHarbor = false;
            path.StartMoving(FindObjectOfType<GameManager>(), shipTracker.transform, moveSpeed, turnRate);

            //Save for data persistence
            currentPathIndex = pathIndex;
            containerData = null;
        }
    }

    public static bool IsOnHarbor()
    {
        // True only after a trip toward the harbor has stopped. Stopping after moving out leaves
        // goingToHarbor false.
        return isMoving == false && goingToHarbor ? true : false;
    }

    /// <summary>
    /// Takes from the first area that still holds a container, so area 0 is emptied before area 1
    /// is touched.
    /// </summary>
    public Transform GetContainer()
    {
        Transform t = null;
        for (int i = 0; i < containerArea.Length; i++)
        {
            t = containerArea[i].GetContainer();
            if (t != null)
            {
                return t;
            }
        }

        return null;
    }

    /// <summary>
    /// Has to be called each frame from elsewhere. Progress is copied only while moving, so after a
    /// stop it keeps the last value.
    /// </summary>
    public static void StaticUpdate()
    {
        if (isMoving && currentPath != null)
        {
            currentPathProgress = currentPath.GetCurrentPos();
        }
    }

    void Update()
    {
        if (isMoving)
        {
            if (audioCounter <= 0.0)
            {
                audioSrc.Play();
                audioCounter = 35.0f;
            }
            else
            {
                audioCounter -= Time.deltaTime;
            }
        }

        // Exceptions here, for example when shipTracker is null, are discarded so the rest of
        // Update still runs.
        try
        {
            transform.position = shipTracker.transform.position;
            transform.rotation = shipTracker.transform.rotation;
        }
        catch { }

        // Spawn pending containers and keep their data for persistence
        if (pendingContainerCount > 0)
        {
            LoadContainerArea(pendingContainerCount, containerArea);
            // Snapshot of every area's block right after spawning, kept in containerData so saving
            // works without a Navio in the scene.
            var list = new List<byte>();
            for (int i = 0; i < containerArea.Length; i++)
            {
                list.AddRange(containerArea[i].GetDataToSave(containerTextures));
            }
            containerData = list.ToArray();
            pendingContainerCount = 0;
        }

        // Unity's Vector3 == is an approximate comparison, so a tracker that holds still for one
        // frame counts as stopped. Arriving at the harbor keeps the first child visible; only a
        // stop after moving out hides it.
        if (isMoving && transform.position == lastPosition)
        {
            isMoving = false;
            if (!goingToHarbor)
                transform.GetChild(0).gameObject.SetActive(false);
            for (int i = 0; i < vfx.Length; i++)
                if (vfx[i].isPlaying) vfx[i].Stop();
        }
        else if (lastPosition != transform.position)
        {
            transform.GetChild(0).gameObject.SetActive(true);
            isMoving = true;
            if (!vfx[0].isPlaying)
            {
                for (int i = 0; i < vfx.Length; i++)
                    if (!vfx[i].isPlaying) vfx[i].Play();
            }
        }

        lastPosition = transform.position;
    }

    public void LoadContainerArea(int containerCount, ContainerArea[] containerArea)
    {
        int i = 0;
        // Containers are spread row by row across the areas in turn, up to maxWidth per area on
        // each pass. If every area is full, AddContainer keeps returning false while i still
        // increases, so the loop still ends.
        // The seed is set once from the current millisecond, so the containers of one call draw
        // successive textures from it.
        UnityEngine.Random.InitState(System.DateTime.Now.Millisecond);
        while (i < containerCount)
        {
            // Example: 5 containers over three areas with maxWidth 2 give area 0 two, area 1 two
            // and area 2 one on the first pass.
            for (int j = 0; j < containerArea.Length; j++)
            {
                for (int k = 0; k < containerArea[j].maxWidth; k++)
                {
                    if (i < containerCount)
                    {
                        // The int overload of Random.Range excludes its maximum, so any valid
                        // index can come up. containerTextures must not be empty.
                        int textureIndex = UnityEngine.Random.Range(0, containerTextures.Length);
                        containerArea[j].AddContainer(containerPrefab, containerTextures[textureIndex]);
                        i++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Written by MoveToHarbor and reset to 0 by the first Update that spawns the containers.
    /// </summary>
    static int pendingContainerCount = 0;
    static byte[] containerData = null;

    /// <summary>
    /// Call when starting a new game so the trip and cargo of a previous run are dropped.
    /// </summary>
    public static void RestartStaticVars()
    {
        isMoving = false;
        goingToHarbor = false;
        lastPosition = Vector3.positiveInfinity;
        currentPathProgress = -1;
        currentPathIndex = -1;
        currentPath = null;
        // After a restart, shipTracker must be assigned again before any trip or save call.
        shipTracker = null;
        pendingContainerCount = 0;
        containerData = null;
    }



    /// <summary>
    /// -Load saved containers.
    /// -Load pending container count.
    /// -Set current pos.
    /// -Set current rotation.
    /// -Set current path index and resume movement.
    /// </summary>
    /// <param name="array">Save bytes.</param>
    /// <param name="index">Read position in the save bytes.</param>
    /// <param name="to">Paths leading to the harbor.</param>
    /// <param name="from">Paths leading away from the harbor.</param>
    public int LoadSavedData(byte[] array, int index, EditorPathMaker.PathData[] to, EditorPathMaker.PathData[] from)
    {
        // The lambda captures index, so each call advances the method's own read position by 12
        // bytes.
        Func<Vector3> GetVector3 = new Func<Vector3>(() =>
        {
            Vector3 vector = new Vector3();
            vector.x = BitConverter.ToSingle(array, index); index += 4;
            vector.y = BitConverter.ToSingle(array, index); index += 4;
            vector.z = BitConverter.ToSingle(array, index); index += 4;
            return vector;
        });


        // Runs first so every area is initialized before its block is read.
        Start();
        bool hasContainers = BitConverter.ToBoolean(array, index);
        index += 1;
        // Each area reads its own flag and count, which is the layout written by GetDataToSave.
        if (hasContainers)
        {
            for (int i = 0; i < containerArea.Length; i++)
            {
                index = containerArea[i].LoadSavedData(array, index, containerPrefab, containerTextures);
            }
        }
        // A restored non-zero count makes the next Update spawn the cargo of an arrival that had
        // not yet been processed.
        pendingContainerCount = BitConverter.ToInt32(array, index);
        index += 4;
        isMoving = BitConverter.ToBoolean(array, index);
        index += 1;
        goingToHarbor = BitConverter.ToBoolean(array, index);
        index += 1;
        currentPathProgress = BitConverter.ToInt32(array, index);
        index += 4;
        currentPathIndex = BitConverter.ToInt32(array, index);
        index += 4;

        shipTracker.transform.position = GetVector3();
        shipTracker.transform.eulerAngles = GetVector3();

        // The saved path index selects from to or from depending on goingToHarbor, and the path
        // resumes at the saved progress.
        if (isMoving)
        {
            if (goingToHarbor)
                currentPath = to[currentPathIndex];
            else
                currentPath = from[currentPathIndex];

            currentPath.StartMoving(FindObjectOfType<GameManager>(), shipTracker.transform, moveSpeed, turnRate, currentPathProgress);
        }
        Debug.Log("LoadShipSave :-: ");

        return index;
    }

    /// <summary>
    /// After the leading flag and the area blocks, the tail is always 4 + 1 + 1 + 4 + 4 + 12 + 12 =
    /// 38 bytes.
    /// </summary>
    public static byte[] GetDataToSave()
    {
        var list = new List<byte>();
        Action<Vector3> AddVector3 = new Action<Vector3>((vector) =>
        {
            list.AddRange(BitConverter.GetBytes(vector.x));
            list.AddRange(BitConverter.GetBytes(vector.y));
            list.AddRange(BitConverter.GetBytes(vector.z));
        });

        
        var navio = FindObjectOfType<Navio>();
        // True when either source of area blocks exists. If both are absent, no area data follows,
        // and LoadSavedData skips the areas too.
        list.AddRange(BitConverter.GetBytes(navio != null || containerData != null));
        if (navio != null)
        {
            for (int i = 0; i < navio.containerArea.Length; i++)
            {
                list.AddRange(navio.containerArea[i].GetDataToSave(navio.containerTextures));

            }
        }
        else
        {
            // Without a ship in the scene, the last snapshot from Update stands in for the live
            // areas.
            if (containerData != null)
                list.AddRange(containerData);
        }
        list.AddRange(BitConverter.GetBytes(pendingContainerCount));
        list.AddRange(BitConverter.GetBytes(isMoving));
        list.AddRange(BitConverter.GetBytes(goingToHarbor));
        list.AddRange(BitConverter.GetBytes(currentPathProgress));
        list.AddRange(BitConverter.GetBytes(currentPathIndex));
        AddVector3(shipTracker.transform.position);
        AddVector3(shipTracker.transform.eulerAngles);

        return list.ToArray();
    }
}
