// Stand-in for TextMesh Pro (namespace TMPro): text components keep the values set on them; nothing is laid out or drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4 }

    public abstract class TMP_Text : MaskableGraphic
    {
        string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value; }
        public TMP_SpriteAsset spriteAsset { get; set; }
        /// <summary>No layout is done, so the text takes no height.</summary>
        public float preferredHeight => 0;
        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }
        public Vector4 margin { get; set; }
        public bool autoSizeTextContainer { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public FontStyles fontStyle { get; set; }
        public float paragraphSpacing { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        public class SelectionEvent : UnityEvent<string> { }

        string m_Text = "";
        /// <summary>Setting a different text calls onValueChanged, as typing would.</summary>
        public string text
        {
            get => m_Text;
            set { value ??= ""; if (value == m_Text) return; m_Text = value; onValueChanged.Invoke(value); }
        }
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
        /// <summary>
        /// Does nothing here; in TextMesh Pro it gives the field focus so typing goes into it.
        /// </summary>
        public void ActivateInputField() { }
        /// <summary>Focus gained and lost: leaving the field ends its edit.</summary>
        public override void OnSelect(UnityEngine.EventSystems.BaseEventData eventData) => onSelect.Invoke(m_Text);
        public override void OnDeselect(UnityEngine.EventSystems.BaseEventData eventData) { onEndEdit.Invoke(m_Text); onDeselect.Invoke(m_Text); }
    }

    public class TMP_TextElement_Legacy
    {
        public int id;
        public float x, y, width, height, xOffset, yOffset, xAdvance, scale;
    }

    public class TMP_Sprite : TMP_TextElement_Legacy
    {
        public string name;
        public int hashCode;
    }

    public class TMP_SpriteAsset : ScriptableObject
    {
        public Material material;
        public int hashCode;
        public List<TMP_Sprite> spriteInfoList;
        public Texture spriteSheet;
        /// <summary>
        /// Empty here, whereas TextMesh Pro rebuilds the asset's sprite lookup tables from its
        /// lists.
        /// </summary>
        public void UpdateLookupTables() { }
    }

    public static class TMP_TextUtilities
    {
        /// <summary>Case-sensitive hash: h = (h * 33) ^ c over the characters.</summary>
        public static int GetSimpleHashCode(string s)
        {
            int h = 0;
            foreach (char c in s) h = ((h << 5) + h) ^ c;
            return h;
        }
    }
}
