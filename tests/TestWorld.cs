/*
 * Gives each test its own world: a temporary resources folder named by UNITY_RESOURCES, an
 * HttpListener on a free loopback port that answers files registered with Serve, the console
 * redirected into a log, and handlers that turn RCPrefs' four events into strings in Events. Tests
 * fill the folder with Resource or ServerInfo, register bodies with Serve, then call PlayFrames.
 * Dispose unhooks all of this and deletes the keys in UsedKeys from plain and encrypted prefs
 * before saving, so no value carries over to a later test or run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RemoteControlPrefs;
using UnityEngine;
using Xunit;

// The engine's state is static: the test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test's resources folder, a pref-set host on 127.0.0.1, the log and RCPrefs' events.
/// Dispose clears what the test set.
/// </summary>
public class TestWorld : IDisposable
{
    /// <summary>
    /// Every pref key the tests write. A test that writes a new key must add it here, or its value
    /// survives in PlayerPrefs.dat.
    /// </summary>
    static readonly string[] UsedKeys = { "Lives", "Speed", "Code", "Secret", "Bonus", "Level", "Gravity", "Banner", "RCPrefsInitialized_Set" };

    /// <summary>
    /// The GUID makes each world's folder unique.
    /// </summary>
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "rcprefs-test-" + Guid.NewGuid());
    public readonly string Url;
    public readonly List<string> Events = new List<string>();
    readonly Dictionary<string, string> served = new Dictionary<string, string>();
    readonly HttpListener listener = new HttpListener();
    readonly StringWriter log = new StringWriter();
    /// <summary>
    /// The console as it was at construction, which Dispose restores.
    /// </summary>
    readonly TextWriter console = Console.Out;

    public TestWorld()
    {
        Directory.CreateDirectory(Path.Combine(Folder, "PrefSets"));
        Environment.SetEnvironmentVariable("UNITY_RESOURCES", Folder);
        // From here until Dispose, Log captures everything written to the console, including Debug
        // output.
        Console.SetOut(log);
        RCPrefs.PrefSetFetchCompleted += Completed;
        RCPrefs.IntValueUpdated += IntUpdated;
        RCPrefs.FloatValueUpdated += FloatUpdated;
        RCPrefs.StringValueUpdated += StringUpdated;

        // Port 0 lets the system pick a free port. The probe is stopped so that HttpListener can
        // bind that same port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        listener.Prefixes.Add(Url);
        listener.Start();
        // It is a background thread so that the process can exit while it waits in GetContext.
        new Thread(Answer) { IsBackground = true }.Start();
    }

    public string Log
    {
        get { return log.ToString(); }
    }

    public void Resource(string path, string text)
    {
        // Every resource is written with the .xml extension, which Resources.Load tries first. The
        // path may include a folder, as in PrefSets/Set.
        File.WriteAllText(Path.Combine(Folder, path + ".xml"), text);
    }

    /// <summary>Names each pref set in RCPrefsServerInfo, at its file on the host.</summary>
    public void ServerInfo(params string[] names)
    {
        StringBuilder xml = new StringBuilder("<RCPRoot>");
        foreach (string name in names)
            xml.Append("<PrefSet><name>" + name + "</name><url>" + Url + name + ".xml</url></PrefSet>");
        Resource("RCPrefsServerInfo", xml.Append("</RCPRoot>").ToString());
    }

    public void Serve(string file, string text)
    {
        // Locked because Answer reads served on its own thread.
        lock (served) served[file] = text;
    }

    public static string PrefSet(params string[] prefs)
    {
        return "<?xml version=\"1.0\"?><RCPRoot><PrefSet>" + string.Concat(prefs) + "</PrefSet></RCPRoot>";
    }

    public static string Pref(int kind, string key, string value, string type, string gameObject = "")
    {
        // The kind goes in A, the key in K, the value in V, the type in T and the game object in
        // G, which is empty unless given.
        return "<RCPref><A>" + kind + "</A><K>" + key + "</K><V>" + value + "</V><T>" + type + "</T><G>" + gameObject + "</G></RCPref>";
    }

    public void PlayFrames()
    {
        // A fetch still running after 20 s fails the test instead of hanging it.
        Assert.True(Frames.Play(20f), "frames still running");
    }

    void Answer()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            // Close in Dispose makes GetContext throw, which ends this thread.
            try { context = listener.GetContext(); }
            catch (Exception) { return; }
            string text;
            bool found;
            // The request path without its leading slash is the Serve key: /Set.xml gives Set.xml.
            // A file not registered gets 404.
            lock (served) found = served.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out text);
            if (found)
            {
                byte[] body = Encoding.UTF8.GetBytes(text);
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            context.Response.Close();
        }
    }

    void Completed(string name, bool success) { Events.Add("Completed " + name + " " + success); }
    void IntUpdated(string name, int value) { Events.Add("Int " + name + " " + value); }
    /// <summary>
    /// The invariant culture keeps the text as "9.5" even under de-DE, so assertions like "Float
    /// Gravity 9.5" match.
    /// </summary>
    void FloatUpdated(string name, float value) { Events.Add("Float " + name + " " + value.ToString(CultureInfo.InvariantCulture)); }
    void StringUpdated(string name, string value) { Events.Add("String " + name + " " + value); }

    public void Dispose()
    {
        listener.Close();
        RCPrefs.PrefSetFetchCompleted -= Completed;
        RCPrefs.IntValueUpdated -= IntUpdated;
        RCPrefs.FloatValueUpdated -= FloatUpdated;
        RCPrefs.StringValueUpdated -= StringUpdated;
        Console.SetOut(console);
        Environment.SetEnvironmentVariable("UNITY_RESOURCES", null);
        // The variable is cleared first, so the reload reads the password from the default folder.
        // A test's password resource then stops affecting later tests.
        RCPCipher.ReloadP();
        foreach (string key in UsedKeys)
        {
            PlayerPrefs.DeleteKey(key);
            RCPrefs.DeleteEncryptedKey(key);
        }
        // Writes the deletions to PlayerPrefs.dat so that later runs start without these keys.
        PlayerPrefs.Save();
        // Recursive, because the folder holds the PrefSets subfolder.
        Directory.Delete(Folder, true);
    }
}
