// Stand-in for the Unity engine (not the engine itself): the event system's pointer queries and pointer handler interfaces.
namespace UnityEngine.EventSystems
{
    // A plain instance kept by the stand-in; the pointer-over-UI answer is set by the host (EngineHost.SetPointerOverUI).
    public class EventSystem
    {
        internal static bool pointerOverUI;

        public static EventSystem current { get; set; } = new EventSystem();

        public GameObject currentSelectedGameObject { get; set; }

        public bool IsPointerOverGameObject(int pointerId) => pointerOverUI;

        internal static void Reset()
        {
            pointerOverUI = false;
            current = new EventSystem();
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public bool dragging { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
}
