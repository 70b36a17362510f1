/*
 * Turns one text line into an action on the host. It can feed input for the coming frames, step
 * frames, aim the camera, click or set a numbered GUI control, change a setting or the level name,
 * or save. It can also report the listed controls or one object's state. Start must run first: it
 * resets the host, builds the scene and loads both mods. Run returns an empty string on success
 * and for blank or '#' lines, otherwise a report or a message; any exception becomes "error: "
 * plus its message.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using MSCLoader;
using UnityEngine;

namespace Example
{
    /// <summary>The host's commands: input for the next frame, frames, and what the scene and GUI show.</summary>
    public static class Commands
    {
        public static void Start(string dataFolder)
        {
            Host.Reset(dataFolder);
            Scene.Build();
            // The menu comes first in each OnGUI pass, so its controls keep their numbers.
            Host.Load<CheatboxPlusPlus.Cpp>();
            Host.Load<UltimateGrab.UltimateGrab>();
        }

        /// <summary>
        /// Uses the invariant culture, so "0.5" parses the same under any machine locale.
        /// </summary>
        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        public static string Run(string line)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Empty entries are dropped, so extra spaces between words don't shift the arguments.
            if (words.Length == 0 || words[0].StartsWith("#")) return "";
            string Rest(int from) => string.Join(" ", words.Skip(from));
            try
            {
                switch (words[0])
                {
                    case "frames":
                        // The count is read once; zero or a negative count runs no frame.
                        for (int i = int.Parse(words[1]); i > 0; i--) Host.Frame();
                        return "";
                    case "press":
                        // The optional third word is passed as the count, 1 when absent.
                        Host.Press(Enum.Parse<KeyCode>(words[1]), words.Length > 2 ? int.Parse(words[2]) : 1);
                        return "";
                    case "mouse":
                        Host.Mouse(int.Parse(words[1]));
                        return "";
                    case "axis":
                        // The axis name may hold spaces: the value, and the frame count if given, are the numbers at the end.
                        var counted = float.TryParse(words[^2], NumberStyles.Float, CultureInfo.InvariantCulture, out _);
                        // Example: "axis Mouse X 0.5 3" splits into [axis, Mouse, X, 0.5, 3].
                        // "0.5" parses, so counted is true and valueAt is 3, giving name "Mouse
                        // X", value 0.5 and count 3. For "axis Mouse X 0.5", "X" does not parse,
                        // so valueAt is again 3 and the count is 1.
                        var valueAt = counted ? words.Length - 2 : words.Length - 1;
                        Host.Axis(string.Join(" ", words[1..valueAt]), F(words[valueAt]), counted ? int.Parse(words[^1]) : 1);
                        return "";
                    case "look":
                        var cam = Camera.main.transform;
                        var dir = new Vector3(F(words[1]), F(words[2]), F(words[3])) - cam.position;
                        // Pitch is minus the arcsine of height over distance, yaw the arctangent
                        // of x over z, and roll zero. Example: a camera at (0, 1.8, 0) looking at
                        // (0, 1.8, 5) gets dir (0, 0, 5), so pitch 0 and yaw 0.
                        cam.rotation = Quaternion.Euler(-(float)Math.Asin(dir.y / dir.magnitude) * Mathf.Rad2Deg, (float)Math.Atan2(dir.x, dir.z) * Mathf.Rad2Deg, 0);
                        return "";
                    case "gui":
                        return Gui();
                    case "click":
                        Host.Click(int.Parse(words[1]));
                        return "";
                    case "set":
                        Host.Set(int.Parse(words[1]), Rest(2));
                        return "";
                    case "setting":
                        // An unknown setting name is reported rather than thrown.
                        return Host.Setting(words[1], F(words[2])) ? "" : "no setting " + words[1];
                    case "where":
                        return Where(Rest(1));
                    case "level":
                        Application.loadedLevelName = words[1];
                        return "";
                    case "save":
                        Host.Save();
                        return "";
                }
                return "unknown command: " + words[0];
            }
            catch (Exception e)
            {
                return "error: " + e.Message;
            }
        }

        static string Gui()
        {
            var text = new StringBuilder();
            var i = 0;
            foreach (var c in Host.Controls)
            {
                // Controls are numbered from 1 in Host.Controls order.
                text.Append($"{++i} {c.kind}");
                if (c.text != null) text.Append($" \"{c.text}\"");
                if (c.value != null) text.Append($" = {c.value}");
                // Only a background other than white is noted; green, red and pure yellow are
                // named, and any other colour is printed by its ToString.
                if (c.background is Color b && b != Color.white) text.Append(" [" + (b == Color.green ? "green" : b == Color.red ? "red" : b == new Color(1f, 1f, 0f) ? "yellow" : b.ToString()) + "]");
                // The size is listed only when it differs from the skin font's size.
                if (c.fontSize != GUI.skin.font.fontSize) text.Append($" (size {c.fontSize})");
                if (!c.enabled) text.Append(" (disabled)");
                text.AppendLine();
            }
            // TrimEnd drops the last line break; with no controls the result is empty.
            return text.ToString().TrimEnd();
        }

        static string Where(string name)
        {
            // Returns "not found" instead of throwing when no object has the name.
            var obj = Host.Find(name);
            if (obj == null) return "not found";
            var t = obj.transform;
            var text = $"{name}: active {obj.activeInHierarchy}, position {t.position}, rotation {t.eulerAngles}";
            var rb = obj.GetComponent<Rigidbody>();
            // Body details are added only when the object itself has a Rigidbody, not one of its
            // children.
            if (rb != null) text += $", velocity {rb.velocity}, kinematic {rb.isKinematic}, gravity {rb.useGravity}";
            return text;
        }
    }
}
