// Stand-in for the MSCLoader mod loader's API: Mod, Game, Setup, Settings and Keybind
// (registered per mod, read back by the host), SaveLoad (JSON files through Newtonsoft.Json in the
// mod's folder), ModConsole (standard output) and ModLoader.GetModSettingsFolder.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace MSCLoader
{
    public enum Game { MyWinterCar }

    /// <summary>
    /// Only five setup functions exist in this stub, while MSCLoader also has others, such as
    /// PostLoad and FixedUpdate.
    /// </summary>
    public enum Setup { Update, OnGUI, ModSettings, OnSave, OnLoad }

    public abstract class Mod
    {
        public abstract string ID { get; }
        public abstract string Name { get; }
        public abstract string Author { get; }
        public abstract string Version { get; }
        public virtual Game SupportedGames => Game.MyWinterCar;

        internal readonly Dictionary<Setup, Action> functions = new Dictionary<Setup, Action>();

        public virtual void ModSetup() { }

        public void SetupFunction(Setup function, Action action) => functions[function] = action;

        internal void Run(Setup function)
        {
            if (functions.TryGetValue(function, out var action)) action();
        }

        public static UnityEngine.Object Instantiate(UnityEngine.Object original, Vector3 position, Quaternion rotation) => UnityEngine.Object.Instantiate(original, position, rotation);
        public static void Destroy(UnityEngine.Object obj) => UnityEngine.Object.Destroy(obj);
    }

    public class SettingsSlider
    {
        internal string id;
        internal float value;
        public float GetValue() => value;
    }

    public class SettingsKeybind
    {
        internal KeyCode key;
        public bool GetKeybind() => Input.GetKey(key);
        public bool GetKeybindDown() => Input.GetKeyDown(key);
    }

    public static class Settings
    {
        internal static readonly List<SettingsSlider> sliders = new List<SettingsSlider>();

        /// <summary>
        /// Does nothing in this stub, while MSCLoader adds a header to the mod's settings page.
        /// </summary>
        public static void AddHeader(string text) { }

        /// <summary>
        /// The name is ignored, and minValue and maxValue neither show nor bound anything here,
        /// unlike MSCLoader, whose slider shows the name and is bounded by that range.
        /// </summary>
        public static SettingsSlider AddSlider(string settingID, string name, float minValue, float maxValue, float value)
        {
            var slider = new SettingsSlider { id = settingID, value = value };
            sliders.Add(slider);
            return slider;
        }
    }

    public static class Keybind
    {
        internal static readonly List<(string id, SettingsKeybind bind)> keybinds = new List<(string, SettingsKeybind)>();

        public static void AddHeader(string text) { }

        public static SettingsKeybind Add(string id, string name, KeyCode key)
        {
            var bind = new SettingsKeybind { key = key };
            keybinds.Add((id, bind));
            return bind;
        }
    }

    public static class ModLoader
    {
        public static string GetModSettingsFolder(Mod mod) => Directory.CreateDirectory(Path.Combine(Host.DataFolder, mod.ID)).FullName;
    }

    public static class SaveLoad
    {
        public static void SerializeSaveFile<T>(Mod mod, T saveData, string fileName) =>
            File.WriteAllText(Path.Combine(ModLoader.GetModSettingsFolder(mod), fileName), JsonConvert.SerializeObject(saveData, Formatting.Indented));

        public static T DeserializeSaveFile<T>(Mod mod, string fileName) where T : new()
        {
            var path = Path.Combine(ModLoader.GetModSettingsFolder(mod), fileName);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : default;
        }
    }

    public static class ModConsole
    {
        public static void Print(string text) => Console.WriteLine(text);
        public static void Error(string text) => Console.WriteLine("Error: " + text);
    }
}
