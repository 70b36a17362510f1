using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace CheatboxPlusPlus
{
    /// <summary>
    /// Scene lookups that find inactive objects too, moving objects to the player, and fitting
    /// button text to a measured width.
    /// </summary>
    internal static class Helpers
    {
        internal static GameObject player => GameObject.Find("PLAYER");

        /// <summary>
        /// An object by name, or by a path "parent/child" that ends at it, inactive ones too;
        /// null when there is none. ignoreCase is for names built from cleaned names, whose case
        /// CleanName has changed.
        /// </summary>
        internal static GameObject Find(string path, bool ignoreCase = false)
        {
            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            var all = Resources.FindObjectsOfTypeAll<GameObject>();
            GameObject FindPath(string[] parts) => all.FirstOrDefault(o =>
            {
                var t = o.transform;
                for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
                    if (t == null || !string.Equals(t.name, parts[i], comparison)) return false;
                return true;
            });
            // Some names hold a '/' themselves ("GIFU(750/450psi)"), so the whole text is tried
            // as one name first.
            return FindPath(new[] { path }) ?? FindPath(path.Split('/'));
        }

        internal static GameObject RegexFind(string pattern, bool ignoreCase = false)
        {
            var options = ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None;
            return Resources.FindObjectsOfTypeAll<GameObject>().FirstOrDefault(o => Regex.IsMatch(o.name, pattern, options));
        }

        /// <summary>Puts the object 2 units in front of the player.</summary>
        internal static void TeleportToPlayer(GameObject obj)
        {
            obj.transform.position = player.transform.position + player.transform.forward * 2f;
        }

        internal static void GoToState(PlayMakerFSM fsm, string state)
        {
            fsm.Fsm.SetState(state);
        }

        #region Font size

        private static GUIStyle limitedStyle;
        private static int originalFontSize;
        private static float originalFixedWidth;

        /// <summary>
        /// Shrinks the style's font until the text fits the width; with forceWidth the control
        /// also takes that width. A width below 0 (not measured yet) changes nothing.
        /// ResetFontSize undoes it.
        /// </summary>
        internal static void LimitSkinFontSize(GUIStyle style, string text, float width, bool forceWidth = false)
        {
            limitedStyle = style;
            originalFontSize = style.fontSize;
            originalFixedWidth = style.fixedWidth;
            if (width <= 0) return;

            if (forceWidth) style.fixedWidth = width;
            var textWidth = style.CalcSize(new GUIContent(text)).x;
            if (textWidth > width)
                style.fontSize = Math.Max(1, (int)((style.fontSize > 0 ? style.fontSize : GUI.skin.font.fontSize) * width / textWidth));
        }

        internal static void ResetFontSize()
        {
            if (limitedStyle == null) return;
            limitedStyle.fontSize = originalFontSize;
            limitedStyle.fixedWidth = originalFixedWidth;
            limitedStyle = null;
        }

        /// <summary>Reads the width of the last control or group, once it is laid out (Repaint).</summary>
        internal static void UpdateLastRectWidth(ref float width)
        {
            if (Event.current.type == EventType.Repaint)
                width = GUILayoutUtility.GetLastRect().width;
        }

        #endregion
    }
}
