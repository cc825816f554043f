/*
 * Tests RCPrefs end to end. Each test builds a TestWorld, lists pref sets in the server-info
 * resource, serves pref-set XML from the local host, requests a fetch and plays frames until it
 * ends, then checks PlayerPrefs, encrypted prefs, the log and the recorded events. TestWorld.Pref
 * takes a kind as its first number. Going by the assertions, kind 0 lands in PlayerPrefs, kind 1
 * in encrypted prefs, kind 2 becomes a message to the named game object, and kind 3 raises the
 * typed update event and, as Banner shows, is also stored encrypted.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using RemoteControlPrefs;
using UnityEngine;
using Xunit;

/// <summary>
/// Target of the kind-2 pref in LivePrefSet. The fetch finds the object named Receiver and calls
/// this private SetTitle with the pref's value.
/// </summary>
public class Receiver : MonoBehaviour
{
    public readonly List<string> Titles = new List<string>();

    void SetTitle(string title)
    {
        Titles.Add(title);
    }
}

public class FetchTests
{
    /// <summary>
    /// Holds one entry each of kinds 0 to 2 and three kind-3 entries, one per type, so a single
    /// fetch covers every path the first test checks.
    /// </summary>
    static readonly string LivePrefSet = TestWorld.PrefSet(
        TestWorld.Pref(0, "Lives", "5", "Int"),
        TestWorld.Pref(1, "Secret", "live secret", "String"),
        TestWorld.Pref(2, "SetTitle", "Live title", "String", "Receiver"),
        TestWorld.Pref(3, "Level", "2", "Int"),
        TestWorld.Pref(3, "Gravity", "9.5", "Float"),
        TestWorld.Pref(3, "Banner", "live banner", "String"));

    [Fact]
    public void FetchByNameAppliesEveryKindAndDestroysTheFetcher()
    {
        using (TestWorld world = new TestWorld())
        {
            world.ServerInfo("Set");
            world.Serve("Set.xml", LivePrefSet);
            // This object must exist before the fetch, or the kind-2 message has no receiver.
            GameObject target = new GameObject { name = "Receiver" };
            Receiver receiver = target.AddComponent<Receiver>();

            RCPrefs.RequestRCPrefsFromServer("Set");
            world.PlayFrames();

            Assert.Equal(5, PlayerPrefs.GetInt("Lives"));
            // The kind-0 pref is also logged as the PlayerPrefs call it stands for.
            Assert.Contains("PlayerPrefs.SetInt( \"Lives\", 5);", world.Log);
            Assert.Equal("live secret", RCPrefs.GetEncryptedString("Secret"));
            Assert.Contains("Live title", receiver.Titles);
            Assert.Contains("Int Level 2", world.Events);
            Assert.Contains("Float Gravity 9.5", world.Events);
            Assert.Contains("String Banner live banner", world.Events);
            Assert.Equal("live banner", RCPrefs.GetEncryptedString("Banner"));
            // Exactly one completion event is expected for one fetch.
            Assert.Equal(new[] { "Completed Set True" }, world.Events.FindAll(e => e.StartsWith("Completed")));
            // The fetcher object created for the request is expected to be gone once the fetch
            // ends.
            Assert.Null(GameObject.Find("RCPrefsFetcher"));
            // Frames.scene is static, so the object is destroyed to keep it out of later tests.
            Object.Destroy(target);
        }
    }

    [Fact]
    public void FirstLaunchAppliesBundledCopyOnceThenLiveCopyWins()
    {
        using (TestWorld world = new TestWorld())
        {
            world.ServerInfo("Set");
            world.Serve("Set.xml", LivePrefSet);
            // The bundled copy gives Lives 3 and Level 1, against 5 and 2 in the live copy.
            world.Resource("PrefSets/Set", TestWorld.PrefSet(TestWorld.Pref(0, "Lives", "3", "Int"), TestWorld.Pref(3, "Level", "1", "Int")));

            RCPrefs.RequestRCPrefsFromServer("Set", true);
            world.PlayFrames();

            // The expected order is the bundled Level 1 event, then the completion, then the live
            // Level 2 event.
            Assert.Equal(new[] { "Int Level 1", "Completed Set True", "Int Level 2" }, world.Events.GetRange(0, 3));
            // The first launch writes RCPrefsInitialized_Set = 1. That mark is why the second
            // request below skips the bundled copy.
            Assert.Equal(1, PlayerPrefs.GetInt("RCPrefsInitialized_Set"));
            // The live value 5 has replaced the bundled 3.
            Assert.Equal(5, PlayerPrefs.GetInt("Lives"));

            world.Events.Clear();
            RCPrefs.RequestRCPrefsFromServer("Set", true);
            world.PlayFrames();

            Assert.DoesNotContain("Int Level 1", world.Events);
            Assert.Contains("Int Level 2", world.Events);
        }
    }

    [Fact]
    public void FirstLaunchKindSwitchKeepsThatKindOfBundledEntryOut()
    {
        using (TestWorld world = new TestWorld())
        {
            world.ServerInfo("Set");
            world.Serve("Set.xml", LivePrefSet);
            world.Resource("PrefSets/Set", TestWorld.PrefSet(TestWorld.Pref(0, "Bonus", "7", "Int"), TestWorld.Pref(3, "Level", "1", "Int")));

            // With these flags the bundled kind-0 entry Bonus is never stored, while the kind-3
            // Level still raises its event. The live set has no Bonus, so its absence can only
            // come from the bundled copy.
            RCPrefs.RequestRCPrefsFromServer("Set", true, false, true, true, true);
            world.PlayFrames();

            Assert.False(PlayerPrefs.HasKey("Bonus"));
            Assert.Contains("Int Level 1", world.Events);
        }
    }

    [Fact]
    public void EncryptedPrefSetIsDecryptedAndApplied()
    {
        using (TestWorld world = new TestWorld())
        {
            world.ServerInfo("Set");
            // The whole pref set is encrypted with RCPCipher's current password, and the fetch is
            // expected to decrypt it before applying it.
            world.Serve("Set.xml", RCPCipher.Encrypt("<RCPRoot><PrefSet>" + TestWorld.Pref(0, "Lives", "9", "Int") + "</PrefSet></RCPRoot>"));

            RCPrefs.RequestRCPrefsFromServer("Set");
            world.PlayFrames();

            Assert.Equal(9, PlayerPrefs.GetInt("Lives"));
            Assert.Contains("Completed Set True", world.Events);
        }
    }

    [Fact]
    public void FetcherComponentFetchesFromStartAndByURL()
    {
        using (TestWorld world = new TestWorld())
        {
            world.ServerInfo("Set");
            world.Serve("Set.xml", LivePrefSet);
            world.Serve("Other.xml", TestWorld.PrefSet(TestWorld.Pref(0, "Bonus", "11", "Int")));
            GameObject gameObject = new GameObject();
            // AddComponent calls Awake now and Start on the first frame. So PrefSetName, set on
            // the next line, is already in place when Start fetches.
            RCPrefsFetcher fetcher = gameObject.AddComponent<RCPrefsFetcher>();
            fetcher.PrefSetName = "Set";

            world.PlayFrames();
            Assert.Equal(5, PlayerPrefs.GetInt("Lives"));
            Assert.Equal(new[] { "Completed Set True" }, world.Events.FindAll(e => e.StartsWith("Completed")));

            // Fetches straight from a URL, bypassing the server-info lookup.
            fetcher.FetchPrefSetByURL(world.Url + "Other.xml", false);
            world.PlayFrames();
            Assert.Equal(11, PlayerPrefs.GetInt("Bonus"));
            Object.Destroy(gameObject);
        }
    }

    [Fact]
    public void UnknownPrefSetNameFetchesNothingAndWarns()
    {
        using (TestWorld world = new TestWorld())
        {
            world.ServerInfo("Set");

            RCPrefs.RequestRCPrefsFromServer("Unknown");
            world.PlayFrames();

            // An unknown name gives no completion event at all, only the warning.
            Assert.Empty(world.Events);
            Assert.Contains("Warning: GameObject: RCPrefsFetcher - Can't Find The URL for Pref Set: Unknown", world.Log);
            // The fetcher stays in the scene in this case, so the test removes it.
            Object.Destroy(GameObject.Find("RCPrefsFetcher"));
        }
    }

    [Fact]
    public void MalformedBundledCopyIsReportedAndTheLiveCopyStillApplies()
    {
        using (TestWorld world = new TestWorld())
        {
            world.ServerInfo("Set");
            world.Serve("Set.xml", LivePrefSet);
            // The bundled copy is cut off after the opening tags and cannot be parsed.
            world.Resource("PrefSets/Set", "<?xml version=\"1.0\"?><RCPRoot><PrefSet>");

            RCPrefs.RequestRCPrefsFromServer("Set", true);
            world.PlayFrames();

            // The broken bundled copy reports failure first, then the live fetch reports success.
            Assert.Equal(new[] { "Completed Set False", "Completed Set True" }, world.Events.FindAll(e => e.StartsWith("Completed")));
            Assert.Equal(5, PlayerPrefs.GetInt("Lives"));
            // No first-launch mark is written when the bundled copy fails.
            Assert.False(PlayerPrefs.HasKey("RCPrefsInitialized_Set"));
            Assert.Null(GameObject.Find("RCPrefsFetcher"));
        }
    }

    [Theory]
    [InlineData("missing")]
    [InlineData("empty")]
    [InlineData("other password")]
    public void FailedFetchReportsCompletionFalse(string failure)
    {
        using (TestWorld world = new TestWorld())
        {
            world.ServerInfo("Set");
            // In the "missing" case nothing is served, so the host answers 404. In the "empty"
            // case it answers with an empty body.
            if (failure == "empty") world.Serve("Set.xml", "");
            // The set is encrypted with a password that RCPCipher is not using, so it cannot be
            // decrypted.
            if (failure == "other password") world.Serve("Set.xml", RCPCipher.EncryptString("<RCPRoot/>", "other password"));

            RCPrefs.RequestRCPrefsFromServer("Set");
            world.PlayFrames();

            Assert.Contains("Completed Set False", world.Events);
            Assert.DoesNotContain("Completed Set True", world.Events);
            Assert.Null(GameObject.Find("RCPrefsFetcher"));
        }
    }

    [Fact]
    public void FloatValuesAreReadTheSameUnderACommaCulture()
    {
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        // Under de-DE the comma is the decimal separator, so culture-bound parsing of "1.5" would
        // not give 1.5. The original culture is restored in the finally block so that later tests
        // keep it.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            using (TestWorld world = new TestWorld())
            {
                world.ServerInfo("Set");
                // Both a kind-0 float and a kind-3 float are checked, since they are stored in
                // different ways.
                world.Serve("Set.xml", TestWorld.PrefSet(TestWorld.Pref(0, "Speed", "1.5", "Float"), TestWorld.Pref(3, "Gravity", "1.5", "Float")));

                RCPrefs.RequestRCPrefsFromServer("Set");
                world.PlayFrames();

                Assert.Equal(1.5f, PlayerPrefs.GetFloat("Speed"));
                Assert.Contains("Float Gravity 1.5", world.Events);
            }
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }
}
