using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Full-screen background whose Image blocks taps while a tutorial runs. Its children are the
/// tutorial groups, one per Tutoriais value in the enum's order, each holding its TutorialBalloon
/// siblings. One group runs at a time, and each is shown once per game (kept in PlayerPrefs).
/// </summary>
public class Tutorial : MonoBehaviour
{
    public enum Tutoriais
    {
        Basic, BuildingPanel, ObjectPanel
    }

    /// <summary>
    /// Set while a tutorial runs; TapOnObject then ignores taps on buildings, and only the
    /// balloons open them.
    /// </summary>
    public static bool blockBuildingTaps = false;

    Image background;
    int current = -1;

    void Awake()
    {
        background = GetComponent<Image>();
        background.enabled = false;
        blockBuildingTaps = false;
        for (int i = 0; i < transform.childCount; i++)
            transform.GetChild(i).gameObject.SetActive(false);
    }

    void Start()
    {
        StartCoroutine(StartBasicTutorial());
    }

    IEnumerator StartBasicTutorial()
    {
        // A new game shows the basic tutorial once the save has been applied and the loading
        // screen is going away.
        while (LoadGame.LoadingGame)
        {
            yield return null;
        }
        StartTutorial(Tutoriais.Basic);
    }

    // The basic tutorial's key is the one SaveGameManager reads: a save is ignored until it is 1.
    static string DoneKey(Tutoriais tutorial)
    {
        return tutorial == Tutoriais.Basic ? "BasicTutorial" : "Tutorial_" + tutorial;
    }

    public void StartTutorial(Tutoriais tutorial, Transform target = null)
    {
        if (current != -1 || PlayerPrefs.GetInt(DoneKey(tutorial), 0) == 1)
            return;

        current = (int)tutorial;
        blockBuildingTaps = true;
        background.enabled = true;

        Transform group = transform.GetChild(current);
        for (int i = 0; i < group.childCount; i++)
        {
            TutorialBalloon balloon = group.GetChild(i).GetComponent<TutorialBalloon>();
            if (balloon != null && balloon.setOnScript)
                balloon.trackObject = target;
            group.GetChild(i).gameObject.SetActive(i == 0);
        }
        group.gameObject.SetActive(true);
    }

    /// <summary>
    /// Called by the group's last balloon with the group's sibling index.
    /// </summary>
    public void EndCurrentTutorial(int groupIndex)
    {
        transform.GetChild(groupIndex).gameObject.SetActive(false);
        background.enabled = false;
        blockBuildingTaps = false;
        current = -1;

        PlayerPrefs.SetInt(DoneKey((Tutoriais)groupIndex), 1);
        PlayerPrefs.Save();
    }
}
