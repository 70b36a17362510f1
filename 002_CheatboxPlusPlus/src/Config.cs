/*
 * Persists mod data as JSON files in the mod's settings folder, one file per name. Values are
 * written with Json.NET using a converter that stores Unity vectors as plain x, y, z objects, and
 * read back with matching settings. TryLoad reads a file and falls back to a default. AutoSave is
 * meant to be called repeatedly and rewrites a file only when the value's serialized text differs
 * from the file's text.
 */
using MSCLoader;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace CheatboxPlusPlus
{
    internal static class Config
    {
        private static string Folder => ModLoader.GetModSettingsFolder(Cpp.instance);

        /// <summary>
        /// Both settings objects are built once here. The write side embeds a type name in every
        /// object so that the read side can restore concrete classes.
        /// </summary>
        static Config()
        {
            settings = new JsonSerializerSettings();
            settings.Formatting = Formatting.Indented;
            settings.Converters = new List<JsonConverter>(1) { new Vector3Converter() };
            // Null members are left out of the written file.
            settings.NullValueHandling = NullValueHandling.Ignore;
            settings.TypeNameHandling = TypeNameHandling.Objects;

            readSettings = new JsonSerializerSettings();
            readSettings.Converters = new List<JsonConverter>(1) { new Vector3Converter() };
            readSettings.NullValueHandling = NullValueHandling.Ignore;
            // Reading takes the type names written in the file where they are, so a list of
            // interfaces (a tune's configs) reads back as its classes.
            readSettings.TypeNameHandling = TypeNameHandling.Auto;
        }

        //
        // Config file IO
        //
        #region Config File IO

        private static string GetFileName(string name) => Path.Combine(ModLoader.GetModSettingsFolder(Cpp.instance), name + ".json");

        /// <summary>
        /// A missing file or an exception while reading gives false with defaultValue. The
        /// exception is passed to Cpp.HandleError instead of reaching the caller.
        /// </summary>
        public static bool TryLoad<T>(string name, out T result, T defaultValue = default(T))
        {
            try
            {
                var saved = GetSavedJson(name);
                if (saved != null)
                {
                    result = ReadJson<T>(saved);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Cpp.HandleError(ex);
            }
            result = defaultValue;
            return false;
        }

        public static string GetSavedJson(string name)
        {
            var filename = GetFileName(name);
            return File.Exists(filename) ? File.ReadAllText(filename) : null;
        }

        #endregion

        //
        // Serialization
        //
        #region Serialization

        private static JsonSerializerSettings settings;

        private static JsonSerializerSettings readSettings;

        /// <summary>
        /// Vector3 is written through the Vec3 helper, so only its x, y and z fields appear in the
        /// JSON.
        /// </summary>
        private class Vector3Converter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => objectType == typeof(Vector3) || objectType == typeof(Vector3?);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var v = serializer.Deserialize<Vec3>(reader);
                return new Vector3(v.x, v.y, v.z);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                serializer.Serialize(writer, new Vec3((Vector3)value));
            }

            private class Vec3
            {
                public float x, y, z;
                public Vec3(Vector3 v)
                {
                    x = v.x;
                    y = v.y;
                    z = v.z;
                }
            }
        }

        /// <summary>
        /// Overwrites any existing file with the same name.
        /// </summary>
        public static void Save<T>(string name, T value) => File.WriteAllText(GetFileName(name), GetJson(value));

        public static string GetJson<T>(T value) => JsonConvert.SerializeObject(value, settings);

        public static T ReadJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, readSettings);

        #endregion

        //
        // Auto saving
        //
        #region AutoSaving

        public static bool HasChanged<T>(string name, T value) => GetSavedJson(name) != GetJson(value);

        /// <summary>
        /// The timing check lets the comparison run only in the first 0.05 s of each half second.
        /// At 10.52 s the remainder is 0.02, so it proceeds; at 10.30 s the remainder is 0.30, so
        /// it returns. A missing file always counts as changed, because null never equals the
        /// serialized text. The changed flag is only ever set here, never cleared.
        /// </summary>
        public static void AutoSave<T>(string name, T value, ref bool changed)
        {
            if (Time.realtimeSinceStartup % 0.5f > 0.05f)
                return;

            if (HasChanged(name, value))
            {
                Save(name, value);
                changed = true;
            }
        }

        #endregion
    }
}
