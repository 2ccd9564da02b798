// Stand-in for the Unity engine (not the engine itself): this file is the stand-in's own host API for input, not part of the engine's API.
using UnityEngine;

namespace UnityStandIn
{
    public static partial class EngineHost
    {
        // The touches seen from the next frame on (until changed). As on a phone, the first touch also
        // drives the mouse: mousePosition follows it and Mouse0 is held until it ends or is cancelled.
        public static void SetTouches(params Touch[] touches)
        {
            bool hadTouches = Input.touchList.Length > 0;
            Input.touchList = touches == null ? new Touch[0] : (Touch[])touches.Clone();
            if (Input.touchList.Length > 0)
            {
                Touch first = Input.touchList[0];
                Input.mousePos = first.position;
                Input.SetKey(KeyCode.Mouse0, first.phase != TouchPhase.Ended && first.phase != TouchPhase.Canceled);
            }
            else if (hadTouches)
            {
                Input.SetKey(KeyCode.Mouse0, false);
            }
        }

        public static void SetMousePosition(Vector3 position) { Input.mousePos = position; }

        // GetKeyDown / GetKeyUp are true during the next frame only.
        public static void SetKey(KeyCode key, bool down) { Input.SetKey(key, down); }

        // Input.mouseScrollDelta for the next frame only.
        public static void SetMouseScroll(Vector2 delta)
        {
            Input.scroll = delta;
            Input.scrollMark = frame;
        }

        // What EventSystem.current.IsPointerOverGameObject answers.
        public static void SetPointerOverUI(bool over) { UnityEngine.EventSystems.EventSystem.pointerOverUI = over; }
    }
}
