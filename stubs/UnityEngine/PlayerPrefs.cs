// Stand-in for the Unity engine (not Unity): typed prefs that Save() writes to PlayerPrefs.dat
// beside the running program, and that the next run reads back.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        static string FilePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlayerPrefs.dat"); }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (!File.Exists(FilePath)) return values;
                using (BinaryReader reader = new BinaryReader(File.OpenRead(FilePath)))
                {
                    while (reader.BaseStream.Position < reader.BaseStream.Length)
                    {
                        string key = reader.ReadString();
                        switch (reader.ReadChar())
                        {
                            case 'i': values[key] = reader.ReadInt32(); break;
                            case 'f': values[key] = reader.ReadSingle(); break;
                            default: values[key] = reader.ReadString(); break;
                        }
                    }
                }
                return values;
            }
        }

        static T Get<T>(string key, T missing)
        {
            object value;
            if (Values.TryGetValue(key, out value) && value is T) return (T)value;
            return missing;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
        }

        public static int GetInt(string key)
        {
            return Get(key, 0);
        }

        public static void SetFloat(string key, float value)
        {
            Values[key] = value;
        }

        public static float GetFloat(string key)
        {
            return Get(key, 0f);
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
        }

        public static string GetString(string key)
        {
            return Get(key, string.Empty);
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
        }

        /// <summary>
        /// Only this call writes the file in this stub; Unity also writes prefs to disk when the
        /// application quits.
        /// </summary>
        public static void Save()
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(FilePath)))
            {
                foreach (KeyValuePair<string, object> pref in Values)
                {
                    writer.Write(pref.Key);
                    if (pref.Value is int)
                    {
                        writer.Write('i');
                        writer.Write((int)pref.Value);
                    }
                    else if (pref.Value is float)
                    {
                        writer.Write('f');
                        writer.Write((float)pref.Value);
                    }
                    else
                    {
                        writer.Write('s');
                        writer.Write((string)pref.Value);
                    }
                }
            }
        }
    }
}
