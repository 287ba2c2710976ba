// Stand-in for the Unity engine (UnityEngine.UI, .EventSystems, .Scripting): UI components as state holders.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Empty here: unlike Unity's EventSystem, it ticks no input module and sends no pointer
    /// events, so taps reach buttons only through Button.Click.
    /// </summary>
    public class EventSystem : MonoBehaviour { }
}

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute { }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(CanvasRenderer))]
    public class Graphic : MonoBehaviour
    {
        Color m_Color = Color.white;
        [NonSerialized] Coroutine fade;

        public Color color { get => m_Color; set => m_Color = value; }
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();

        // Fades the CanvasRenderer alpha over the duration, frame by frame; at once when inactive.
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            if (fade != null) { StopCoroutine(fade); fade = null; }
            var cr = canvasRenderer;
            if (duration <= 0 || !gameObject.activeInHierarchy) { cr.SetAlpha(alpha); return; }
            fade = StartCoroutine(Fade(cr, cr.GetAlpha(), alpha, duration, ignoreTimeScale));
        }

        IEnumerator Fade(CanvasRenderer cr, float from, float to, float duration, bool unscaled)
        {
            float elapsed = 0;
            while (elapsed < duration)
            {
                elapsed += unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
                cr.SetAlpha(Mathf.Lerp(from, to, elapsed / duration));
                yield return null;
            }
            cr.SetAlpha(to);
        }
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
        float m_FillAmount = 1f;
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class Text : MaskableGraphic
    {
        string m_Text = "";
        public string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        // Host-facing: a tap on the button; returns whether it was clickable.
        public bool Click()
        {
            if (this == null || !interactable || !enabled || !gameObject.activeInHierarchy) return false;
            m_OnClick.Invoke();
            return true;
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }
        public class DropdownEvent : UnityEvent<int> { }

        List<OptionData> m_Options = new List<OptionData>();
        int m_Value;
        DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get => m_Options; set => m_Options = value; }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        // Clamped to the options; a change is reported to onValueChanged, as in Unity.
        public int value
        {
            get => m_Value;
            set
            {
                int v = Math.Max(0, Math.Min(value, m_Options.Count - 1));
                if (v == m_Value) return;
                m_Value = v;
                m_OnValueChanged.Invoke(v);
            }
        }
        public void AddOptions(List<string> options) { foreach (var o in options) m_Options.Add(new OptionData(o)); }
        public void ClearOptions() { m_Options.Clear(); m_Value = 0; }
        /// <summary>
        /// Show does nothing here; in Unity it opens the list of options.
        /// </summary>
        public void Show() { }
    }

    public class ScrollRect : MonoBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }
        Vector2 m_Shown;
        public RectTransform content { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        public Vector2 velocity { get; set; }
        public void StopMovement() => velocity = Vector2.zero;

        // When the content has moved (a drag or the code), reports its position to onValueChanged
        // (Unity reports it normalised; no listener here reads it).
        void Update()
        {
            if (content == null || content.anchoredPosition.Equals(m_Shown)) return;
            m_Shown = content.anchoredPosition;
            onValueChanged.Invoke(m_Shown);
        }
    }
}
