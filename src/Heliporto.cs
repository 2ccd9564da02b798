/*
 * Runs a trip to another map from a heliport: takeoff animation and sound, the map load, and then
 * the landing at the new map's heliport. IniciaViagem ignores requests while a trip is running or
 * when no loadGame exists, and it starts Load on the loadGame object. Load turns off saving and
 * locks taps until landing begins, then re-enables saving through a delayed call with 3 seconds.
 */
using System.Collections;
using UnityEngine;

public class Heliporto : PObject_Base
{
    public Helicoptero helicoptero;

    [HideInInspector]
    bool travelOnGoing;
    public bool CanTravel()
    {
        if (GameManager.loadGame == null)
            return false;

        return true;
    }
    public void IniciaViagem(int mapIndex)
    {
        if (travelOnGoing)
            return;
        if (!CanTravel())
            return;

        travelOnGoing = true;

        // The loadGame object is activated first because Unity cannot start a coroutine on an
        // inactive GameObject.
        GameManager.loadGame.gameObject.SetActive(true);
        GameManager.loadGame.StartCoroutine(Load(mapIndex));
    }
    IEnumerator Load(int index)
    {
        SaveGameManager.SafeToSaveGame = false;

        tapOnObject.LockTapDetection();
        var purchaseField = FindObjectOfType<PurchaseField>();
        purchaseField.enabled = false;
        helicoptero.Decola();
        var helisound = helicoptero.gameObject.AddComponent<AudioSource>();

        Random.InitState(System.DateTime.Now.Millisecond);
        helisound.clip = Resources.Load<AudioClip>("SFX/Helicoptero/decola");

        helisound.loop = false;
        helisound.spatialBlend = 1;
        helisound.rolloffMode = AudioRolloffMode.Linear;
        helisound.maxDistance = 350;
        helisound.Play();

        // The map load starts 3.5 s in, while the helicopter is still climbing.
        yield return new WaitForSeconds(3.5f);

        GameManager.loadGame.gameObject.SetActive(true);
        GameManager.loadGame.TravelToMap(index);

        // Polls once per frame until the load finishes.
        while (GameManager.loadGame.IsLoading())
            yield return null;

        purchaseField.enabled = true;
        // After the map load, the heliport of the new map is looked up, since the one that started
        // the trip may belong to the old map and stay in the scene, hidden.
        var helicopter = System.Array.Find(FindObjectsOfType<Heliporto>(), h => h.CurrentActiveObject()).helicoptero;
        helicopter.Pousa();

        var pouso = helicopter.gameObject.AddComponent<AudioSource>();
        Random.InitState(System.DateTime.Now.Millisecond);

        pouso.clip = Resources.Load<AudioClip>("SFX/Helicoptero/pousa");
        pouso.loop = false;
        pouso.spatialBlend = 1;
        pouso.rolloffMode = AudioRolloffMode.Linear;
        pouso.maxDistance = 350;
        pouso.Play();

        travelOnGoing = false;
        tapOnObject.UnlockTapDetection();

        // The delayed re-enable runs on the GameManager, because this coroutine ends right after.
        FindObjectOfType<GameManager>().StartCoroutine(GameManagerClasses.WaitThenDo(3f, () => { SaveGameManager.SafeToSaveGame = true; }));

        yield return null;
    }
    protected override void Start()
    {
        base.Start();
        // Only a heliport built on map index 1 sets the global hasHeliport flag.
        if (builtMapIndex == 1)
            GameManager.hasHeliport = true;

    }

    /// <summary>
    /// Update is called every frame, if the MonoBehaviour is enabled.
    /// </summary>
    protected override void Update()
    {
        base.Update();

    }
}
