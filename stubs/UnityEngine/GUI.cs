// Stand-in for UnityEngine's immediate-mode GUI (GUI, GUILayout, GUILayoutUtility, GUIStyle,
// GUIContent, GUISkin, Event). Nothing is rendered: each OnGUI pass is recorded as a numbered list
// of its controls, and the host hands a click or a value to one control of the next pass.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum EventType { Layout, Repaint }

    public class Event
    {
        public static Event current { get; internal set; } = new Event();
        public EventType type = EventType.Repaint;
        public KeyCode keyCode = KeyCode.None;
    }

    public enum TextAnchor { UpperLeft, MiddleCenter }

    public class Font
    {
        public int fontSize = 14;
    }

    public class GUIStyleState
    {
        public Color textColor = Color.white;
    }

    public class GUIStyle
    {
        public string name = "";
        public int fontSize;
        public float fixedWidth;
        public TextAnchor alignment;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            name = other.name;
            fontSize = other.fontSize;
            fixedWidth = other.fixedWidth;
            alignment = other.alignment;
            normal = new GUIStyleState { textColor = other.normal.textColor };
        }

        public static implicit operator GUIStyle(string name) => new GUIStyle { name = name };

        /// <summary>Each visible character is about half the font size wide, 1.5 of it high.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            var size = fontSize > 0 ? fontSize : GUI.skin.font.fontSize;
            return new Vector2(Regex.Replace(content.text ?? "", "<[^>]*>", "").Length * size * 0.5f, size * 1.5f);
        }
    }

    public class GUIContent
    {
        public string text;
        public string tooltip;
        public GUIContent(string text, string tooltip = null) { this.text = text; this.tooltip = tooltip; }
    }

    public class GUISettings
    {
        public Color selectionColor = Color.cyan;
    }

    public class GUISkin
    {
        public Font font = new Font();
        public GUIStyle label = "label", button = "button", scrollView = "scrollview";
        public GUISettings settings = new GUISettings();
    }

    /// <summary>One control or label of an OnGUI pass, as the host lists it.</summary>
    public class GuiControl
    {
        public string kind, text, toolTip, name, value;
        public bool enabled;
        public Color? background;
        public int fontSize;
    }

    public class GUILayoutOption
    {
        /// <summary>A fixed width; the other options don't change the recorded layout.</summary>
        internal float? width;
    }

    public static class GUI
    {
        public static GUISkin skin { get; private set; } = new GUISkin();
        public static bool enabled = true;
        public static Color color = Color.white, backgroundColor = Color.white, contentColor = Color.white;

        internal static List<GuiControl> controls = new List<GuiControl>();
        /// <summary>What the host hands to the next pass: a control to press, a value, a focus.</summary>
        internal static int pendingClick = -1, pendingSet = -1;
        internal static string pendingValue, nextFocus;
        static string focused = "", nextName;

        internal static void Reset()
        {
            skin = new GUISkin();
            controls = new List<GuiControl>();
            pendingClick = pendingSet = -1;
            nextFocus = null;
        }

        internal static void BeginPass()
        {
            controls = new List<GuiControl>();
            focused = nextFocus ?? "";
            nextFocus = null;
            enabled = true;
            color = backgroundColor = contentColor = Color.white;
            Event.current = new Event();
            GUILayoutUtility.Begin();
        }

        internal static void EndPass()
        {
            pendingClick = pendingSet = -1;
            pendingValue = null;
        }

        /// <summary>Records a control; true when the host pressed it (a disabled control takes nothing).</summary>
        internal static bool Add(string kind, string text, string toolTip = null, string value = null, GUIStyle style = null, Color? background = null)
        {
            var c = new GuiControl { kind = kind, text = text, toolTip = toolTip, value = value, enabled = enabled, background = background };
            c.fontSize = style != null && style.fontSize > 0 ? style.fontSize : skin.font.fontSize;
            // A label is no control: the name waits for the next control.
            if (kind != "label")
            {
                c.name = nextName;
                nextName = null;
            }
            controls.Add(c);
            return enabled && kind != "label" && controls.Count == pendingClick;
        }

        internal static bool TakeValue(out string value)
        {
            value = pendingValue;
            return enabled && controls.Count == pendingSet;
        }

        public static void Label(Rect position, string text, GUIStyle style = null) => Add("label", text, style: style);
        public static void Label(Rect position, GUIContent content) => Add("label", content.text, content.tooltip);

        public static void SetNextControlName(string name) => nextName = name;
        public static string GetNameOfFocusedControl() => focused;
        public static void FocusControl(string name) => focused = name ?? "";
    }

    public static class GUILayoutUtility
    {
        class Group
        {
            public Rect rect;
            public bool horizontal;
            public float cursor;
        }

        static readonly Stack<Group> groups = new Stack<Group>();
        static Rect lastRect;

        internal static void Begin()
        {
            groups.Clear();
            groups.Push(new Group { rect = new Rect(0, 0, Screen.width, Screen.height) });
        }

        public static Rect GetLastRect() => lastRect;

        /// <summary>Places the next control or group in the current group: a fixed width, else the group's width.</summary>
        internal static Rect Place(GUILayoutOption[] options, GUIStyle style = null, float height = 20f)
        {
            var g = groups.Peek();
            var width = options?.LastOrDefault(o => o.width != null)?.width
                ?? (style != null && style.fixedWidth > 0 ? style.fixedWidth : (float?)null)
                ?? (g.horizontal ? 100f : g.rect.width);
            lastRect = g.horizontal ? new Rect(g.rect.x + g.cursor, g.rect.y, width, height) : new Rect(g.rect.x, g.rect.y + g.cursor, width, height);
            g.cursor += g.horizontal ? width : height;
            return lastRect;
        }

        internal static void BeginGroup(bool horizontal, GUILayoutOption[] options)
        {
            groups.Push(new Group { rect = Place(options, null, 0), horizontal = horizontal });
        }

        internal static void EndGroup()
        {
            if (groups.Count > 1) lastRect = groups.Pop().rect;
        }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption { width = width };
        public static GUILayoutOption MinWidth(float width) => new GUILayoutOption();
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();

        public static void Label(string text, params GUILayoutOption[] options)
        {
            GUILayoutUtility.Place(options);
            GUI.Add("label", text);
        }

        public static bool Button(string text, params GUILayoutOption[] options) => Button(new GUIContent(text), GUI.skin.button, options);
        public static bool Button(GUIContent content, params GUILayoutOption[] options) => Button(content, GUI.skin.button, options);
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            GUILayoutUtility.Place(options, style);
            return GUI.Add("button", content.text, content.tooltip, style: style, background: GUI.backgroundColor);
        }

        /// <summary>
        /// True only on the pass in which the host pressed it, like Button, unlike Unity's
        /// RepeatButton, which keeps returning true on every frame while it is held down.
        /// </summary>
        public static bool RepeatButton(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => Button(content, style, options);

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            GUILayoutUtility.Place(options);
            GUI.Add("text", null, value: text);
            if (!GUI.TakeValue(out var typed)) return text;
            GUI.controls[GUI.controls.Count - 1].value = typed;
            return typed;
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            GUILayoutUtility.Place(options);
            GUI.Add("slider", null);
            if (GUI.TakeValue(out var typed) && float.TryParse(typed, NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
                value = Mathf.Clamp(v, Math.Min(leftValue, rightValue), Math.Max(leftValue, rightValue));
            GUI.controls[GUI.controls.Count - 1].value = value.ToString(CultureInfo.InvariantCulture) + $" ({leftValue}..{rightValue})";
            return value;
        }

        public static void Space(float pixels) => GUILayoutUtility.Place(null, null, pixels);

        public static void BeginHorizontal(params GUILayoutOption[] options) => GUILayoutUtility.BeginGroup(true, options);
        public static void EndHorizontal() => GUILayoutUtility.EndGroup();
        public static void BeginVertical(params GUILayoutOption[] options) => GUILayoutUtility.BeginGroup(false, options);
        /// <summary>
        /// The style argument is ignored here, unlike Unity, where it draws the group's background
        /// and sets its padding.
        /// </summary>
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) => GUILayoutUtility.BeginGroup(false, options);
        public static void EndVertical() => GUILayoutUtility.EndGroup();

        /// <summary>
        /// The position comes back unchanged and nothing is clipped, unlike Unity, where the user's
        /// scrolling moves the returned position.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            GUILayoutUtility.BeginGroup(false, options);
            return scrollPosition;
        }

        public static void EndScrollView() => GUILayoutUtility.EndGroup();
    }
}
