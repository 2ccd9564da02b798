// Stand-in for the Unity engine (not the engine itself): resets the static state of the leaf parts (EngineHost.Reset calls it).
namespace UnityEngine
{
    internal static class LeafState
    {
        internal static void Reset()
        {
            Input.Reset();
            EventSystems.EventSystem.Reset();
            RenderSettings.Reset();
            QualitySettings.Reset();
            AudioListener.volume = 1;
            Gizmos.color = Color.white;
            Random.Reset();
        }
    }
}
