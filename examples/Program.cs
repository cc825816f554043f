// Does Unity's part for the game's scripts: creates the game objects that the pref set's messages
// name, listens to RCPrefs' events, requests the pref set and plays frames until it is applied.
using System;
using UnityEngine;

/// <summary>
/// HUD's private methods are reached only by name, through SendMessage on the game object named
/// HUD. As FetchTests shows, a kind-2 pref whose game-object field names the object calls the
/// method that its key names, passing the pref's value.
/// </summary>
public class HUD : MonoBehaviour
{
    void SetTitle(string title)
    {
        Console.WriteLine("HUD.SetTitle(\"" + title + "\")");
    }

    void SetSpeed(float speed)
    {
        Console.WriteLine("HUD.SetSpeed(" + speed + ")");
    }
}

public static class Program
{
    public static int Main(string[] args)
    {
        // With no argument, the pref set named GameSettings is requested.
        string prefSetName = args.Length > 0 ? args[0] : "GameSettings";
        // The object must exist, named HUD, before the request, because GameObject.Find matches
        // objects in the scene by name.
        new GameObject { name = "HUD" }.AddComponent<HUD>();
        // The handlers are subscribed before the request so that no event raised during the fetch
        // is missed.
        RCPrefs.PrefSetFetchCompleted += (name, success) => Console.WriteLine("PrefSetFetchCompleted(" + name + ", " + success + ")");
        RCPrefs.IntValueUpdated += (name, value) => Console.WriteLine("IntValueUpdated(" + name + ", " + value + ")");
        RCPrefs.FloatValueUpdated += (name, value) => Console.WriteLine("FloatValueUpdated(" + name + ", " + value + ")");
        RCPrefs.StringValueUpdated += (name, value) => Console.WriteLine("StringValueUpdated(" + name + ", \"" + value + "\")");

        // Passing true makes a first launch apply the bundled copy under PrefSets/<name> once, as
        // FetchTests shows.
        RCPrefs.RequestRCPrefsFromServer(prefSetName, true);
        // When Play returns false, the reads below may show values from before the fetch.
        if (!Frames.Play(30f)) Console.WriteLine("Frames still running after 30 s");

        // A missing key reads as 0, 0 or an empty string.
        Console.WriteLine("PlayerPrefs: Lives = " + PlayerPrefs.GetInt("Lives") + ", MusicVolume = " + PlayerPrefs.GetFloat("MusicVolume")
            + ", Greeting = \"" + PlayerPrefs.GetString("Greeting") + "\"");
        Console.WriteLine("Encrypted prefs: Coins = " + RCPrefs.GetEncryptedInt("Coins") + ", DropRate = " + RCPrefs.GetEncryptedFloat("DropRate")
            + ", PromoCode = \"" + RCPrefs.GetEncryptedString("PromoCode") + "\", Banner = \"" + RCPrefs.GetEncryptedString("Banner") + "\"");

        ManualSprite sprite = new GameObject { name = "Sprite" }.AddComponent<ManualSprite>();
        // The flag is set first so that the reset caused by the change below can be seen.
        sprite.uvsInitialized = true;
        SpriteMirror mirror = new SpriteMirror();
        mirror.Mirror(sprite);
        Console.WriteLine("Sprite mirrored: DidChange = " + mirror.DidChange(sprite));
        // Changing the corner from (0,0) to (16,32) makes DidChange true and clears
        // uvsInitialized, as SpriteMirrorTests expects.
        sprite.lowerLeftPixel = new Vector2 { x = 16f, y = 32f };
        Console.WriteLine("Sprite moved: DidChange = " + mirror.DidChange(sprite) + ", uvsInitialized = " + sprite.uvsInitialized);
        return 0;
    }
}
