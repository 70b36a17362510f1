// Stand-in for the host side of MSCLoader and the game: loads mods as the loader does, runs
// frames, hands input, clicks and values in, and keeps the last OnGUI pass for reading.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MSCLoader
{
    public static class Host
    {
        public static string DataFolder { get; private set; }
        static readonly List<Mod> mods = new List<Mod>();

        /// <summary>Clears the scene, the mods and their settings; files go to dataFolder.</summary>
        public static void Reset(string dataFolder)
        {
            DataFolder = dataFolder;
            PlayerLoop.Reset();
            mods.Clear();
            Settings.sliders.Clear();
            Keybind.keybinds.Clear();
            HutongGames.PlayMaker.FsmVariables.GlobalVariables = new HutongGames.PlayMaker.FsmVariables();
        }

        /// <summary>Creates the mod, runs ModSetup, then its ModSettings and OnLoad functions.</summary>
        public static T Load<T>() where T : Mod, new()
        {
            var mod = new T();
            mods.Add(mod);
            mod.ModSetup();
            mod.Run(Setup.ModSettings);
            mod.Run(Setup.OnLoad);
            return mod;
        }

        public static void Frame() => PlayerLoop.Frame(() => Each(Setup.Update), () => Each(Setup.OnGUI));

        public static void Save() => Each(Setup.OnSave);

        static void Each(Setup function)
        {
            foreach (var mod in mods) mod.Run(function);
        }

        /// <summary>The key is held for the next frames, down on the first.</summary>
        public static void Press(KeyCode key, int frames = 1)
        {
            Input.held[key] = frames;
            Input.down.Add(key);
        }

        public static void Mouse(int button) => Input.mouseDown = button;

        public static void Axis(string name, float value, int frames = 1) => Input.axes[name] = (value, frames);

        /// <summary>The controls and labels of the last OnGUI pass, numbered from 1.</summary>
        public static IReadOnlyList<GuiControl> Controls => GUI.controls;

        public static void Click(int number) => GUI.pendingClick = number;

        /// <summary>A slider or text field takes the value in the next pass; a text field has focus then.</summary>
        public static void Set(int number, string value)
        {
            GUI.pendingSet = number;
            GUI.pendingValue = value;
            GUI.nextFocus = GUI.controls.ElementAtOrDefault(number - 1)?.name;
        }

        /// <summary>A scene object by name, inactive ones too.</summary>
        public static GameObject Find(string name) => GameObject.all.FirstOrDefault(g => g.InScene && g.name == name);

        /// <summary>Takes the object out of the scene, as a prefab that spawners copy.</summary>
        public static GameObject Prefab(GameObject obj)
        {
            obj.prefab = true;
            return obj;
        }

        public static bool Setting(string id, float value)
        {
            var slider = Settings.sliders.FirstOrDefault(s => s.id == id);
            if (slider != null) slider.value = value;
            return slider != null;
        }
    }
}
