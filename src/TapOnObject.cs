/*
 * Turns taps or clicks on placed buildings into one of two actions: opening a building panel, or,
 * while a cable connection is pending, linking two energy buildings with a wire. Update runs
 * DetectTap only when no window is open or the ports or generator window is showing, tap detection
 * is unlocked, and the cooldown value has refilled to 1. DetectTap raycasts from the pointer and
 * filters out UI, drags and covered buildings. It then routes the tap to handleTap, or to
 * handleConnectionTap once StartCableConnection has stored a selected building. Panels open and
 * close through windowAnimation, and the AnimatingWindow flag lets only one animation run at a
 * time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TapOnObject : MonoBehaviour {

    /// <summary>
    /// Set by DetectDrag while the pointer moves with the button or finger held down. DetectTap
    /// reads it before DetectDrag runs in the same frame, so the release that ends a camera drag
    /// still sees true and is not treated as a tap.
    /// </summary>
    private bool movedCamera = false;
    /// <summary>
    /// Finger id of the first touch seen by DetectDrag; a touch with a different id counts as a new
    /// finger and resets movedCamera.
    /// </summary>
    private int trackedFingerId;
    /// <summary>
    /// Tapped transform and the panel opened for it; CloseUI only animates a close when both are
    /// set, and it clears both.
    /// </summary>
    private Transform currentObj_Open;
    private RectTransform currentWindow_Open;
    /// <summary>
    /// True while a windowAnimation coroutine is running; it blocks new taps and CloseUI, and makes
    /// a queued animation wait its turn.
    /// </summary>
    private bool AnimatingWindow = false;

    [Header("Connection")]
    public GameObject ConnectionPrefab;
    public Material CableMaterial;


    /// <summary>
    /// When true, the selected building gets its free input port and the tapped building supplies
    /// an output port, so the tapped one sends energy; when false, the roles are reversed.
    /// </summary>
    private bool IsInputConnection = false;
    /// <summary>
    /// Non-null means connection mode is active, and DetectTap sends building taps to
    /// handleConnectionTap instead of handleTap.
    /// </summary>
    private PObject_Base selectedObjectForConnection = null;
    private float cableWidth = 0.345f;

    private Text ObjectRemovePrice, ObjectRemoveInfo;
    string removeInfoText;

    //UI Ref
    [Header("UI Ref")]
    public GameObject ObjectUI;
    [Header("")]
    public Transform IconsParent;
    public GameObject RemovingUIPrefab;
    private float oneSecondTapWait = 1f; // Only handle a new tap after this variable is equal to 1 second

    //Connection UI Ref
    [Header("Connection UI")]
    public int connectionUI_WindowIndex;
    public Text connectionUI_WindowTitle;
    public Text connectionUI_InfoText;
    public Image connectionUI_BuildIcon, connectionUI_BuildIconOutline;

    private WindowManager WindowManagerRef;
    private Notification notification;

    /// <summary>
    /// Used only in the editor path of DetectDrag to see whether the mouse moved since the previous
    /// frame.
    /// </summary>
    private Vector3 lastMousePosition = Vector3.zero;

    public enum BuildSign {
        Overload
    }

    [Header("Building Signs")]
    public GameObject[] buildingSigns;

    /// <summary>
    /// While true, Update returns before DetectTap, so neither taps nor drag tracking are
    /// processed.
    /// </summary>
    private bool lockTapDetection = false;
    private Tutorial tutorial;

    public void LockTapDetection() {

        this.lockTapDetection = true;
    }

    public void UnlockTapDetection() {

        this.lockTapDetection = false;
    }

    // Use this for initialization
    void Start() {

        this.WindowManagerRef = FindObjectOfType<WindowManager>();
        this.notification = FindObjectOfType<Notification>();
    }

    // Update is called once per frame
    void Update() {

        // -1 means no window is open; apart from that, taps are only handled while the ports or
        // generator window is showing.
        if (this.WindowManagerRef.currentOpenWindow == -1 || this.WindowManagerRef.currentOpenWindow == (int) WindowManager.windows.ports || this.WindowManagerRef.currentOpenWindow == (int) WindowManager.windows.generator) {

            if (this.oneSecondTapWait >= 1) {

                if (this.lockTapDetection) {

                    // Returning here skips the refill below, which does no harm because the
                    // cooldown is already full on this path.
                    return;
                }

                this.DetectTap();
            }
        }

        if (this.oneSecondTapWait < 1) {

            // Refills at 2 per second, so a reset to 0 reaches the clamped value 1 after about
            // half a second; at 60 fps each frame adds about 0.033, so it takes about 30 frames.
            this.oneSecondTapWait = Mathf.Clamp(this.oneSecondTapWait + Time.deltaTime * 2f, 0f, 1f);
        }
    }

    private void DetectTap() {

        // With no touches, -1 is the mouse pointer id for IsPointerOverGameObject; with a touch,
        // the first touch's id is used so that UI under the finger blocks the tap.
        int fingerId = -1;

        if (Input.touchCount > 0) {

            Touch touch = Input.GetTouch(0);
            fingerId = touch.fingerId;
        }

        // Any UI under the pointer, or any selected UI element, ends the frame here, before
        // DetectDrag at the end, so drag state is not updated during that frame.
        if (EventSystem.current.IsPointerOverGameObject(fingerId) || EventSystem.current.currentSelectedGameObject != null) {

            return;
        }

        // Taps act on release: either the first touch ended or was canceled, or the left mouse
        // button came up.
        bool phaseend = false;
        if (Input.touchCount > 0) {
            if (Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(0).phase == TouchPhase.Canceled) {
                phaseend = true;
            }
        }
        if (Input.GetKeyUp(KeyCode.Mouse0) || phaseend) {
            RaycastHit hit;
            // Ignored while an object is being placed, after a drag, or during a panel animation.
            if (!GameManagerClasses.IsPlacingObject && !this.movedCamera && !this.AnimatingWindow && Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit)) {
                bool passed = false;
                Transform tappedObj = null;
                // Only objects tagged PlaceableObject count, and only if their parent is not named
                // Terrenos or BlockArea. The code reads parent.name directly, so a tagged object
                // is expected to have a parent.
                if (hit.transform.CompareTag("PlaceableObject") && hit.transform.parent.name != "Terrenos" && hit.transform.parent.name != "BlockArea") {
                    passed = true;
                    tappedObj = hit.transform;
                }
                if (passed) {
                    Vector3 pos = tappedObj.position;
                    // Casts straight down from 500 units above the building. A hit whose parent is
                    // Terrenos or BlockArea anywhere along that vertical line rejects the tap,
                    // even though the building itself was hit.
                    Ray ray = new Ray(new Vector3(pos.x, tappedObj.transform.position.y + 500, tappedObj.transform.position.z), Vector3.down);
                    RaycastHit[] hits = Physics.RaycastAll(ray);
                    for (int i = 0; i < hits.Length; i++) {
                        if (hits[i].transform.parent != null) {
                            if (hits[i].transform.parent.name == "Terrenos" || hits[i].transform.parent.name == "BlockArea") {
                                passed = false;
                                break;
                            }
                        }
                    }
                    if (passed && !Tutorial.blockBuildingTaps) {
                        // Resetting the cooldown makes Update ignore further taps for about half a
                        // second.
                        oneSecondTapWait = 0;
                        if (this.AnimatingWindow) {
                            return;
                        }
                        Debug.Log("Tap on: " + tappedObj.name + " Parent name: " + tappedObj.parent.name);
                        if (this.selectedObjectForConnection == null) {
                            this.handleTap(tappedObj.transform);
                        } else {
                            this.handleConnectionTap(tappedObj.transform);
                        }
                    }
                }
            }
        }
        this.DetectDrag();
    }

    /// <summary>
    /// Enters connection mode. It closes any open building panel, stores the selected building and
    /// the direction, shows the connection window by index, and sets BlockSwitch on the
    /// WindowManager until ConnectionUI_CancelConnection clears it.
    /// </summary>
    public void StartCableConnection(PObject_Base obj, bool IsInputConnection) {

        this.CloseUI();

        this.IsInputConnection = IsInputConnection;
        this.selectedObjectForConnection = obj;
        this.WindowManagerRef.Display(this.connectionUI_WindowIndex);
        this.WindowManagerRef.BlockSwitch = true;

        this.connectionUI_BuildIcon.sprite = obj.build.Icon;
        // The outline sprite is loaded from Resources by the path "Outline/outline_" followed by
        // the icon's sprite name, so a matching asset must exist there.
        this.connectionUI_BuildIconOutline.sprite = Resources.Load<Sprite>("Outline/outline_" + obj.build.Icon.name);

        // Portuguese and Spanish get their own texts; every other language falls back to English.
        if (GameManager.language == SystemLanguage.Portuguese) {

            this.connectionUI_WindowTitle.text = "Conexão";

            if (IsInputConnection) {

                this.connectionUI_InfoText.text = "Toque na construção que <i><b>enviará</b></i> energia";
            } else {

                this.connectionUI_InfoText.text = "Toque na construção que <i><b>receberá</b></i> energia";
            }
        } else if (GameManager.language == SystemLanguage.Spanish) {

            this.connectionUI_WindowTitle.text = "Conexión";

            if (IsInputConnection) {

                this.connectionUI_InfoText.text = "Toque la construcción que <i><b>enviará</b></i> energía";
            } else {

                this.connectionUI_InfoText.text = "Toque la construcción que <i><b>recibirá</b></i> energía";
            }
        } else {

            this.connectionUI_WindowTitle.text = "Connection";

            if (IsInputConnection) {

                this.connectionUI_InfoText.text = "Tap the building that will <i><b>send</b></i> energy";
            } else {

                this.connectionUI_InfoText.text = "Tap the building that will <i><b>receive</b></i> energy";
            }
        }
    }

    /// <summary>
    /// The sound plays before any checks, so rejected taps still play it. Unlike handleTap, the
    /// PObject_Base must sit on the hit transform itself, and it must be a GenericEnergyTechnology
    /// or a subclass of it.
    /// </summary>
    public void handleConnectionTap(Transform obj) {

        GameManagerClasses.PlayBuildingSound();

        Debug.Log("Connection tap");

        PObject_Base buildObj = obj.GetComponent<PObject_Base>();

        if (buildObj == null) {

            return;
        }

        if (GameManagerClasses.IsEqualOrSubClass(buildObj, typeof(GenericEnergyTechnology))) {

            Debug.Log("Ok");
        } else {

            return;
        }

        if (this.selectedObjectForConnection.transform == obj.transform) {
            // Cannot connect with itself
            return;
        }

        SO_Build toBuild = (SO_Build) this.selectedObjectForConnection.build;
        SO_Build fromBuild = (SO_Build) buildObj.build;

        // Rule: an ElectricCentral and a Transformator may connect in either order. Any other pair
        // that includes an ElectricCentral fails; for example, a central paired with another
        // central lands in the third branch and shows an alert. Pairs without a central pass.
        bool passedConnectionTest = true;

        if (toBuild.EnergyType == GameManager.EnergyType.ElectricCentral && fromBuild.EnergyType == GameManager.EnergyType.Transformator) {
            // Central can only connect with a transformator (input or output)

        } else if (toBuild.EnergyType == GameManager.EnergyType.Transformator && fromBuild.EnergyType == GameManager.EnergyType.ElectricCentral) {
            // Transformator can only connect with a central

        } else if (toBuild.EnergyType == GameManager.EnergyType.ElectricCentral || fromBuild.EnergyType == GameManager.EnergyType.ElectricCentral) {

            passedConnectionTest = false;
            string message = "Only transformers can be connected to the electric central";
            if (GameManager.language == SystemLanguage.Portuguese) {

                message = "Apenas transformadores podem ter conexão com a central elétrica";
            } else if (GameManager.language == SystemLanguage.Spanish) {

                message = "Sólo los transformadores pueden tener conexión con la central eléctrica";
            }

            notification.DisplayNotification(message, Notification.Type.Alert);
        }

        // Runs even if the rule check already failed, so both alerts can appear for one tap. The
        // tapped building is asked whether it is already linked to the selected one.
        if (((GenericEnergyTechnology) buildObj).IsAlreadyConnectedTo(this.selectedObjectForConnection, null)) {

            passedConnectionTest = false;
            string message = buildObj.build.GetName() + " is already connected to " + this.selectedObjectForConnection.build.GetName();
            if (GameManager.language == SystemLanguage.Portuguese) {

                message = buildObj.build.GetName() + " já está conectado a " + this.selectedObjectForConnection.build.GetName();
            } else if (GameManager.language == SystemLanguage.Spanish) {

                message = buildObj.build.GetName() + " ya está conectado a " + this.selectedObjectForConnection.build.GetName();
            }

            notification.DisplayNotification(message, Notification.Type.Alert);
        }

        if (passedConnectionTest) {

            Transform inputTransform = null, outputTransform = null;

            // In both branches, inputTransform holds a port of the selected building and
            // outputTransform a port of the tapped building. The direction only decides which of
            // the two ports each building gives.
            if (this.IsInputConnection) {

                inputTransform = ((GenericEnergyTechnology) this.selectedObjectForConnection).GetAvaliableInput();
                outputTransform = ((GenericEnergyTechnology) buildObj).GetAvaliableOutput();
            } else {

                outputTransform = ((GenericEnergyTechnology) buildObj).GetAvaliableInput();
                inputTransform = ((GenericEnergyTechnology) this.selectedObjectForConnection).GetAvaliableOutput();
            }

            // A null port means no free port is left. The message always names the tapped
            // building: its output ports in input mode, otherwise its input ports.
            if (inputTransform != null && outputTransform != null) {

                // The same wire object is recorded on both buildings. The pair of Connect calls
                // swaps between the two branches so that each side stores the other building in
                // the role matching the direction.
                GameObject Wire = GenericEnergyTechnology.ConnectCable(inputTransform, outputTransform, this.ConnectionPrefab, this.CableMaterial, this);

                if (this.IsInputConnection) {
                    ((GenericEnergyTechnology) buildObj).ConnectInputToOutput(this.selectedObjectForConnection, Wire);
                    ((GenericEnergyTechnology) this.selectedObjectForConnection).ConnectOutputToInput(buildObj, Wire);
                } else {
                    ((GenericEnergyTechnology) this.selectedObjectForConnection).ConnectInputToOutput(buildObj, Wire);
                    ((GenericEnergyTechnology) buildObj).ConnectOutputToInput(this.selectedObjectForConnection, Wire);
                }

                // Only success leaves connection mode; the failure paths keep the selection so the
                // player can tap another building.
                this.selectedObjectForConnection = null;
                this.ConnectionUI_CancelConnection();
            } else {

                if (this.IsInputConnection) {

                    string message = "All <color=#FF0000>output</color> ports of " + buildObj.build.GetName() + " are occupied";

                    if (GameManager.language == SystemLanguage.Portuguese) {

                        message = "Todas as portas de <color=#FF0000>saída</color> do " + buildObj.build.GetName() + " já estão ocupadas";
                    } else if (GameManager.language == SystemLanguage.Spanish) {

                        message = "Todos los puertos de <color=#FF0000>salida</color> del " + buildObj.build.GetName() + " están ocupados";
                    }

                    notification.DisplayNotification(message, Notification.Type.Alert);
                } else {

                    string message = "All <color=#00FF00>input</color> ports of " + buildObj.build.GetName() + " are occupied";

                    if (GameManager.language == SystemLanguage.Portuguese) {

                        message = "Todas as portas de <color=#00FF00>entrada</color> do " + buildObj.build.GetName() + " já estão ocupadas";
                    } else if (GameManager.language == SystemLanguage.Spanish) {

                        message = "Todos los puertos de <color=#00FF00>entrada</color> del " + buildObj.build.GetName() + " están ocupados";
                    }

                    notification.DisplayNotification(message, Notification.Type.Alert);
                }
            }
        }
    }

    public void handleTap(Transform obj) {

        GameManagerClasses.PlayBuildingSound();

        // The component may sit on the tapped transform or on its direct parent; if neither has
        // one, the tap does nothing.
        PObject_Base objectInstance = obj.GetComponent<PObject_Base>();
        if (objectInstance == null) {

            if (obj.parent != null) {

                objectInstance = obj.parent.GetComponent<PObject_Base>();
            }

            if (objectInstance == null) {

                return;
            }
        }

        // A removable object that is in the middle of being removed opens no panel.
        if (GameManagerClasses.IsEqualOrSubClass(objectInstance, typeof(RemovableSceneObject)) && ((RemovableSceneObject) objectInstance).removing) {

            return;
        }

        // Closing first lets the panel animate shut from the old building; the new open waits for
        // a running animation to end (windowAnimation), so it is not hidden by that close.
        this.CloseUI();

        // Stores the hit transform, which may be a child of the building; its position is used as
        // the panel's animation origin and for the later close.
        this.currentObj_Open = obj;
        this.currentWindow_Open = this.ObjectUI.GetComponent<RectTransform>();
        // Hands the building instance to the panel's UIPanelItem, which is how the panel knows
        // which building it shows.
        this.currentWindow_Open.GetComponent<UIPanelItem>().instance = objectInstance;

        this.StartCoroutine(this.windowAnimation(true, this.currentWindow_Open, currentObj_Open.position));
    }

    public void CloseUI() {

        // Skipped while an animation runs. References are cleared at once, so a second call does
        // nothing until a new panel is opened.
        if (this.currentObj_Open != null && this.currentWindow_Open != null && !AnimatingWindow) {

            this.StartCoroutine(this.windowAnimation(false, this.currentWindow_Open, currentObj_Open.position));

            this.currentObj_Open = null;
            this.currentWindow_Open = null;

            // Also resets the tap cooldown, so a close is followed by about half a second without
            // taps.
            this.oneSecondTapWait = 0;
        }
    }

    /// <summary>
    /// Runs only when DetectTap runs, so drags that happen while taps are gated off are not
    /// tracked.
    /// </summary>
    private void DetectDrag() {

        // The editor reads the mouse; builds use the first touch only.
        if (Application.isEditor) {

            if (Input.GetKey(KeyCode.Mouse0) && Input.mousePosition != this.lastMousePosition) {

                this.movedCamera = true;
            }

            if (Input.GetKeyUp(KeyCode.Mouse0)) {

                this.movedCamera = false;
            }

            this.lastMousePosition = Input.mousePosition;
        } else if (Input.touchCount > 0) {

            Touch touch = Input.GetTouch(0);

            if (touch.fingerId != this.trackedFingerId) {
                // If its a new finger, set finger ID of the next finger
                this.trackedFingerId = touch.fingerId;
                this.movedCamera = false;
            } else if (touch.phase == TouchPhase.Moved) {
                // If its a old finger and the finger moves
                this.movedCamera = true;
            } else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
                // If its a old finger touch and the finger touchs end
                this.movedCamera = false;
            }
        }
    }

    /// <summary>
    /// Waits for any running animation to finish before it starts. It then grows or shrinks the
    /// panel between scale 0 and 1 while moving it between the building's screen point and the
    /// screen centre. The screen point is recomputed every frame, so the panel follows camera
    /// moves.
    /// </summary>
    private IEnumerator windowAnimation(bool open, Transform uiElement, Vector3 worldPosition) {

        while (this.AnimatingWindow) {

            yield return null;
        }
        this.AnimatingWindow = true;

        // Integer division: a width of 1081 gives x = 540.
        Vector3 targetPos = new Vector3(Screen.width / 2, Screen.height / 2, 0f);

        Vector3 startpos = Camera.main.WorldToScreenPoint(worldPosition);

        float a;
        if (open) {

            uiElement.position = startpos;
            uiElement.localScale = new Vector3(0f, 0f, 0f);
            uiElement.gameObject.SetActive(true);

            a = 0f;
            while (a < 1f) {

                startpos = Camera.main.WorldToScreenPoint(worldPosition);

                // The value advances at 5 per second, so a full animation takes about 0.2 s; at 60
                // fps each frame adds about 0.083, so it takes about 12 frames.
                a = Mathf.Clamp(a, 0f, 1f);
                uiElement.localScale = new Vector3(a, a, a);
                uiElement.transform.position = Vector3.Lerp(startpos, targetPos, a);

                yield return null;
                a = a + Time.deltaTime * 5f;
            }

            // Snaps to the exact end values, because the last loop frame can stop short of scale
            // 1.
            uiElement.transform.position = targetPos;
            uiElement.localScale = new Vector3(1f, 1f, 1f);

            // The Tutorial is looked up on first use and cached in the field.
            if (this.tutorial == null) {

                this.tutorial = FindObjectOfType<Tutorial>();
            }
            this.tutorial.StartTutorial(Tutorial.Tutoriais.ObjectPanel);
        } else {

            a = 1f;
            while (a > 0f) {
                startpos = Camera.main.WorldToScreenPoint(worldPosition);

                a = Mathf.Clamp(a, 0f, 1f);
                uiElement.localScale = new Vector3(a, a, a);
                uiElement.transform.position = Vector3.Lerp(startpos, targetPos, a);

                yield return null;
                a = a - Time.deltaTime * 5f;
            }

            // Closing deactivates the panel after the shrink completes.
            uiElement.gameObject.SetActive(false);
        }

        // Only cleared once the coroutine finishes; a stopped coroutine leaves taps, closes and
        // opens blocked.
        this.AnimatingWindow = false;
    }

    /// <summary>
    /// Used both to cancel connection mode and after a successful connection; it unblocks window
    /// switching, closes all windows and clears the selection.
    /// </summary>
    public void ConnectionUI_CancelConnection() {

        this.WindowManagerRef.BlockSwitch = false;
        this.WindowManagerRef.CloseAll();
        this.selectedObjectForConnection = null;
    }

    /// <summary>
    /// The enum value is used as the index into buildingSigns, so Overload (0) uses the first
    /// element; the sign is created as a child of IconsParent.
    /// </summary>
    public GameObject InstantiateSign(TapOnObject.BuildSign sign) {

        return Instantiate(this.buildingSigns[(int) sign], this.IconsParent);
    }
}
