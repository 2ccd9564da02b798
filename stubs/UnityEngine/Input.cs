// Stand-in for the Unity engine (not the engine itself): Input, Touch, TouchPhase and KeyCode, fed by the host (HostInput.cs).
using System.Collections.Generic;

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
        internal static float scrollMark = float.NaN;
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static readonly Dictionary<KeyCode, float> downMark = new Dictionary<KeyCode, float>();
        internal static readonly Dictionary<KeyCode, float> upMark = new Dictionary<KeyCode, float>();

        public static int touchCount => touchList.Length;
        public static Touch[] touches => (Touch[])touchList.Clone();
        public static Touch GetTouch(int index) => touchList[index];
        public static Vector3 mousePosition => mousePos;
        public static Vector2 mouseScrollDelta => InFrameAfter(scrollMark) ? scroll : Vector2.zero;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => downMark.TryGetValue(key, out float t) && InFrameAfter(t);
        public static bool GetKeyUp(KeyCode key) => upMark.TryGetValue(key, out float t) && InFrameAfter(t);

        // True during the first frame that starts after game time 'mark' (the time of the last frame when the host made the change).
        static bool InFrameAfter(float mark) =>
            Time.time > mark && Time.time - Time.deltaTime < mark + Time.deltaTime * 0.5f;

        internal static void SetKey(KeyCode key, bool down)
        {
            if (down == held.Contains(key)) return;
            if (down) { held.Add(key); downMark[key] = Time.time; }
            else { held.Remove(key); upMark[key] = Time.time; }
        }

        internal static void Reset()
        {
            touchList = new Touch[0];
            mousePos = Vector3.zero;
            scroll = Vector2.zero;
            scrollMark = float.NaN;
            held.Clear();
            downMark.Clear();
            upMark.Clear();
        }
    }
}
