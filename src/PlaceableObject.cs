/*
 * Drives drag-to-place of a building. While unplaced, the object follows the pointer's ray onto
 * the ground, tests its anchor points against other objects tagged PlaceableObject, and tints all
 * renderers green or red by the result. Anchors are vertices of child AdjustRedMesh meshes, kept
 * in local space so they follow each move and rotation. Movement runs the test and the move,
 * SetValidPos and SetMaterials handle the tint, and Place commits by restoring the original
 * materials. While dragging, the shared flags GameManagerClasses.IsPlacingObject and
 * CameraTouchControl.forceNoMovement are raised; once Placed, Update clears them and disables this
 * component.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PlaceableObject : MonoBehaviour
{
    public bool Placed = false;
    public bool staticObject = false;
    /// <summary>
    /// Yaw in degrees. Update applies it to terrain objects, and a change re-runs the placement
    /// test.
    /// </summary>
    [Range(0, 180)]
    public float Rotation;
    float LastRotation;
    List<Material[]> materialsBackup;
    bool MaterialChanged;
    Renderer[] renderers;
    /// <summary>
    /// Anchor points in local space; each is cast down from above to test for overlap.
    /// </summary>
    Vector3[] Ancoras;
    bool atValidPosition = false;
    /// <summary>
    /// 0 means the backed-up original materials, 1 the green valid tint and 2 the red invalid tint.
    /// </summary>
    int currentMaterial;
    /// <summary>
    /// Set when a pointer ray hits this object and kept until the mouse button is released, so a
    /// drag continues even if the pointer slips off the object.
    /// </summary>
    bool MousePressed = false;
    Vector3 TerrainPoint = new Vector3();
    AdjustRedMesh[] RedMesh; string terrainTag = "Terrain";
    private RiverController river;

    public bool placeOnTerrain = true;

    public bool IsAtValidPosition
    {
        get
        {
            return atValidPosition;
        }
    }

    public bool Place()
    {
        // firstCheck re-tests without moving the object. purchaseCheck skips the
        // water-above-ground rejection, so at purchase only the anchor checks decide validity.
        Movement(true, true);
        if (IsAtValidPosition == true)
        {
            Placed = true;
            SetMaterials(0);
            return true;
        }
        return false;
    }

    void Start()
    {
        if (RedMesh == null) RedMesh = transform.GetComponentsInChildren<AdjustRedMesh>();
        List<Vector3> Vertices = new List<Vector3>();
        Vector3[] all = null;
        for (int i = 0; i < RedMesh.Length; i++) {
            // World-space vertices are converted into this transform's local space.
            all = RedMesh[i].GetVerticesWorldPosition();
            for (int a = 0; a < all.Length; a++)
                Vertices.Add(transform.InverseTransformPoint(all[a]));
        }
        Ancoras = Vertices.ToArray();
        renderers = GetComponentsInChildren<Renderer>();
        // Renderer.materials hands back per-renderer instances. These are what SetMaterials(0)
        // restores, so the backup must be taken before the first tint.
        materialsBackup = new List<Material[]>();
        for (int i = 0; i < renderers.Length; i++)
        {
            materialsBackup.Add(renderers[i].materials);
        }
        if (!Placed)
        {
            SetMaterials(2);
            Movement(true);
        }
        MaterialChanged = true;
        // Syncing Rotation to the current yaw keeps Update from snapping the object to the default
        // angle.
        Rotation = transform.rotation.eulerAngles.y;
        Movement(true);
    }

    public void Movement(bool firstCheck)
    {
        Movement(firstCheck, false, Input.mousePosition);
    }

    public void Movement(bool firstCheck, bool purchaseCheck)
    {
        Movement(firstCheck, purchaseCheck, Input.mousePosition);
    }

    void Movement(bool firstCheck, bool purchaseCheck, Vector3 screenPoint)
    {
        if (staticObject == true)
        {
            StaticObjectCheck();
            return;
        }
        // RaycastAll returns every hit along the pointer ray, in no set order.
        Ray ray = Camera.main.ScreenPointToRay(screenPoint); RaycastHit[] hits = Physics.RaycastAll(ray);

        if (hits != null)
        {
            if (MousePressed == false)
            {
                for (int a = 0; a < hits.Length; a++)
                {
                    if (hits[a].transform == transform)
                    {
                        MousePressed = true;
                        break;
                    }
                }
            }
            // firstCheck runs the test without a press and, further down, without moving the
            // object.
            if (MousePressed == true || firstCheck == true)
            {
                CameraTouchControl.forceNoMovement = true;
                if (firstCheck == false)
                {
                }
                Vector3 getPoint = Vector3.negativeInfinity; bool gotTerrainPoint = false;
                // The last terrainTag hit in the array becomes TerrainPoint. getPoint takes River
                // hits (only for terrain placement) and Ocean hits, with the last of them winning.
                foreach (RaycastHit hit in hits)
                {
                    if (hit.transform.CompareTag(terrainTag) == true)
                    {
                        gotTerrainPoint = true; TerrainPoint = hit.point;
                    }
                    if (placeOnTerrain == true && hit.transform.CompareTag("River") == true)
                    {
                        getPoint = hit.point;
                    }
                    if (hit.transform.CompareTag("Ocean") == true)
                    {
                        getPoint = hit.point;
                    }
                }
                // For river placement the highest terrain hit replaces the water point: a riverbed
                // below the water leaves the water point in use, a bank above it is invalid.
                // getPoint starts below any hit, so ground or water below y 0 is no exception.
                if(placeOnTerrain == false)
                {
                    foreach (RaycastHit hit in hits)
                    {
                        if (hit.transform.CompareTag("Terrain") == true)
                        {
                            if (hit.point.y > getPoint.y)
                                getPoint = hit.point;
                        }
                    }
                }
                // With no terrainTag hit under the pointer, neither validity nor position changes.
                if (gotTerrainPoint == true)
                {
                    bool placeOk = true;
                    for (int i = 0; i < Ancoras.Length; i++)
                    {
                        if (placeOk == false) break;
                        // Each anchor is cast from 500 units above; a 0.1 radius sweep catches any
                        // other PlaceableObject over that spot.
                        ray = new Ray(transform.TransformPoint(Ancoras[i]) + Vector3.up * 500, Vector3.down);
                        hits = Physics.SphereCastAll(ray, 0.1f);
                        if (hits != null)
                        {
                            for (int a = 0; a < hits.Length; a++)
                            {
                                if (hits[a].transform.CompareTag("PlaceableObject") == true && hits[a].transform != transform)
                                {
                                    placeOk = false;
                                    break;
                                }
                            }
                        }
                        // For water placement, an anchor whose closest sphere hit is Terrain lies
                        // over land and fails.
                        if (placeOnTerrain == false)
                        {
                            RaycastHit hit;
                            if (Physics.SphereCast(ray, 0.5f, out hit))
                            {
                                if (hit.transform.CompareTag("Terrain") == true)
                                {
                                    placeOk = false;
                                }
                            }
                        }
                    }
                    if (placeOk == true) { SetValidPos(true); }
                    else { SetValidPos(false); }
                    // For example, terrain at y 2 under ocean at y 0 moves the object to the
                    // terrain point, while ocean at y 3 over terrain at y 2 marks it invalid and
                    // moves it onto the water. With no water hit, getPoint.y stays at negative
                    // infinity and the terrain point is used.
                    if (getPoint.y < TerrainPoint.y)
                    {
                        if (firstCheck == false)
                            transform.position = TerrainPoint;
                    }
                    else
                    {
                        if (purchaseCheck == false)
                        {
                            SetValidPos(false);
                        }
                        if (firstCheck == false)
                            transform.position = getPoint;
                    }
                }
            }
            else
            {
                // When the pointer is not on the object and there is no first check, camera
                // control is given back.
                CameraTouchControl.forceNoMovement = false;
            }
        }
    }

    /// <summary>
    /// Materials are rebuilt only when the tint changes, not on every frame of a drag.
    /// </summary>
    void SetValidPos(bool ok)
    {
        atValidPosition = ok;
        if (ok == true)
        {
            if (currentMaterial != 1)
                SetMaterials(1);
        }
        else
        {
            if (currentMaterial != 2)
                SetMaterials(2);
        }
    }

    private void OnDisable()
    {
        GameManagerClasses.IsPlacingObject = false;
    }

    void Update()
    {
        if (placeOnTerrain)
        {
            terrainTag = "Terrain";
        }
        else
        {
            terrainTag = "River";
            if (river == null) river = FindObjectOfType<RiverController>();
            else river.CorrectRotation(transform);
        }
        if (!Placed)
        {
            GameManagerClasses.IsPlacingObject = true;
            if (Input.GetKey(KeyCode.Mouse0))
            {
                int fingerId = -1;
                // Mouse input uses pointer id -1; when there are touches, the first touch's
                // fingerId is checked instead.
                if (Input.touchCount > 0) fingerId = Input.GetTouch(0).fingerId;
                // Drags are ignored while the pointer is over UI or a UI element holds the
                // selection.
                if (EventSystem.current.IsPointerOverGameObject(fingerId) == false && EventSystem.current.currentSelectedGameObject == null)
                {
                    Movement(false);
                    // Child red meshes are re-draped onto the ground at the new position.
                    for (int i = 0; i < RedMesh.Length; i++)
                        RedMesh[i].DeformMesh();
                }
            }
            // Static objects and water placements keep their rotation from elsewhere; water
            // placements get it from RiverController.
            if (placeOnTerrain == true && staticObject == false)
            {
                transform.rotation = Quaternion.Euler(new Vector3 (transform.rotation.eulerAngles.x, Rotation, transform.rotation.eulerAngles.z));
            }
        }
        else
        {
            GameManagerClasses.IsPlacingObject = false;
            CameraTouchControl.forceNoMovement = false;
            enabled = false;
        }
        if (Input.GetKeyUp(KeyCode.Mouse0))
        {
            MousePressed = false;
            CameraTouchControl.forceNoMovement = false;
        }
        // A change in Rotation re-tests in place with purchaseCheck set, so the anchors decide
        // validity.
        if (LastRotation != Rotation)
        {
            Movement(true, true);
        }
        LastRotation = Rotation;
    }

    /// <summary>
    /// Static objects are tested at their pivot only. They are invalid if the downward ray meets a
    /// PlaceableObject whose parent is named Terrenos, and valid otherwise, including when nothing
    /// is hit.
    /// </summary>
    void StaticObjectCheck() {
        if (staticObject == true)
        {
            RaycastHit[] h = Physics.RaycastAll(new Ray(transform.position + Vector3.up * 500, Vector3.down));
            if (h != null)
            {
                bool ok = true;
                for (int i = 0; i < h.Length; i++)
                {
                    if (h[i].transform.CompareTag("PlaceableObject") == true && h[i].transform.parent.name == "Terrenos")
                    {
                        ok = false;
                        SetValidPos(false);
                        break;
                    }
                }
                if (ok == true)
                {
                    SetValidPos(true);
                }
            }
        }
    }

    void SetMaterials(int status)
    {
        // A tinted set being replaced is used by nothing else, so it is destroyed.
        if (currentMaterial != 0)
            for (int i = 0; i < renderers.Length; i++)
                foreach (Material m in renderers[i].materials) Destroy(m);
        if (status == 0)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].materials = materialsBackup[i];
            }
        }
        else
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                // One tint material per slot keeps the renderer's material count unchanged.
                Material[] mt = new Material[renderers[i].materials.Length];
                for (int a = 0; a < renderers[i].materials.Length; a++) {
                    mt[a] = new Material(Shader.Find("Standard"));
                    StandardShaderUtils.ChangeRenderMode(mt[a], StandardShaderUtils.BlendMode.Transparent);
                    if (status == 1)
                        mt[a].color = Color.green;
                    else if (status == 2)
                        mt[a].color = Color.red;
                    
                    mt[a].EnableKeyword("_EMISSION");
                    // LinearToGammaSpace(1f) is 1, so the emission equals the tint: pure green or
                    // pure red.
                    mt[a].SetColor("_EmissionColor", mt[a].color * Mathf.LinearToGammaSpace(1f));
                }

                renderers[i].materials = mt;
            }
        }
        currentMaterial = status;
    }
}
