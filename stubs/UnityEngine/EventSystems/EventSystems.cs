// Stand-in for Unity's UnityEngine.EventSystems: the types the UI code names and the selected object; no pointer raycasting is done.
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

        public GameObject currentSelectedGameObject { get; private set; }
        /// <summary>The old selection is told it lost the focus, the new one that it has it.</summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == currentSelectedGameObject) return;
            if (currentSelectedGameObject != null) foreach (var h in currentSelectedGameObject.GetComponents<IDeselectHandler>()) h.OnDeselect(new BaseEventData());
            currentSelectedGameObject = selected;
            if (selected != null) foreach (var h in selected.GetComponents<ISelectHandler>()) h.OnSelect(new BaseEventData());
        }
        // The input module: a mouse press lands on no UI element (see above), so it clears the selection.
        void Update() { if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2)) SetSelectedGameObject(null); }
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
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
}
