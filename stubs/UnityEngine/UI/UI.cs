// Stand-in for Unity's UnityEngine.UI components: they keep the values set on them; nothing is laid out or drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
    }
    public abstract class MaskableGraphic : Graphic { }
    public class Image : MaskableGraphic { }
    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }
    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        /// <summary>
        /// A null is stored as given, while Unity's Text setter turns null into an empty string.
        /// </summary>
        public virtual string text { get => m_Text; set => m_Text = value; }
    }

    public class GraphicRaycaster : BaseRaycaster { }

    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution = new Vector2(800, 600);
    }

    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
    {
        public virtual void Select() { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject); }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }
    public class Scrollbar : Selectable
    {
        [SerializeField] float m_Value;
        /// <summary>
        /// Clamps to 0..1 as Unity's does, but raises no change event, where Unity's onValueChanged
        /// would fire.
        /// </summary>
        public float value { get => m_Value; set => m_Value = Mathf.Clamp01(value); }
    }
    public class ScrollRect : UIBehaviour
    {
        public Scrollbar verticalScrollbar;
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit;
        public FitMode verticalFit;
    }

    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout;
        public float preferredWidth = -1f;
        public float preferredHeight = -1f;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
    }
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup { }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        public Constraint constraint;
        public int constraintCount = 2;
        public Vector2 cellSize = new Vector2(100, 100);
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
