// Stand-in for Unity's UnityEngine.EventSystems: the types the UI code names; no pointer raycasting is done.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    // The pointer is never over UI, since nothing is laid out on a screen.
    public class EventSystem : UIBehaviour
    {
        static readonly System.Collections.Generic.List<EventSystem> s_All = new System.Collections.Generic.List<EventSystem>();
        public EventSystem() { s_All.Add(this); }
        // The newest active one.
        public static EventSystem current { get { s_All.RemoveAll(e => e == null); return s_All.FindLast(e => e.isActiveAndEnabled); } }
        public bool IsPointerOverGameObject() => false;
    }

    public abstract class BaseRaycaster : UIBehaviour { }

    public abstract class AbstractEventData { }
    public class BaseEventData : AbstractEventData { }
    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public InputButton button;
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
}
