/*
 * Builds the mod's in-game menu and ties its parts to the loader. ModSetup registers four
 * callbacks. The load callback creates a runner object, the feature objects, the spawner's item
 * list, and one component for each concrete cheat class. Update flips the menu on its key and
 * counts down the on-screen message. OnGUI draws the main panel, then beside it the one selected
 * tool, and clears the spawner preview whenever the spawner is not showing. Errors from any panel
 * are caught by Try, logged, and shown as a red message; curSelectedTool and the message fields
 * are static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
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

        /// <summary>
        /// Set in ModSetup, so it is filled before any of the registered callbacks can run.
        /// </summary>
        internal static Cpp instance;
        /// <summary>The tool drawn in the second panel; null when none is open.</summary>
        internal static Tool curSelectedTool;

        /// <summary>
        /// The text DrawMessage shows while messageTimer is above zero; it may hold rich-text
        /// colour tags.
        /// </summary>
        private static string message = "";
        /// <summary>
        /// Seconds left to show the message; counted down with unscaled time, so the message still
        /// clears while the game's time scale is zero.
        /// </summary>
        private static float messageTimer;
        /// <summary>
        /// Built lazily in DrawMessage, because GUI.skin can only be read inside an OnGUI pass.
        /// </summary>
        private GUIStyle messageStyle;

        private SettingsKeybind keyToggleMenu;
        private bool menuOpen;

        private Teleport teleport;
        private CarTuning carTuning;
        private Tomfoolery tomfoolery;
        private CustomObjects customObjects;
        private TogglableCheat[] cheats;
        /// <summary>
        /// ToolSwitch compares these with curSelectedTool by reference, so each tool must stay the
        /// single instance made in Mod_OnLoad.
        /// </summary>
        private Tool carTuningTool, tomfooleryTool, spawnTool;

        /// <summary>
        /// A panel the menu can show beside the main one: its header text, the width passed to
        /// BeginVerticalSection, and the action that draws its contents.
        /// </summary>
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
            // Mod_OnGUI and Mod_Update read fields that only Mod_OnLoad fills, such as teleport,
            // cheats and the tools.
            SetupFunction(Setup.ModSettings, Mod_Settings);
            SetupFunction(Setup.OnLoad, Mod_OnLoad);
            SetupFunction(Setup.Update, Mod_Update);
            SetupFunction(Setup.OnGUI, Mod_OnGUI);
        }

        private void Mod_Settings()
        {
            Keybind.AddHeader("Keybinds");
            // Insert is only the default; the player can bind another key in the loader's
            // settings.
            keyToggleMenu = Keybind.Add("toggleMenu", "Open/Close Menu", KeyCode.Insert);
        }

        private void Mod_OnLoad()
        {
            // The menu starts with no tool open.
            curSelectedTool = null;
            // The runner's object comes first: the teleports start their coroutines on it.
            var runner = new GameObject("CheatboxPlusPlus");
            runner.AddComponent<Runner>();

            teleport = new Teleport();
            carTuning = new CarTuning();
            tomfoolery = new Tomfoolery();
            customObjects = new CustomObjects();
            // Must follow the creation of customObjects, which LoadItems hands to the sandbag
            // entry.
            LoadItems();

            // Every concrete cheat class of this assembly becomes a component of the runner's object.
            cheats = typeof(Cpp).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(TogglableCheat)) && !t.IsAbstract)
                .Select(t => (TogglableCheat)runner.AddComponent(t))
                .ToArray();

            // Each Draw is bound to the instance just created; the numbers are the pixel widths of
            // each tool's panel.
            carTuningTool = new Tool("Car tuning", 500f, carTuning.Draw);
            tomfooleryTool = new Tool("Tomfoolery", 250f, tomfoolery.Draw);
            spawnTool = new Tool("Spawn", 350f, DrawSpawner);
        }

        private void Mod_Update()
        {
            // GetKeybindDown is true only on the frame the key goes down, so holding the key
            // toggles the menu once.
            if (keyToggleMenu.GetKeybindDown()) menuOpen = !menuOpen;

            if (messageTimer > 0) messageTimer -= Time.unscaledDeltaTime;
        }

        #region GUI

        private void Mod_OnGUI()
        {
            // Runs on every pass, whether or not the menu is open.
            Show.OnGUI();

            if (menuOpen) DrawMenu();

            // The preview goes with the spawner's tool.
            if ((!menuOpen || curSelectedTool != spawnTool) && selectedItem != null) SelectItem(null);

            // Drawn last, after the menu, so it sits on top and still shows with the menu closed.
            DrawMessage();
        }

        private void DrawMenu()
        {
            GUILayout.BeginHorizontal();
            Show.BeginVerticalSection(300f);
            // Try keeps an exception in the panel from skipping EndVerticalSection and
            // EndHorizontal, which would leave the layout groups unbalanced.
            Try(DrawMainPanel);
            Show.EndVerticalSection();

            // Read once into a local, so that the width, header and draw action all come from the
            // same tool even if the draw action changes curSelectedTool.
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

            // The second argument is recomputed on every pass and handed to Show.Switch as its
            // yellowed flag.
            ToolSwitch(carTuningTool, carTuning.CheckYellowed());
            ToolSwitch(tomfooleryTool);
            ToolSwitch(spawnTool);

            // Cheats appear in the order GetTypes returned their classes.
            foreach (var cheat in cheats)
                cheat.ShowSwitch();
        }

        /// <summary>
        /// Clicking the open tool's switch closes it, and clicking another opens that one instead,
        /// so at most one tool is open. Example: with Spawn open, clicking Car tuning sets
        /// curSelectedTool to carTuningTool.
        /// </summary>
        private static void ToolSwitch(Tool tool, bool yellowed = false)
        {
            var selected = curSelectedTool == tool;
            if (Show.Switch(tool.name, selected, null, yellowed))
                curSelectedTool = selected ? null : tool;
        }

        #region Spawner

        /// <summary>
        /// Filled once by LoadItems on load and not changed afterwards.
        /// </summary>
        private List<SpawnableItem> items;
        private SpawnableItem selectedItem;
        /// <summary>
        /// The preview instance; owned here and destroyed on every SelectItem call.
        /// </summary>
        private GameObject displayObject;
        /// <summary>
        /// Scroll position of the item list, kept between GUI passes.
        /// </summary>
        private Vector2 spawnerScroll;

        /// <summary>
        /// An entry for every game spawner under "Spawner", of the kind its FSM and prefab call
        /// for, then the sandbag.
        /// </summary>
        private void LoadItems()
        {
            items = new List<SpawnableItem>();
            // Used only to recognise the motor oil spawner by reference below. If the path or the
            // FSM is absent it stays null, and no spawner matches it.
            var motorOil = Helpers.Find("Spawner/CreateItemsSeparate/MotorOil")?.GetPlayMaker("MotorOil");
            // Only an FSM with a Prefab variable and both the Create product and Idle states
            // counts as a spawner, and true includes inactive children. If there is no Spawner
            // object, the ?. chain yields null and the empty array is used.
            var spawners = Helpers.Find("Spawner")?.GetComponentsInChildren<PlayMakerFSM>(true)
                .Where(f => f.GetVariable<FsmGameObject>("Prefab") != null && f.GetState("Create product") != null && f.GetState("Idle") != null)
                ?? new PlayMakerFSM[0];

            foreach (var fsm in spawners)
            {
                // One spawner that can't be read loses its own entry only.
                Try(() =>
                {
                    var name = Show.CleanName(fsm.name);
                    // The checks run in order and the first match wins: motor oil by reference,
                    // then a MinimumWear variable for a car part, then another FSM with MaterialID
                    // among the spawner's children, and otherwise a plain shop item. Example: a
                    // spawner that has MinimumWear becomes a CarPart even if it also has
                    // MaterialID children.
                    if (fsm == motorOil)
                        items.Add(new MotorOil());
                    else if (fsm.GetVariable<FsmFloat>("MinimumWear") != null)
                        items.Add(new CarPart(name, fsm));
                    else if (fsm.GetComponentsInChildren<PlayMakerFSM>().Any(f => f != fsm && f.GetVariable<FsmInt>("MaterialID") != null))
                        items.Add(new MaterialPart(fsm));
                    else
                        items.Add(new ShopItem(name, fsm));

                    // Checked apart from the branch above, so a spawner whose prefab's Data FSM
                    // has SettingSpringRate gets two entries: one from the rules above, and a
                    // CustomSpring.
                    if (fsm.GetVariable<FsmGameObject>("Prefab").Value.GetPlayMaker("Data")?.GetVariable<FsmFloat>("SettingSpringRate") != null)
                        items.Add(new CustomSpring(fsm));
                });
            }

            // Added after all the game spawners, and without needing the Spawner object, so the
            // list always holds at least this entry.
            items.Add(new SandBag(customObjects));
        }

        private void DrawSpawner()
        {
            spawnerScroll = GUILayout.BeginScrollView(spawnerScroll);
            foreach (var item in items)
            {
                // A true result for the item already selected is ignored, so clicking it again
                // neither deselects it nor rebuilds the preview.
                if (Show.Switch(item.displayName, item == selectedItem, item.toolTip) && item != selectedItem)
                    SelectItem(item);
            }
            GUILayout.EndScrollView();

            if (selectedItem == null) return;

            GUILayout.Space(10f);
            var refreshDisplayPrefab = false;
            // ShowInfo may set the flag; SelectItem with the same item then destroys the preview
            // and builds it again from displayPrefab.
            selectedItem.ShowInfo(ref refreshDisplayPrefab);
            if (refreshDisplayPrefab) SelectItem(selectedItem);

            // Spawn makes the real object; the preview is left in place.
            if (GUILayout.Button("Spawn"))
                selectedItem.Spawn();
        }

        /// <summary>
        /// Selects the item and rebuilds the preview: an inert copy of its prefab (kinematic, no
        /// colliders) in front of the player.
        /// </summary>
        private void SelectItem(SpawnableItem item)
        {
            selectedItem = item;
            // The old preview goes first, so SelectItem(null), or an item without displayPrefab,
            // just leaves no preview.
            if (displayObject != null) UnityEngine.Object.Destroy(displayObject);
            displayObject = null;
            if (item?.displayPrefab == null) return;

            displayObject = UnityEngine.Object.Instantiate(item.displayPrefab);
            // The true arguments reach inactive children as well, so none of the copy's bodies or
            // colliders is left live.
            foreach (var rb in displayObject.GetComponentsInChildren<Rigidbody>(true))
                rb.isKinematic = true;
            foreach (var collider in displayObject.GetComponentsInChildren<Collider>(true))
                collider.enabled = false;
            Helpers.TeleportToPlayer(displayObject);
            // Runs on the copy, after it has been moved, never on the prefab itself.
            item.InitializeDisplayPrefab(displayObject);
        }

        #endregion

        private void DrawMessage()
        {
            if (messageTimer <= 0) return;

            if (messageStyle == null)
                messageStyle = new GUIStyle(GUI.skin.label) { fontSize = 24, alignment = TextAnchor.MiddleCenter };

            // A black copy without colour tags, 2 pixels down and right, is the shadow.
            var rect = new Rect(Screen.width / 2 - 200, 50, 400, 50);
            // The 400-wide box is centred: a 1920-wide screen gives x = 760. For the shadow,
            // "<color=red>Oops</color>" becomes "<color=black>Oops</color>"; if the tags were
            // kept, the inner red tag would override the black.
            GUI.Label(new Rect(rect.x + 2, rect.y + 2, rect.width, rect.height), "<color=black>" + Regex.Replace(message, "<color=[^>]+>|</color>", "") + "</color>", messageStyle);
            GUI.Label(rect, message, messageStyle);
        }

        #endregion

        #region Messages and errors

        /// <summary>
        /// A new call replaces the text and restarts the timer, so only the latest message shows.
        /// </summary>
        internal static void SetMessage(string text, float seconds = 2f)
        {
            message = text;
            messageTimer = seconds;
        }

        internal static void HandleError(Exception e)
        {
            // The console gets the whole exception with its stack trace; the screen gets only its
            // message.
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
            // Inactive bodies are included, and so are child bodies such as a detached part, not
            // only the car's own body.
            foreach (var rb in Helpers.Find("CORRIS").GetComponentsInChildren<Rigidbody>(true))
            {
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }
        }
    }
}
