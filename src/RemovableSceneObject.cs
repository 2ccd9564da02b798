/*
 * Handles a tree or rock that the player pays to remove over time. RemoveThis checks the current
 * map's price against Money, asks RockTreeData to start the removal, charges only if that
 * succeeds, and starts RemoveProcess. That coroutine runs on RockTreeData and calls
 * RemoveObjectFunc every frame to place and fill a countdown icon until the reported time is -1.
 * Start and RemoveCheck resume removals that RockTreeData already tracks, keyed by sibling index
 * and tree flag. Remove animates and sounds a falling copy and deactivates the original.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class RemovableSceneObject : PObject_Base
{

    public SceneObject SceneObjectType;

    /// <summary>
    /// Keeps the RemoveProcess loop running; OnDisable clears it, so the loop ends on its next
    /// frame.
    /// </summary>
    public bool removing;

    private bool startLate;

    [HideInInspector]
    public GameObject removeIcon;

    [HideInInspector]
    public Text time_text;

    [HideInInspector]
    public Image load_image;

    /// <summary>
    /// RockTreeData identifies this object by its sibling index, so changing the sibling order
    /// changes which record it reads.
    /// </summary>
    private RockTreeData rtdata;

    public void Remove(AudioClip clip)
    {

        // The copy carries the sound and the animation while the original is deactivated at once.
        // The coroutines run on GameManager because Unity stops coroutines on a deactivated
        // object, and the copy is destroyed after 5 s.
        GameObject fallingCopy = Instantiate(gameObject);
        AudioSource source = fallingCopy.AddComponent<AudioSource>();

        source.spatialBlend = 1;
        source.volume = .3f;
        source.maxDistance = 40;

        source.rolloffMode = AudioRolloffMode.Linear;
        source.clip = clip;

        source.Play();

        GameManager game = FindObjectOfType<GameManager>();
        game.StartCoroutine(Animation(fallingCopy.transform));

        game.StartCoroutine(GameManagerClasses.WaitThenDo(5, () => { Destroy(fallingCopy); }));
        gameObject.SetActive(false);

    }

    IEnumerator Animation(Transform obj)
    {

        Vector3 rotation = obj.eulerAngles;
        Vector3 initialRotation = rotation;

        UnityEngine.Random.InitState(System.DateTime.Now.Millisecond);
        // Range(0, 4) returns 0 to 3, so every case is reachable; each case tips 90° on one axis
        // plus a random 0–90° on the other.
        int type = UnityEngine.Random.Range(0, 4);

        switch (type)
        {
            case 0:
                rotation.x += 90;
                rotation.z -= UnityEngine.Random.Range(0f, 90f);
                break;
            case 1:
                rotation.x -= 90;
                rotation.z += UnityEngine.Random.Range(0f, 90f);
                break;
            case 2:
                rotation.z += 90;
                rotation.x -= UnityEngine.Random.Range(0f, 90f);
                break;
            case 3:
                rotation.z -= 90;
                rotation.x += UnityEngine.Random.Range(0f, 90f);
                break;
            default:
                break;
        }

        // Rocks skip the tipping and only sink 10 units over 2 s; trees rotate for 2 s and then
        // sink the same way.
        if (SceneObjectType == SceneObject.Rock)
        {

            rotation = obj.position;
            initialRotation = rotation;

            rotation.y -= 10;

            for (float i = 0; i < 2; i += Time.deltaTime)
            {
                // The loop stops once i reaches 2, so the last frame sits slightly short of the
                // full target.
                obj.position = Vector3.Lerp(initialRotation, rotation, i / 2);
                yield return null;
            }

            yield break;

        }
        else
        {
            for (float i = 0; i < 2; i += Time.deltaTime)
            {
                obj.eulerAngles = Vector3.Lerp(initialRotation, rotation, i / 2);
                yield return null;
            }
        }

        rotation = obj.position;
        initialRotation = rotation;

        rotation.y -= 10;

        for (float i = 0; i < 2; i += Time.deltaTime)
        {
            obj.position = Vector3.Lerp(initialRotation, rotation, i / 2);
            yield return null;
        }

    }

    public enum SceneObject { Tree, Rock }

    protected override void Start()
    {

        base.Start();

        rtdata = FindObjectOfType<RockTreeData>();

        // Resumes a removal that RockTreeData reports as already running for this index and type.
        if (rtdata.ImBeingRemoved(transform.GetSiblingIndex(), SceneObjectType == SceneObject.Tree))
        {
            StartRemoveProcess();
        }

    }

    public void RemoveCheck()
    {

        if (rtdata.ImBeingRemoved(transform.GetSiblingIndex(), SceneObjectType == SceneObject.Tree))
        {
            StartRemoveProcess();
        }

    }

    /// <summary>
    /// base.Update is not called, so only the panel is reacquired and the base map-visibility
    /// toggling does not run for these objects.
    /// </summary>
    protected override void Update()
    {

        if (UIPanelItem == null)
        {
            try
            {
                tapOnObject = FindObjectOfType<TapOnObject>();
                UIPanelItem = tapOnObject.ObjectUI.GetComponent<UIPanelItem>();
            }
            catch
            {
            }

        }

    }

    protected override void OnDestroy()
    {

        base.OnDestroy();

    }

    /// <summary>
    /// Remove deactivates the original, which clears the icon here and ends the RemoveProcess loop.
    /// </summary>
    void OnDisable()
    {

        if (removeIcon != null)
        {
            Destroy(removeIcon);
        }

        removing = false;

    }

    IEnumerator RemoveProcess()
    {

        removing = true;

        while (removing)
        {
            // A remaining time of -1 from RockTreeData ends the loop.
            if (RemoveObjectFunc() == -1)
            {
                removing = false;
            }

            yield return null;
        }

        if (removeIcon != null)
        {
            Destroy(removeIcon);
        }

        // Refreshes the panel, when open, so it no longer shows the object as being removed.
        if (UIPanelItem.gameObject.activeSelf)
            UIPanelItem.RefreshData();

        yield return null;

    }

    public void RemoveThis()
    {

        // The lambda sets ok, so money is taken only after StartRemoving has accepted the removal.
        bool ok = false;
        // The price charged is the one shown, read before StartRemoving raises it.
        RockTreeData.TreeData mapData = GameManager.CurrentMapIndex == 1 ? RockTreeData.rockTreeData : RockTreeData.rockTreeData2;
        // Map 1 reads rockTreeData and every other map reads rockTreeData2, matching the
        // affordability checks below.
        float price = (SceneObjectType == SceneObject.Rock ? mapData.RocksPrice : mapData.TreesPrice).GetTreeProduction();

        Action tryStartRemoving = () =>
        {

            // When StartRemoving refuses, only a button sound plays and nothing is charged.
            if (rtdata.StartRemoving(transform.GetSiblingIndex(), SceneObjectType == SceneObject.Tree ? true : false))
            {

                StartRemoveProcess();
                tapOnObject.CloseUI();

                ok = true;

            }
            else
            {
                GameManagerClasses.PlayButtonSound();
            }

        };

        // The checks use price <= Money, so a price of 50 with exactly 50 money is allowed.
        if (GameManager.CurrentMapIndex == 1)
        {

            if (SceneObjectType == SceneObject.Rock)
            {

                if (RockTreeData.rockTreeData.RocksPrice.GetTreeProduction() <= GameManager.Money)
                {

                    tryStartRemoving();

                    if (ok)
                    {
                        GameManagerClasses.RemoveMoney(price);
                    }

                    return;

                }
                else
                {
                    GameManagerClasses.PlayButtonSound();
                    return;
                }

            }
            else
            {

                if (RockTreeData.rockTreeData.TreesPrice.GetTreeProduction() <= GameManager.Money)
                {

                    tryStartRemoving();

                    if (ok)
                    {
                        GameManagerClasses.RemoveMoney(price);
                    }

                    return;

                }
                else
                {
                    GameManagerClasses.PlayButtonSound();
                    return;
                }

            }

        }

        if (SceneObjectType == SceneObject.Rock)
        {

            if (RockTreeData.rockTreeData2.RocksPrice.GetTreeProduction() <= GameManager.Money)
            {

                tryStartRemoving();

                if (ok)
                {
                    GameManagerClasses.RemoveMoney(price);
                }

                return;

            }
            else
            {
                GameManagerClasses.PlayButtonSound();
                return;
            }

        }
        else
        {

            if (RockTreeData.rockTreeData2.TreesPrice.GetTreeProduction() <= GameManager.Money)
            {

                tryStartRemoving();

                if (ok)
                {
                    GameManagerClasses.RemoveMoney(price);
                }

                return;

            }
            else
            {
                GameManagerClasses.PlayButtonSound();
                return;
            }

        }

    }

    private void StartRemoveProcess()
    {

        if (tapOnObject == null)
        {
            tapOnObject = FindObjectOfType<TapOnObject>();
            Update();
        }

        // Runs the coroutine on RockTreeData, then creates the icon under IconsParent as the first
        // sibling. It expects child 0 to hold the progress Image and a Text for the time.
        rtdata.StartCoroutine(RemoveProcess());
        removeIcon = Instantiate(tapOnObject.RemovingUIPrefab, tapOnObject.IconsParent);
        removeIcon.transform.SetAsFirstSibling();
        load_image = removeIcon.transform.GetChild(0).GetComponent<Image>();
        time_text = removeIcon.GetComponentInChildren<Text>();

    }

    private float RemoveObjectFunc()
    {

        // The same lookup runs with the last argument false and then true; the first value is
        // displayed and compared with the second.
        float actualTime = rtdata.GetRemoveTime(transform.GetSiblingIndex(), SceneObjectType == SceneObject.Tree, false);
        float removeTime = rtdata.GetRemoveTime(transform.GetSiblingIndex(), SceneObjectType == SceneObject.Tree, true);

        // On another map the icon is hidden but the time is still returned, so the removal keeps
        // running.
        if (GameManager.CurrentMapIndex != builtMapIndex)
        {
            if (removeIcon != null)
            {
                removeIcon.gameObject.SetActive(false);
            }
            return actualTime;
        }

        // Configura a posição do emoji
        if (removeIcon != null)
        {

            removeIcon.transform.position = Camera.main.WorldToScreenPoint(transform.position + Vector3.up * (this.SceneObjectType == SceneObject.Tree ? 10 : 0));

            float camDist = Vector3.Distance(Camera.main.transform.position, transform.position);
            // Scale is 2 - distance/70, so the icon hides beyond 140 units. A distance of 35 gives
            // 1.5, clamped to 1; 120 gives about 0.29, shown at the 0.5 floor.
            camDist = 2 - (camDist / 70);

            if (camDist <= 0)
            {
                removeIcon.SetActive(false);
            }
            else
            {
                removeIcon.SetActive(true);
            }

            camDist = Mathf.Clamp(camDist, 0.5f, 1);

            removeIcon.transform.localScale = new Vector2(camDist, camDist);

            if (time_text != null && load_image != null && actualTime != -1)
            {
                time_text.text = GameManagerClasses.FormatTime(TimeSpan.FromSeconds(actualTime));
                // Fill is 1 - actual/remove, so 15 of 60 gives 0.75.
                load_image.fillAmount = ((actualTime / removeTime) - 1) * -1;
            }

        }

        return actualTime;

    }
}
