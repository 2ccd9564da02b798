/*
 * Runs one step of a tutorial: it shows localized text, can follow a building or UI element on
 * screen, and hands over to the next step when pressed. Steps are sibling objects under one
 * parent. NextBalloon activates the next sibling or, after the last one, tells Tutorial that the
 * sequence at the parent's index has ended. The main button is locked in Awake and unlocked by
 * Update half a second later. When forceButton is set, a transparent clone laid over it catches
 * the tap, invokes the real button and then advances.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class TutorialBalloon : MonoBehaviour
{
    [Header("Refs")]
    public Text text;
    public Text buttonText;
    public Button button;
    [Header("Data")]
    [TextArea]
    public string ptbr_Text;
    [TextArea]
    public string es_Text;
    [TextArea]
    public string en_Text;
    [Header("Track Object")]
    public bool setOnScript;
    public bool isInScreenSpace;
    public Transform trackObject;
    public bool connectionTap;
    [Header("Force Button Click")]
    public Button forceButton;
    public bool checkSucessPlace;
    [Header("Build Tracking")]
    public TrackBuilding trackBuilding = TrackBuilding.None;
    public enum TrackBuilding {
        FirstTransformer, FirstSolarPanel, None
    }
    [Header("Block Buttons")]
    public Button[] blockButtons;
    [Header("Misc")]
    public bool lockBackgroundTap = true;
    /// <summary>
    /// onStart fires in Start before the text is set; onEnd fires in NextBalloon just before this
    /// step hides.
    /// </summary>
    public Button.ButtonClickedEvent onStart;
    public Button.ButtonClickedEvent onEnd;
    Button forceButtonCopy;
    Button[] cloneBtn;

    void Awake()
    {
        if (button != null) button.interactable = false;
    }

    void Start()
    {
        // The loop never breaks, so trackObject ends as the last matching entry in GameBuildings.
        // FirstTransformer takes energy technologies that are not producers, and FirstSolarPanel
        // takes producers. With no match, the inspector value stays.
        if (trackBuilding != TrackBuilding.None)
        {
            for (int i = 0; i < GameManager.GameBuildings.Count; i++)
            {
                if (GameManagerClasses.IsEqualOrSubClass(GameManager.GameBuildings[i], typeof(GenericEnergyTechnology)) == true)
                {
                    if (trackBuilding == TrackBuilding.FirstTransformer)
                    {
                        if (GameManagerClasses.IsEqualOrSubClass(GameManager.GameBuildings[i], typeof(GenericEnergyProducer)) == false)
                            trackObject = GameManager.GameBuildings[i].transform;
                    }
                    else if (GameManagerClasses.IsEqualOrSubClass(GameManager.GameBuildings[i], typeof(GenericEnergyProducer)) == true)
                        trackObject = GameManager.GameBuildings[i].transform;
                }
            }
            // Registered before the NextBalloon listener, so a press first forwards a tap on the
            // tracked building to TapOnObject.
            button.onClick.AddListener(() =>
            {
                if (connectionTap == false) FindObjectOfType<TapOnObject>().handleTap(trackObject);
                else FindObjectOfType<TapOnObject>().handleConnectionTap(trackObject);
            });
        }
        onStart.Invoke();
        // Portuguese and Spanish get their own text; every other language falls back to English.
        if (GameManager.language == SystemLanguage.Portuguese)
        {
            if (buttonText != null)
                buttonText.text = "Entendi";
            if (text != null)
            {
                text.text = ptbr_Text;
            }
        }
        else if (GameManager.language == SystemLanguage.Spanish)
        {
            if (buttonText != null)
                buttonText.text = "Comprendido";
            if (text != null)
            {
                text.text = es_Text;
            }
        }
        else
        {
            if (buttonText != null)
                buttonText.text = "Got it";
            if (text != null)
            {
                text.text = en_Text;
            }
        }
        if (button != null)
        {
            button.onClick.AddListener(() =>
            {
                NextBalloon();
            });
        }
        if (forceButton != null)
        {
            forceButtonCopy = CloneButton(forceButton);
            forceButtonCopy.onClick.AddListener(() =>
            {
                // The real button runs first. The step advances only once the root window
                // (ThisWindowIndex 0) no longer reports a purchase in progress.
                if (checkSucessPlace == true)
                {
                    // If no SO_UI_Root has ThisWindowIndex 0, rootIndex ends at uis.Length and the
                    // lookup below throws.
                    var uis = FindObjectsOfType<SO_UI_Root>(); int rootIndex = 0;
                    for (; rootIndex < uis.Length; rootIndex++)
                    {
                        if (uis[rootIndex].ThisWindowIndex == 0)
                            break;
                    }
                    forceButton.onClick.Invoke();
                    if (uis[rootIndex].IsPurchasing() == false)
                    {
                        NextBalloon();
                    }
                }
                else
                {
                    forceButton.onClick.Invoke();
                    NextBalloon();
                }
            });
        }
        // The Tutorial object's Image stays disabled while this step shows; NextBalloon enables it
        // again.
        if (lockBackgroundTap == false) FindObjectOfType<Tutorial>().GetComponent<Image>().enabled = false;
    }

    /// <summary>
    /// The clear Image gives the new Button a raycast target. The object is parented to the first
    /// Canvas found and placed last so it sits above its siblings, and it copies the source's size,
    /// pivot, anchors and position.
    /// </summary>
    Button CloneButton(Button btn) {
        GameObject g = new GameObject("TempForceButton");
        g.transform.parent = FindObjectOfType<Canvas>().transform;
        g.transform.SetAsLastSibling();
        RectTransform rt = g.AddComponent<RectTransform>();
        Image im = g.AddComponent<Image>();
        im.color = Color.clear;
        Button btThis = g.AddComponent<Button>();
        RectTransform rTrans = btn.GetComponent<RectTransform>();
        rt.sizeDelta = rTrans.sizeDelta;
        rt.pivot = rTrans.pivot;
        rt.anchorMax = rTrans.anchorMax;
        rt.anchorMin = rTrans.anchorMin;
        btThis.transform.position = btn.transform.position;
        return btThis;
    }

    void NextBalloon()
    {
        if (forceButtonCopy != null) Destroy(forceButtonCopy.gameObject);
        if (lockBackgroundTap == false) FindObjectOfType<Tutorial>().GetComponent<Image>().enabled = true;
        // A next sibling exists when this index plus one is below the parent's child count; for
        // example, index 2 of 4 activates child 3.
        if (transform.parent.childCount > transform.GetSiblingIndex() + 1)
        {
            transform.parent.GetChild(transform.GetSiblingIndex() + 1).gameObject.SetActive(true);
        }
        else
        {
            FindObjectOfType<Tutorial>().EndCurrentTutorial(transform.parent.GetSiblingIndex());
        }
        onEnd.Invoke();
        // Deactivating the object also stops this step's Update.
        gameObject.SetActive(false);
    }

    void Update()
    {
        if(trackObject != null)
        {
            if(isInScreenSpace == true)
            {
                // A screen-space target must be a RectTransform. Its pivot and anchors are copied
                // so the balloon lines up with it.
                RectTransform rt = transform as RectTransform, ot = trackObject as RectTransform;
                rt.pivot = ot.pivot;
                rt.anchorMax = ot.anchorMax;
                rt.anchorMin = ot.anchorMin;
                transform.position = trackObject.position;
            }
            else
                transform.position = Camera.main.WorldToScreenPoint(trackObject.position);
        }
        if(forceButtonCopy != null)
        {
            // Keeps the overlay on the real button if that button moves.
            forceButtonCopy.transform.position = forceButton.transform.position;
        }
        if(button != null && button.interactable == false)
        {
            // waitTime is never reset, so once 0.5 seconds have passed, a button made
            // non-interactable again is unlocked on the next frame.
            if(waitTime < BUTTON_WAIT_TIME) { waitTime += Time.deltaTime; }
            else if(waitTime >= BUTTON_WAIT_TIME) button.interactable = true;
        }
    }
    float waitTime = 0;
    const float BUTTON_WAIT_TIME = 0.5f;
}
