// Stand-in for the Unity engine (not Unity): resources read from a folder, by default Resources
// beside the running program; the environment variable UNITY_RESOURCES names another.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>A TextAsset for path.xml, .txt or .bytes in the resources folder, else null.</summary>
        public static Object Load(string path)
        {
            string folder = Environment.GetEnvironmentVariable("UNITY_RESOURCES")
                ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");
            foreach (string extension in new[] { ".xml", ".txt", ".bytes" })
            {
                string file = Path.Combine(folder, path + extension);
                if (File.Exists(file)) return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
            }
            return null;
        }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }
}
