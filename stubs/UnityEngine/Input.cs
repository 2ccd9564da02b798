// Stand-in for the Unity engine (not the engine itself): Input, Touch, TouchPhase and KeyCode, fed by the host (HostInput.cs).
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode { None = 0, Mouse0 = 323, Mouse1 = 324 }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    public static class Input
    {
        // Host-set state. A change made between frames counts as "down"/"up" during the next frame only.
        internal static Touch[] touchList = new Touch[0];
        internal static Vector3 mousePos;
        internal static Vector2 scroll;
        internal static int scrollMark = -1;
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static readonly Dictionary<KeyCode, int> downMark = new Dictionary<KeyCode, int>();
        internal static readonly Dictionary<KeyCode, int> upMark = new Dictionary<KeyCode, int>();

        public static int touchCount => touchList.Length;
        public static Touch[] touches => (Touch[])touchList.Clone();
        public static Touch GetTouch(int index) => touchList[index];
        public static Vector3 mousePosition => mousePos;
        public static Vector2 mouseScrollDelta => InFrameAfter(scrollMark) ? scroll : Vector2.zero;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => downMark.TryGetValue(key, out int t) && InFrameAfter(t);
        public static bool GetKeyUp(KeyCode key) => upMark.TryGetValue(key, out int t) && InFrameAfter(t);

        // True during the frame after frame 'mark' (the frame count when the host made the change).
        static bool InFrameAfter(int mark) => EngineHost.frame == mark + 1;

        internal static void SetKey(KeyCode key, bool down)
        {
            if (down == held.Contains(key)) return;
            if (down) { held.Add(key); downMark[key] = EngineHost.frame; }
            else { held.Remove(key); upMark[key] = EngineHost.frame; }
        }

        internal static void Reset()
        {
            touchList = new Touch[0];
            mousePos = Vector3.zero;
            scroll = Vector2.zero;
            scrollMark = -1;
            held.Clear();
            downMark.Clear();
            upMark.Clear();
        }
    }
}
