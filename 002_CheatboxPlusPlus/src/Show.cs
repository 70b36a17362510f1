/*
 * Immediate-mode GUILayout helpers that draw labels, coloured switch buttons, sliders, collapsible
 * sections and numeric text fields that accept arithmetic expressions. Float keeps edit state
 * across frames in static fields. While a field has keyboard focus, its raw text is held in
 * curFloatText, and the evaluated number is returned only once focus leaves, so a half-typed
 * expression never changes the value. OnGUI must run at the start of each GUI pass so Float can
 * detect a key reused within one repaint. FloatChanger, Vector3 and NullableField build on Float,
 * and NullableField uses reflection to treat a null config field as off and a non-null one as on.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using HutongGames.PlayMaker;
using System.Reflection;
using System.Data;

namespace CheatboxPlusPlus
{
    public static class Show
    {
        /// <summary>
        /// Pending amount for each FloatChanger, kept per FsmFloat between frames until Set or Add
        /// is pressed.
        /// </summary>
        static Dictionary<FsmFloat, float> curFloatValues = new Dictionary<FsmFloat, float>();
        /// <summary>
        /// Keys Float has drawn during the current repaint; emptied by OnGUI.
        /// </summary>
        static HashSet<string> usedFloatKeys = new HashSet<string>();

        /// <summary>
        /// Keys of sections expanded by CollapsibleSection; any object with usable equality can
        /// serve as a key.
        /// </summary>
        public static HashSet<object> openSections = new HashSet<object>();

        #region "Default"

        const float pad = 10f;

        /// <summary>
        /// Opens a horizontal group that the caller must close with GUILayout.EndHorizontal.
        /// </summary>
        static void Start(string text, string extra = "")
        {
            GUILayout.BeginHorizontal();
            Label(text, extra);
        }
        /// <summary>
        /// With text, draws it bold followed by ": " and extra; with empty text draws only extra;
        /// draws nothing when both are empty.
        /// </summary>
        public static void Label(string text, string extra = "")
        {
            if (!string.IsNullOrEmpty(text))
                GUILayout.Label("<b>" + text + "</b>: " + extra);
            else
            if (!string.IsNullOrEmpty(extra))
                GUILayout.Label(extra);
        }
        /// <summary>
        /// Draws a black copy with colour tags stripped, then the original 2 pixels up and left
        /// over it, which gives a shadow.
        /// </summary>
        internal static void Header(string text)
        {
            text = "<b>" + text + ":</b>";
            BackgroundedText(text, "<color=black>" + Regex.Replace(text, "<color=[^>]+>|<\\/color>", "") + "</color>", GUI.skin.font.fontSize, 2);
        }
        public static void ShowTimeLabel(string text, float secondsLeft)
        {
            // Hours include whole days, so 90000 seconds shows 25:00:00.
            var t = TimeSpan.FromSeconds(secondsLeft);
            Label(text, string.Format("{0:D2}:{1:D2}:{2:D2}", (int)t.TotalHours, t.Minutes, t.Seconds));
        }

        /// <summary>
        /// Returns the edited text, drawn in one row after the label; MinWidth(50) is appended to
        /// the caller's options.
        /// </summary>
        public static string String(this string value, string label = "", params GUILayoutOption[] options)
        {
            Start(label);
            value = GUILayout.TextField(value, options.Concat(new[] { GUILayout.MinWidth(50) }).ToArray());
            GUILayout.EndHorizontal();

            return value;
        }
        /// <summary>
        /// Shows the current value, then one row: Set copies the pending amount into value, the
        /// text field edits that amount, and the last button is customButton if given, else Add
        /// when resetValue is NaN, else Reset. Example: value 10, pending 5, Add gives 15.
        /// </summary>
        public static void FloatChanger(string label, FsmFloat value, float defaultValue, float resetValue = float.NaN, Action customButton = null)
        {
            if (!curFloatValues.TryGetValue(value, out var temp))
                curFloatValues[value] = temp = defaultValue;

            Label(label, value.Value.ToString());
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Set", GUILayout.ExpandWidth(false)))
                value.Value = temp;
            // The key comes from the FsmFloat hash, so two changers on the same FsmFloat in one
            // repaint trigger Float's duplicate-key error.
            temp = Float(temp, "SFC" + value.GetHashCode());
            if (customButton != null)
                customButton();
            else
            if (float.IsNaN(resetValue))
            {
                if (GUILayout.Button("Add", GUILayout.ExpandWidth(false)))
                    value.Value += temp;
            }
            else
            if (GUILayout.Button("Reset", GUILayout.ExpandWidth(false)))
                value.Value = resetValue;

            GUILayout.EndHorizontal();

            // Stored after the row so the edited amount is still there next frame.
            curFloatValues[value] = temp;
        }
        /// <summary>
        /// Tinted green when active, yellow when inactive and yellowed, otherwise red; returns
        /// whether it was clicked, not the new state, and restores the previous background colour.
        /// </summary>
        public static bool Switch(string text, bool active, string toolTip = null, bool yellowed = false, params GUILayoutOption[] options)
        {
            var bC = GUI.backgroundColor;
            GUI.backgroundColor = active ? Color.green : yellowed ? new Color(1f, 1f, 0f) : Color.red;
            var hit = GUILayout.Button(new GUIContent(text, toolTip), "Selector", options);
            GUI.backgroundColor = bC;
            return hit;
        }

        /// <summary>
        /// Same as Switch but uses RepeatButton, so it returns true on every frame while held down.
        /// </summary>
        public static bool RepeatSwitch(string text, bool active, string toolTip = null, bool yellowed = false, params GUILayoutOption[] options)
        {
            var bC = GUI.backgroundColor;
            GUI.backgroundColor = active ? Color.green : yellowed ? new Color(1f, 1f, 0f) : Color.red;
            var hit = GUILayout.RepeatButton(new GUIContent(text, toolTip), "Selector", options);
            GUI.backgroundColor = bC;
            return hit;
        }
        /// <summary>
        /// Returns the flipped state on the frame it is clicked.
        /// </summary>
        public static bool Toggle(string text, bool active, string toolTip = null)
        {
            if (Switch(text, active, toolTip))
                active = !active;

            return active;
        }
        /// <summary>
        /// A disabled button is still drawn, greyed, but always returns false.
        /// </summary>
        public static bool Button(string text, bool enabled = true, string toolTip = null, params GUILayoutOption[] options)
        {
            text = enabled ? text : "<color=grey>" + text + "</color>";

            var hit = GUILayout.Button(new GUIContent(text, toolTip), options);
            if (!enabled)
                return false;

            return hit;
        }

        /// <summary>
        /// Pair with EndVerticalSection; adds 10 pixels before the group and at its top.
        /// </summary>
        internal static void BeginVerticalSection(float width)
        {
            GUILayout.Space(pad);
            GUILayout.BeginVertical(GUILayout.Width(width));
            GUILayout.Space(pad);
        }
        internal static void EndVerticalSection()
        {
            GUILayout.Space(pad);
            GUILayout.EndVertical();
            GUILayout.Space(pad);
        }
        /// <summary>
        /// The background label takes the layout space; text is drawn over the same rect shifted
        /// left and up by offSet, without taking space of its own.
        /// </summary>
        public static void BackgroundedText(string text, string background, int size, float offSet)
        {
            GUILayout.Label($"<size={size}>{background}</size>");
            var rect = GUILayoutUtility.GetLastRect();
            rect.x -= offSet;
            rect.y -= offSet;
            GUI.Label(rect, $"<size={size}>{text}</size>");
        }
        /// <summary>
        /// Keeps the part before the first "(" and after the last "/", inserts spaces where a
        /// lower-case letter or digit meets a capital, then lower-cases all but the first letter.
        /// Example: "Player/MaxHealth2Up(Clone)" becomes "MaxHealth2Up", then "Max Health2 Up",
        /// then "Max health2 up".
        /// </summary>
        internal static string CleanName(this string name)
        {
            name = name.Split('(').First().Split('/').Last();
            for (int i = 1; i < name.Length; i++)
            {
                if (char.IsLower(name[i - 1]) || char.IsDigit(name[i - 1]))
                    if (char.IsUpper(name[i]))
                    {
                        name = name.Insert(i, " ");
                        // Steps past the inserted space so the scan resumes at the capital that
                        // moved right.
                        i++;
                    }
            }
            var first = char.ToUpper(name[0]);
            name = name.ToLower().Remove(0, 1).Insert(0, first.ToString());
            return name;
        }
        /// <summary>
        /// Case-insensitive substring match with spaces removed from both sides, so "maxhe" matches
        /// "Max health".
        /// </summary>
        internal static bool Filter(this string name, string search)
        {
            return name.Replace(" ", "").IndexOf(search.Replace(" ", ""), StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// The slider's float result is truncated toward zero.
        /// </summary>
        public static int Slider(string name, string extra, int value, int min, int max, params GUILayoutOption[] options)
        {
            Label(name, extra);
            return (int)GUILayout.HorizontalSlider(value, min, max, options);
        }
        public static float Slider(string name, string extra, float value, float min, float max, params GUILayoutOption[] options)
        {
            Label(name, extra);
            return GUILayout.HorizontalSlider(value, min, max, options);
        }
        /// <summary>
        /// The slider runs from 0 to max. Example: value 25 with max 50 shows 50.00%.
        /// </summary>
        public static void PercentageChanger(string label, FsmFloat value, float max, float min = 0)
        {
            Label(label, $"{(value.Value / max) * 100:0.00}%");
            value.Value = GUILayout.HorizontalSlider(value.Value, 0, max);
        }
        public static bool SpecialButton(string text)
        {
            return GUILayout.Button("<color=yellow>" + text + "</color>");
        }
        /// <summary>
        /// Call once per GUI pass, before any Float call.
        /// </summary>
        internal static void OnGUI()
        {
            usedFloatKeys.Clear();
        }

        /// <summary>
        /// Text and key of the one Float field being edited, if any.
        /// </summary>
        static string curFloatText;
        static string curFloatKey;
        /// <summary>
        /// Returns value unchanged while the field is being typed in. On the first call after focus
        /// leaves, it returns the evaluated text, or value if the text does not evaluate.
        /// </summary>
        public static float Float(float value, string key, string label = null, params GUILayoutOption[] options)
        {
            // Checked only on Repaint, because Layout and Repaint each draw every control once per
            // frame; a repeat drops the active edit.
            if (Event.current.type == EventType.Repaint)
                if (!usedFloatKeys.Add(key))
                {
                    Cpp.HandleError("Float display key \"" + key + "\" was used twice in 1 draw");
                    curFloatKey = null;
                }
            var isActive = key == curFloatKey;
            // Read before SetNextControlName, so it compares against the focus name set on the
            // previous pass.
            var hasFocus = key == GUI.GetNameOfFocusedControl();
            GUI.SetNextControlName(key);

            var cC = GUI.contentColor;
            var bC = GUI.backgroundColor;

            // While editing, an expression that does not evaluate turns the text red, and the
            // background uses the selection colour.
            if (isActive)
            {
                if (!TryEvaluate(curFloatText, out _))
                    GUI.contentColor = Color.red;
                GUI.backgroundColor = GUI.skin.settings.selectionColor;
            }

            Start(label);
            var text = GUILayout.TextField(isActive ? curFloatText : $"{value}", options);
            var lastRect = GUILayoutUtility.GetLastRect();
            GUILayout.EndHorizontal();
            // Turns the text field's rect into a square at its right end for the "?" tooltip.
            lastRect.x += lastRect.width - lastRect.height;
            lastRect.width = lastRect.height;
            GUI.Label(lastRect, new GUIContent("<color=grey>?</color>", "Math expressions are supported. ()+-*/\n\nTo double, write\n" + text + " <color=lime>* 2</color>\n\nTo add 100, write\n" + text + " <color=lime>+ 100</color>\n\netc. etc."));

            GUI.contentColor = cC;
            GUI.backgroundColor = bC;

            if (!TryEvaluate(text, out var newValue))
                newValue = value;

            // Focused: keep the raw text and mark this key active; Return drops focus so the next
            // call commits. If it is not focused but was active, the edit ends and the evaluated
            // value is returned.
            if (hasFocus)
            {
                curFloatText = text;
                curFloatKey = key;
                if (Event.current.keyCode == KeyCode.Return)
                    GUI.FocusControl(null);
            }
            else
            if (isActive)
            {
                curFloatKey = null;
                return newValue;
            }

            return value;
        }
        /// <summary>
        /// Clicking flips the key's membership in openSections; returns the state after any click.
        /// </summary>
        public static bool CollapsibleSection(string name, object key)
        {
            var open = openSections.Contains(key);
            var toggleString = open ? "hide" : "show";

            if (GUILayout.Button("<color=grey>" + toggleString + " -- <color=white><b>" + name + "</b></color> -- " + toggleString + "</color>"))
            {
                if (open)
                    openSections.Remove(key);
                else
                    openSections.Add(key);
                open = !open;
            }

            return open;
        }
        /// <summary>
        /// Three Float fields in one row, keyed key + "x", "y" and "z", so each key must be unique
        /// per repaint.
        /// </summary>
        internal static Vector3 Vector3(Vector3 vector3, string key)
        {
            GUILayout.BeginHorizontal();
            vector3.x = Float(vector3.x, key + "x");
            vector3.y = Float(vector3.y, key + "y");
            vector3.z = Float(vector3.z, key + "z");
            GUILayout.EndHorizontal();
            return vector3;
        }
        /// <summary>
        /// The label is the text after the first "__", cleaned, so "player__maxSpeed" shows "Max
        /// speed". The switch sets the field to null or to targetValue. When off, the editor is
        /// disabled and shows targetValue; when on, the edited value is written back every frame.
        /// </summary>
        internal static void NullableField(string fieldName, object config, object targetValue, string key, Func<object, object> draw = null)
        {
            var field = config.GetType().GetField(fieldName);
            var value = field.GetValue(config);
            var separator = fieldName.IndexOf("__");
            var name = separator == -1 ? fieldName : fieldName.Substring(separator + 2, fieldName.Length - separator - 2);
            name = CleanName(name);
            GUILayout.BeginHorizontal();
            var on = value != null;
            var info = (field.GetCustomAttributes(typeof(InfoAttribute), false).FirstOrDefault() as InfoAttribute)?.info;
            if (Switch(name, on, info, options: new[] { GUILayout.MinWidth(180), GUILayout.ExpandWidth(false) }))
            {
                field.SetValue(config, (value = on ? null : targetValue));
                on = !on;
            }
            GUI.enabled = on;
            var actualValue = on ? value : targetValue;
            // Without draw, the editor follows targetValue's type; ints go through Float and are
            // truncated.
            var newValue = draw != null ? draw(actualValue) : (

                targetValue is float ? (object)Float((float)actualValue, key) :
                targetValue is int ? (object)(int)Float((int)actualValue, key) :
                targetValue is bool ? (object)Toggle("✔", (bool)actualValue, null) :
                targetValue is UnityEngine.Vector3 ? (object)Vector3((Vector3)actualValue, key) :
                null);
            GUI.enabled = true;
            if (on)
                field.SetValue(config, newValue);
            GUILayout.EndHorizontal();
        }
        /// <summary>
        /// Grey when nothing changed. Otherwise it fades green to cyan during even seconds and cyan
        /// to green during odd ones, a smooth 2-second cycle, with the label text tinted the same.
        /// </summary>
        internal static bool ApplyButton(bool hasChanged)
        {
            Color col = Color.grey;
            if (hasChanged)
            {
                var time = Time.realtimeSinceStartup;
                var col1 = Color.cyan;
                var col2 = Color.green;
                if ((time % 2) < 1)
                {
                    var temp = col1;
                    col1 = col2;
                    col2 = temp;
                }
                col = Color.Lerp(col1, col2, Time.realtimeSinceStartup % 1);
            }
            var prevColor = GUI.color;
            GUI.color = col;
            var hit = GUILayout.Button(new GUIContent($"<color=#{ColorUtility.ToHtmlStringRGBA(col)}>Apply</color>", "Apply changes to this session (Settings are saved automatically)"), "Selector");
            GUI.color = prevColor;
            return hit;
        }
        #endregion
        #region "weirdMath"
        /// <summary>
        /// Tries a plain float parse, then DataTable.Compute, so "10 * 2 + 1" gives 21. Any
        /// exception, such as bad syntax or a non-numeric result, returns false with newValue left
        /// at 0.
        /// </summary>
        internal static bool TryEvaluate(string text, out float newValue)
        {
            if (float.TryParse(text, out newValue))
                return true;
            try
            {
                DataTable dt = new DataTable();
                dt.Rows.Add(dt.NewRow());

                newValue = Convert.ToSingle(dt.Compute(text, null));
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion
    }
}
