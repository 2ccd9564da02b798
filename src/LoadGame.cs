/*
 * Shows a loading overlay and drives scene loading behind it, either once at launch or when
 * travelling between maps. On enable, a CurrentMapIndex of -1 starts the launch path: after 3
 * seconds LoadLevel runs load, which additively loads scenes 1 and 3, restores the save and fades
 * the overlay out. TravelToMap is the other entry point. It saves progress, unloads the current
 * map scene, loads the chosen one and places the camera rig for it. Both paths fade through
 * smoothCanvasGroup, update progressBar, and end by deactivating loadCamera and this GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LoadGame : MonoBehaviour
{

    public RectTransform rotor;
    public RectTransform gameLogo;
    public Text loadingText;
    public Slider progressBar;
    public Camera loadCamera;
    private CanvasGroup canvasGroup;
    private GameObject map1PurchaseFieldUI;
    private GameObject map2PurchaseFieldUI;
    private CanvasGroup mainCanvasGroup;

    /// <summary>
    /// Stays true from startup until load has restored the save, then is set to false; travelling
    /// between maps never resets it.
    /// </summary>
    public static bool LoadingGame = true; 

    /// <summary>
    /// loadTravel waits on this flag, and smoothLoadTravel clears it once the new map is set up.
    /// isloading is what IsLoading reports to other code.
    /// </summary>
    private bool loadingTravel;
    private bool isloading;

    private void OnEnable()
    {
        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }


        // The launch load runs only while no map index is set yet; at any other value, enabling
        // just starts the animations below.
        if (GameManager.CurrentMapIndex == -1)
        {            
            AudioListener.volume = 0;
            GameManagerClasses.CleanUpBuildFiles();
         
            StartCoroutine(GameManagerClasses.WaitThenDo(3, () =>
            {
                LoadLevel();
            }));
        }
        

        StartCoroutine(LoadingText());
        StartCoroutine(LogoAnimation());
        StartCoroutine(RotorAnimation());

    }

    private IEnumerator RotorAnimation()
    {
        while (enabled)
        {
            // Writes the local z angle from the world z angle minus 100 degrees per second, so the
            // rotor turns clockwise at that rate when its parent has no z rotation.
            rotor.transform.localEulerAngles = new Vector3(0, 0, rotor.transform.eulerAngles.z - 100 * Time.deltaTime);

            yield return null;
        }
    }

    private IEnumerator LogoAnimation()
    {
        float t;
        Vector3 a = Vector3.one * 1.25f;
        Vector3 b = Vector3.one;

        t = 0;
        while (t < 3)
        {
            if (gameLogo != null)
            {
                // Grows the logo from scale 1 to 1.25 over 3 seconds (at t = 1.5 the scale is
                // 1.125) and leaves it there; a missing logo ends the animation.
                gameLogo.localScale = Vector3.Lerp(b, a, t/3);
            }
            else
                break;
            t += Time.deltaTime;
            yield return null;
        }

        yield return null;



        yield break;
    }


    private IEnumerator LoadingText()
    {
        string loadingWord = "加载中";

        if (GameManager.language == SystemLanguage.Portuguese)
        {
            loadingWord = "Carregando";
        }

        if (GameManager.language == SystemLanguage.Spanish)
        {
            loadingWord = "Cargando";
        }

        // Cycles the word with zero to three trailing dots, one step every 0.5 seconds, so a full
        // cycle takes 2 seconds.
        while (enabled)
        {
            loadingText.text = loadingWord;
            yield return new WaitForSeconds(0.5f);
            loadingText.text = loadingWord + ".";
            yield return new WaitForSeconds(0.5f);
            loadingText.text += ".";
            yield return new WaitForSeconds(0.5f);
            loadingText.text += ".";
            yield return new WaitForSeconds(0.5f);
        }
    }
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void FixedUpdate()
    {

    }

    public bool IsLoading()
    {

        return isloading;
    }


    private void LoadLevel()
    {
        // Seeds Unity's Random with the current millisecond, a value from 0 to 999.
        Random.InitState(System.DateTime.Now.Millisecond);
        StartCoroutine(load());

    }

    public void TravelToMap(int index)
    {
        Random.InitState(System.DateTime.Now.Millisecond);
        loadingTravel = true;
        // Both flags are set before the coroutine starts, so IsLoading returns true from this call
        // onward.
        isloading = true;
        StartCoroutine(loadTravel(index));
    }
  

        private IEnumerator loadTravel(int index)
    {
        progressBar.value = 0;

        StartCoroutine(smoothCanvasGroup(canvasGroup, 1, 0.5f));
        // smoothCanvasGroup ends by assigning the target exactly, which is what lets this wait
        // end.
        while (canvasGroup.alpha < 1)
        {
            yield return null;
        }


        // Progress is saved while the old map scene is still loaded, because the unload in
        // smoothLoadTravel removes its objects. A RockTreeData must exist here.
        RockTreeData treeData = FindObjectOfType<RockTreeData>();

        treeData.SaveCurrentMapProgress();
        Porto.SaveCurrentProgress(false);
        StartCoroutine(smoothLoadTravel(index));



        while (loadingTravel)
        {
            yield return null;
        }
        isloading = false;
        StartCoroutine(smoothCanvasGroup(canvasGroup, 0, 0.5f));
        yield return new WaitForSeconds(0.5f);
        loadCamera.gameObject.SetActive(false);
        // Deactivating the object stops its coroutines at their next yield, so the save and
        // PurchaseField lines below still run in this step.
        gameObject.SetActive(false);

        Porto.SaveCurrentProgress(true);

        FindObjectOfType<PurchaseField>().enabled = false;
        yield return null;
    }

    private IEnumerator smoothLoadTravel(int index)
    {
        AsyncOperation asyncOp = SceneManager.UnloadSceneAsync(GameManager.CurrentMapIndex);

        while (!asyncOp.isDone)
        {
            // Unload progress fills the first half of the bar; for example, progress 0.6 shows
            // 0.3.
            progressBar.value = asyncOp.progress / 2;
            yield return null;
        }

        // The index is set before the new scene loads and set again after the camera setup.
        GameManager.CurrentMapIndex = index;
        asyncOp = SceneManager.LoadSceneAsync(index, LoadSceneMode.Additive);
        Application.backgroundLoadingPriority = ThreadPriority.Low;
        while (!asyncOp.isDone)
        {
            // Load progress fills the second half; for example, progress 0.6 shows 0.8.
            progressBar.value = 0.5f + asyncOp.progress / 2;
        

            yield return null;
        }

        Transform camTransform = FindObjectOfType<CameraTouchControl>().transform;
        camTransform.GetComponent<Collider>().enabled = true;

        // Only map indices 1 and 2 reposition the rig, its first child and the CameraWallPass
        // distance; any other index leaves the camera where it was.
        switch (index)
        {
            case 1:
                camTransform.position = new Vector3(115.8262f, 0, 296.8188f);
                camTransform.eulerAngles = new Vector3(0, -220, 0);
                camTransform.GetChild(0).localPosition = new Vector3(0, 84.47601f, 0);
                camTransform.GetChild(0).localEulerAngles = new Vector3(-45.906f, -0.012f, -0.2f);
                camTransform.GetChild(0).GetChild(0).GetComponent<CameraWallPass>().maxDistance = 45;

                break;
            case 2:
                camTransform.position = new Vector3(266.8537f, 0, 382.0211f);
                camTransform.eulerAngles = new Vector3(0, -220, 0);
                camTransform.GetChild(0).localPosition = new Vector3(0, 93.49017f, 0);
                camTransform.GetChild(0).localEulerAngles = new Vector3(-67.134f, 64.269f, -0.216f);
                camTransform.GetComponentInChildren<CameraWallPass>().maxDistance = 110;
                print("Mapa da barrargem");
                break;
        }



        GameManagerClasses.ActiveRedMesh(false);
        GameManager.CurrentMapIndex = index;

        GameManagerClasses.UpdateUI_Data();

        // Releases the wait loop in loadTravel, which then fades the overlay out.
        loadingTravel = false;
        yield return null;
    }

    /// <summary>
    /// A target of 0 fades from 1 to 0 whatever the starting alpha; any other target ramps from 0
    /// up to the target. With time 0.5 and t 0.25, alpha is 0.5.
    /// </summary>
    private IEnumerator smoothCanvasGroup(CanvasGroup group, float target, float time)
    {
        float t = 0;
        while (t < time)
        {
            if (target == 0)
            {
                group.alpha = 1 - (t / time);
            }
            else
            {
                group.alpha = (t / time) * target;
            }


            t += Time.deltaTime;
            yield return null;
        }

        group.alpha = target;

        yield break;
    }

    private IEnumerator load()
    {
        progressBar.value = 0;
        // The fade-in and camera switch happen only when the overlay starts fully transparent.
        if (canvasGroup.alpha == 0)
        {
            StartCoroutine(smoothCanvasGroup(canvasGroup, 1, 0.5f));

            while (canvasGroup.alpha != 1)
            {
                yield return null;
            }

            // The list is taken once: each camera turned off leaves the live one.
            Camera[] cameras = Camera.allCameras;
            for (int i = 0; i < cameras.Length; i++)
            {
                cameras[i].gameObject.SetActive(false);
            }
            loadCamera.gameObject.SetActive(true);
        }



        // Scene 1 maps load progress to 0.2–0.5 on the bar, and scene 3 below maps it to 0.5–0.8.
        GameManager.CurrentMapIndex = 1;
        AsyncOperation asyncOp = SceneManager.LoadSceneAsync(1, LoadSceneMode.Additive);
        Application.backgroundLoadingPriority = ThreadPriority.Low;
        progressBar.value = 0.2f;
        while (!asyncOp.isDone)
        {
            progressBar.value = 0.2f + asyncOp.progress * 0.3f;

            yield return null;
        }

        progressBar.value = 0.5f;
        yield return null;

        // Sources are collected before scene 3 loads, so only sources already present are disabled
        // and then re-enabled after the save is restored.
        AudioSource[] sources = FindObjectsOfType<AudioSource>();

        for (int i = 0; i < sources.Length; i++)
        {
            sources[i].enabled = false;
        }

        asyncOp = SceneManager.LoadSceneAsync(3, LoadSceneMode.Additive);

        while (!asyncOp.isDone)
        {
            progressBar.value = 0.5f + asyncOp.progress * 0.3f;
            yield return null;
        }

        progressBar.value = 0.9f;
        // Scene 3 becomes the active scene before ShipTracker is created, so that new GameObject
        // is placed in scene 3.
        SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex(3));
        GameManager.loadGame = this;
        Navio.shipTracker = new GameObject("ShipTracker");
        SO_UI_Root SOdata = FindObjectOfType<GameManager>().souiRoot;

        // Buildings are added in ascending builtMapIndex order before the save data is applied to
        // them.
        GameManager.GameBuildings.AddRange(System.Linq.Enumerable.OrderBy(FindObjectsOfType<ElectricCentral>(), central => central.builtMapIndex));
        SaveGameManager.LoadGame(SOdata.items, SOdata.BuildingParent);
        GameManagerClasses.UpdateUI_Data();
        for (int i = 0; i < sources.Length; i++)
        {
            sources[i].enabled = true;
        }

        float t = 0;
        while (t < 3)
        {
            // The value grows by t/3, so it reaches 1.0 at t = 0.3; the Slider clamps larger
            // values to its maxValue.
            progressBar.value = 0.9f + (t / 3f);
            t +=Time.deltaTime;
            yield return null;
        }

        progressBar.value = 1f;

      
        StartCoroutine(smoothCanvasGroup(canvasGroup, 0, 0.5f));
        // Saving is allowed only once loading has fully restored the game.
        SaveGameManager.SafeToSaveGame = true;
        LoadingGame = false;

        CheckGameOver.Check();
        yield return new WaitForSeconds(0.5f);
        loadCamera.gameObject.SetActive(false);


        gameObject.SetActive(false);
        yield return null;

    }

   




}
