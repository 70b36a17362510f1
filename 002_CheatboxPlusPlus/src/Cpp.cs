using System;
using System.Linq;
using System.Text.RegularExpressions;
using MSCLoader;
using UnityEngine;

namespace CheatboxPlusPlus
{
    /// <summary>
    /// The mod: a menu with the teleports, the tools (car tuning, tomfoolery, spawner) and the
    /// cheats, opened and closed with one key.
    /// </summary>
    public class Cpp : Mod
    {
        public override string ID => "CheatboxPlusPlus";
        public override string Name => "Cheatbox++";
        public override string Author => "CheatboxPlusPlus";
        public override string Version => "1.0";
        public override Game SupportedGames => Game.MyWinterCar;

        internal static Cpp instance;
        /// <summary>The tool drawn in the second panel; null when none is open.</summary>
        internal static Tool curSelectedTool;

        private static string message = "";
        private static float messageTimer;
        private GUIStyle messageStyle;

        private SettingsKeybind keyToggleMenu;
        private bool menuOpen;

        private Teleport teleport;
        private CarTuning carTuning;
        private Tomfoolery tomfoolery;
        private CustomObjects customObjects;
        private TogglableCheat[] cheats;
        private Tool carTuningTool, tomfooleryTool, spawnTool;

        internal class Tool
        {
            internal readonly string name;
            internal readonly float width;
            internal readonly Action draw;

            internal Tool(string name, float width, Action draw)
            {
                this.name = name;
                this.width = width;
                this.draw = draw;
            }
        }

        public override void ModSetup()
        {
            instance = this;
            SetupFunction(Setup.ModSettings, Mod_Settings);
            SetupFunction(Setup.OnLoad, Mod_OnLoad);
            SetupFunction(Setup.Update, Mod_Update);
            SetupFunction(Setup.OnGUI, Mod_OnGUI);
        }

        private void Mod_Settings()
        {
            Keybind.AddHeader("Keybinds");
            keyToggleMenu = Keybind.Add("toggleMenu", "Open/Close Menu", KeyCode.Insert);
        }

        private void Mod_OnLoad()
        {
            curSelectedTool = null;
            // The runner's object comes first: the teleports start their coroutines on it.
            var runner = new GameObject("CheatboxPlusPlus");
            runner.AddComponent<Runner>();

            teleport = new Teleport();
            carTuning = new CarTuning();
            tomfoolery = new Tomfoolery();
            customObjects = new CustomObjects();

            // Every concrete cheat class of this assembly becomes a component of the runner's object.
            cheats = typeof(Cpp).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(TogglableCheat)) && !t.IsAbstract)
                .Select(t => (TogglableCheat)runner.AddComponent(t))
                .ToArray();

            carTuningTool = new Tool("Car tuning", 500f, carTuning.Draw);
            tomfooleryTool = new Tool("Tomfoolery", 250f, tomfoolery.Draw);
            spawnTool = new Tool("Spawn", 350f, DrawSpawner);
        }

        private void Mod_Update()
        {
            if (keyToggleMenu.GetKeybindDown()) menuOpen = !menuOpen;

            if (messageTimer > 0) messageTimer -= Time.unscaledDeltaTime;
        }

        #region GUI

        private void Mod_OnGUI()
        {
            Show.OnGUI();

            if (menuOpen) DrawMenu();

            DrawMessage();
        }

        private void DrawMenu()
        {
            GUILayout.BeginHorizontal();
            Show.BeginVerticalSection(300f);
            Try(DrawMainPanel);
            Show.EndVerticalSection();

            var tool = curSelectedTool;
            if (tool != null)
            {
                Show.BeginVerticalSection(tool.width);
                Show.Header(tool.name);
                Try(tool.draw);
                Show.EndVerticalSection();
            }
            GUILayout.EndHorizontal();
        }

        private void DrawMainPanel()
        {
            teleport.ShowTeleportMeTo();
            teleport.ShowTeleportSelector();

            ToolSwitch(carTuningTool, carTuning.CheckYellowed());
            ToolSwitch(tomfooleryTool);
            ToolSwitch(spawnTool);

            foreach (var cheat in cheats)
                cheat.ShowSwitch();
        }

        private static void ToolSwitch(Tool tool, bool yellowed = false)
        {
            var selected = curSelectedTool == tool;
            if (Show.Switch(tool.name, selected, null, yellowed))
                curSelectedTool = selected ? null : tool;
        }

        private void DrawSpawner()
        {
        }

        private void DrawMessage()
        {
            if (messageTimer <= 0) return;

            if (messageStyle == null)
                messageStyle = new GUIStyle(GUI.skin.label) { fontSize = 24, alignment = TextAnchor.MiddleCenter };

            // A black copy without colour tags, 2 pixels down and right, is the shadow.
            var rect = new Rect(Screen.width / 2 - 200, 50, 400, 50);
            GUI.Label(new Rect(rect.x + 2, rect.y + 2, rect.width, rect.height), "<color=black>" + Regex.Replace(message, "<color=[^>]+>|</color>", "") + "</color>", messageStyle);
            GUI.Label(rect, message, messageStyle);
        }

        #endregion

        #region Messages and errors

        internal static void SetMessage(string text, float seconds = 2f)
        {
            message = text;
            messageTimer = seconds;
        }

        internal static void HandleError(Exception e)
        {
            ModConsole.Error(e.ToString());
            SetMessage("<color=red>" + e.Message + "</color>");
        }

        internal static void HandleError(string error)
        {
            ModConsole.Error(error);
            SetMessage("<color=red>" + error + "</color>");
        }

        /// <summary>Runs the action; an exception goes to HandleError.</summary>
        internal static void Try(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                HandleError(e);
            }
        }

        #endregion

        /// <summary>Stops every body of the car after it is brought to the player.</summary>
        internal static void CorrisMoveFix()
        {
            foreach (var rb in Helpers.Find("CORRIS").GetComponentsInChildren<Rigidbody>(true))
            {
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }
        }
    }
}
