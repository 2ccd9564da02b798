/*
 * Drives a camera rig from touch input, with mouse fallbacks that work only in the editor. Each
 * frame, Update eases a pivot's height toward the surface below it and decides from the
 * EventSystem whether the pointer is over UI, which blocks camera movement. It also closes windows
 * on a click outside UI and applies pinch or scroll zoom by changing CameraWallPass.maxDistance.
 * FixedUpdate then pans the rigidbody or orbits the pivot, depending on the mode ChangeMode
 * toggles, and stores the mouse position so the next step can compute drag. Start expects the
 * pivot to be the first child of this object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CameraTouchControl : MonoBehaviour
{
    private WindowManager windowManager;
    private TapOnObject tapWindow;

    /// <summary>
    /// While true, Update forces CanMoveCamera to false every frame. Because it is static, it
    /// blocks panning and rotating for every instance at once.
    /// </summary>
    [HideInInspector]
    public static bool forceNoMovement;

    /// <summary>
    /// Update recomputes this each frame and FixedUpdate reads it. Being static, it is shared by
    /// all instances.
    /// </summary>
    private static bool CanMoveCamera = true;

    [Header("UI Elements")]
    public Image buttonImage;
    public Sprite rotateSprite;
    public Sprite moveSprite;
    /// <summary>
    /// False means a one-finger drag pans the rig; true means it orbits the pivot.
    /// </summary>
    bool rotateMode;

    Transform cam;
    /// <summary>
    /// Pivot whose orientation sets the pan direction, which rotate mode turns, and whose height
    /// AlturaEixoRotacao adjusts.
    /// </summary>
    Transform rot;
    Rigidbody movementRb;

    Vector2 lastMousePosition;
    CameraWallPass camWallPass;

    [Header("Zoom")]
    public float maxCameraDistance = 500;
    public float minCameraDistance = 150;
    public float zoomSpeed = 5f;

    [Header("Movement")]
    public Vector2 Limit1 = new Vector2(0f, 0f);
    public Vector2 Limit2 = new Vector2(1000f, 1000f);
    public float moveSpeed = 0.1f;
    public float rotationSpeed = 0.1f;

    void Start()
    {
        rot = transform.GetChild(0);
        camWallPass = GetComponentInChildren<CameraWallPass>();
        cam = rot.GetChild(0).GetChild(0);
        movementRb = GetComponent<Rigidbody>();

        windowManager = FindObjectOfType<WindowManager>();
        tapWindow = FindObjectOfType<TapOnObject>();
    }

    void movecamera()
    {
        if (Input.touchCount == 1)
        {
            Touch touchZero = Input.GetTouch(0);
            if (touchZero.phase == TouchPhase.Moved)
            {
                // Scales pan speed by zoom. maxDistance is clamped to 20–150 and divided by 150,
                // so at 75 the factor is 0.5 and a moveSpeed of 0.1 gives 0.05 per pixel; at 150
                // or more the factor is 1.
                float moveSpeedModf = moveSpeed * (Mathf.Clamp(camWallPass.maxDistance, 20, 150) / 150f);

                // Screen x maps to local x and screen y to local z. Both are negated so the view
                // follows the finger, then rotated by the pivot's orientation.
                Vector3 move = new Vector3(-(Input.GetTouch(0).deltaPosition.x) * moveSpeedModf, 0f, -(Input.GetTouch(0).deltaPosition.y) * moveSpeedModf);
                move = rot.TransformDirection(move);

                // The velocity is overwritten on each moved step and a force in the same direction
                // is added on top of it.
                movementRb.velocity = move;
                movementRb.AddForce(move * 4f);
            }
        }

        if (Input.GetKey(KeyCode.Mouse0) && Application.isEditor)
        {
            // lastMousePosition holds the mouse position from the previous FixedUpdate, making
            // this the per-step drag in the editor.
            Vector2 drag = (Vector2)Input.mousePosition - this.lastMousePosition;
            float moveSpeedModf = moveSpeed * (Mathf.Clamp(camWallPass.maxDistance, 20, 150) / 150f);

            Vector3 move = new Vector3(-drag.x * moveSpeedModf, 0f, -drag.y * moveSpeedModf);
            move = rot.TransformDirection(move);

            movementRb.velocity = move;
            movementRb.AddForce(move * 4f);
        }
    }

    void rotatecamera()
    {
        if (Input.touchCount == 1)
        {
            Touch touchZero = Input.GetTouch(0);
            if (touchZero.phase == TouchPhase.Moved)
            {
                Vector3 rotate = new Vector3(-(Input.GetTouch(0).deltaPosition.y) * rotationSpeed, (Input.GetTouch(0).deltaPosition.x) * rotationSpeed, 0);
                rotate = rotate + rot.eulerAngles;
                // Converts the stored 0–360 pitch to a signed angle before clamping it to -80..0.
                // For example, 350 becomes -10; a pitch of 0 pushed to 10 stays 10 here and is
                // then clamped back to 0.
                rotate.x = (rotate.x <= 180) ? rotate.x : -(360 - rotate.x);
                rotate.x = Mathf.Clamp(rotate.x, -80, 0);
                rot.eulerAngles = rotate;
            }
        }

        if (Input.GetKey(KeyCode.Mouse1) && Application.isEditor)
        {
            Vector2 drag = (Vector2)Input.mousePosition - this.lastMousePosition;
            Vector3 rotate = new Vector3(-(drag.y) * rotationSpeed, (drag.x) * rotationSpeed, 0);
            rotate = rotate + rot.eulerAngles;
            rotate.x = (rotate.x <= 180) ? rotate.x : -(360 - rotate.x);
            rotate.x = Mathf.Clamp(rotate.x, -80, 0);
            rot.eulerAngles = rotate;
        }
    }

    void AlturaEixoRotacao()
    {
        // Casts a 0.5-radius sphere straight down with no distance limit, starting 200 units above
        // the pivot, and keeps the highest hit tagged Terrain or Ocean.
        Ray r = new Ray(rot.position + Vector3.up * 200f, Vector3.down);
        RaycastHit[] hit = Physics.SphereCastAll(r, 0.5f);
        float height = Mathf.NegativeInfinity;

        if (hit != null)
        {
            for (int i = 0; i < hit.Length; i++)
            {
                if (hit[i].transform.CompareTag("Terrain"))
                {
                    if (height < hit[i].point.y)
                    {
                        height = hit[i].point.y;
                    }
                }
                else if (hit[i].transform.CompareTag("Ocean"))
                {
                    if (height < hit[i].point.y)
                    {
                        height = hit[i].point.y;
                    }
                }
            }

            // Height is still negative infinity only when nothing tagged was hit, and in that case
            // the pivot is left where it is.
            if (!float.IsInfinity(height))
            {
                // Eases the pivot toward 20 units above the surface. At 60 fps the lerp fraction
                // is about 0.083 per frame, so the pivot closes roughly 8% of the gap each frame.
                rot.position = new Vector3(rot.position.x, Mathf.Lerp(rot.position.y, 20 + height, Time.deltaTime * 5f), rot.position.z);
            }
        }
    }

    void FixedUpdate()
    {
        // CanMoveCamera was set in Update, so input over UI never pans or rotates the camera.
        if (CanMoveCamera)
        {
            if (rotateMode)
            {
                rotatecamera();
            }
            else
            {
                movecamera();
            }
        }

        // Stored even when movement is blocked, so a drag that started over UI doesn't turn into
        // one large jump once the camera can move again.
        lastMousePosition = (Vector2)Input.mousePosition;
    }

    public void ChangeMode()
    {
        // The button sprite shows the mode that the next press switches to: the move sprite while
        // rotating.
        rotateMode = !rotateMode;

        if (rotateMode)
        {
            buttonImage.sprite = moveSprite;
        }
        else
        {
            buttonImage.sprite = rotateSprite;
        }
    }

    void Update()
    {
        AlturaEixoRotacao();

        // The else-if below only re-enables movement when this flag is off, so the flag keeps
        // movement disabled for the rest of the frame.
        if (forceNoMovement)
        {
            CanMoveCamera = false;
        }

        // -1 asks the EventSystem about the mouse pointer; when fingers are down, the first
        // touch's fingerId is used instead.
        int finger = -1;

        if (Input.touchCount > 0)
        {
            finger = Input.touches[0].fingerId;
        }

        // A selected UI object also blocks movement, even when the pointer isn't over UI.
        if (EventSystem.current.IsPointerOverGameObject(finger) || EventSystem.current.currentSelectedGameObject != null)
        {
            CanMoveCamera = false;
        }
        else if (!forceNoMovement)
        {
            CanMoveCamera = true;
        }

        if (!EventSystem.current.IsPointerOverGameObject(finger))
        {
            // A primary click outside UI closes every window and the tap UI.
            if (Input.GetKeyDown(KeyCode.Mouse0))
            {
                windowManager.CloseAll();
                tapWindow.CloseUI();
            }
        }

        if (Input.touchCount == 2)
        {
            Touch touchZero = Input.GetTouch(0);
            Touch touchOne = Input.GetTouch(1);

            Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
            Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

            float prevMagnitude = (touchZeroPrevPos - touchOnePrevPos).magnitude;

            float currentMagnitude = (touchZero.position - touchOne.position).magnitude;

            // Fingers moving apart give a negative difference, which lowers maxDistance. For
            // example, a distance going from 200 to 220 gives -20 × zoomSpeed 5 = -100, so 400
            // becomes 300, kept within min–max.
            float difference = prevMagnitude - currentMagnitude;
            Debug.Log(difference);

            camWallPass.maxDistance = Mathf.Clamp(camWallPass.maxDistance + difference * zoomSpeed, minCameraDistance, maxCameraDistance);
        }

        if (Application.isEditor)
        {
            // In the editor, each scroll unit changes the distance by 5, within the same bounds.
            camWallPass.maxDistance = Mathf.Clamp(camWallPass.maxDistance + Input.mouseScrollDelta.y * 5, minCameraDistance, maxCameraDistance);
        }
    }
}
