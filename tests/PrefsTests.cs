/*
 * Unit tests for encrypted prefs, RCPCipher, the server-info lookups and SpriteMirror. Tests that
 * touch prefs, resources or the cipher password run inside a TestWorld, whose Dispose deletes the
 * keys used here and reloads the password. The cipher round-trip test and the sprite test run
 * without one.
 */
using RemoteControlPrefs;
using UnityEngine;
using Xunit;

public class EncryptedPrefsTests
{
    [Fact]
    public void EncryptedPrefsRoundTripAndAreStoredEncrypted()
    {
        using (new TestWorld())
        {
            RCPrefs.SetEncryptedInt("Lives", 42);
            RCPrefs.SetEncryptedFloat("Speed", 2.5f);
            RCPrefs.SetEncryptedString("Code", "open sesame");

            Assert.Equal(42, RCPrefs.GetEncryptedInt("Lives"));
            Assert.Equal(2.5f, RCPrefs.GetEncryptedFloat("Speed"));
            Assert.Equal("open sesame", RCPrefs.GetEncryptedString("Code"));
            // Encrypted prefs are not stored under their plain key. They are stored under the key
            // GetKeyFromLookUp gives, and the stored string differs from the value.
            Assert.False(PlayerPrefs.HasKey("Code"));
            string storedKey = RCPrefsUtils.GetKeyFromLookUp("Code");
            Assert.True(PlayerPrefs.HasKey(storedKey));
            Assert.NotEqual("open sesame", PlayerPrefs.GetString(storedKey));
        }
    }

    [Fact]
    public void MissingKeyGivesDefaultAndDeleteRemovesKey()
    {
        using (new TestWorld())
        {
            // A missing key returns the default passed in; without a default, as the last
            // assertion shows, it returns 0.
            Assert.Equal(7, RCPrefs.GetEncryptedInt("Lives", 7));
            Assert.Equal("none", RCPrefs.GetEncryptedString("Code", "none"));
            Assert.False(RCPrefs.HasEncryptedKey("Lives"));

            RCPrefs.SetEncryptedInt("Lives", 1);
            Assert.True(RCPrefs.HasEncryptedKey("Lives"));
            // After deletion, HasEncryptedKey turns false and the getter falls back to its
            // default.
            RCPrefs.DeleteEncryptedKey("Lives");
            Assert.False(RCPrefs.HasEncryptedKey("Lives"));
            Assert.Equal(0, RCPrefs.GetEncryptedInt("Lives"));
        }
    }
}

public class CipherTests
{
    [Fact]
    public void EncryptDecryptRoundTripsLongTextWithSpaces()
    {
        // Thirty copies of a 24-character phrase give 720 characters, spaces included.
        string text = string.Concat(System.Linq.Enumerable.Repeat("a pref set with spaces, ", 30));
        string cipherText = RCPCipher.Encrypt(text);

        Assert.NotEqual(text, cipherText);
        Assert.Equal(text, RCPCipher.Decrypt(cipherText));
        // The wrong password gives null, not an exception.
        Assert.Null(RCPCipher.DecryptString(cipherText, "another password"));
        // IsEncryptedString tells this cipher text from plain text.
        Assert.True(RCPCipher.IsEncryptedString(cipherText));
        Assert.False(RCPCipher.IsEncryptedString("plain text"));
    }

    [Fact]
    public void PasswordResourceTakesEffectAfterReload()
    {
        using (TestWorld world = new TestWorld())
        {
            string before = RCPCipher.Encrypt("value");
            world.Resource("RCPrefsDataP", "*!RCPU!*test password\n");

            // EditorP reads the resource at once and returns the text after the marker, without
            // the line break.
            Assert.Equal("test password", RCPCipher.EditorP());
            // The password in use is cached, so writing the resource changes nothing until
            // ReloadP.
            Assert.Equal(before, RCPCipher.Encrypt("value"));
            RCPCipher.ReloadP();
            // After the reload, Encrypt matches an explicit EncryptString with the new password.
            Assert.Equal(RCPCipher.EncryptString("value", "test password"), RCPCipher.Encrypt("value"));
            Assert.NotEqual(before, RCPCipher.Encrypt("value"));
        }
    }
}

public class PrefSetListTests
{
    [Fact]
    public void ServerInfoListsPrefSetsAndLastEntryWins()
    {
        using (TestWorld world = new TestWorld())
        {
            // A is listed twice, with a different URL each time.
            world.Resource("RCPrefsServerInfo",
                "<RCPRoot><PrefSet><name>A</name><url>http://localhost/a1</url></PrefSet>"
                + "<PrefSet><name>B</name><url>http://localhost/b</url></PrefSet>"
                + "<PrefSet><name>A</name><url>http://localhost/a2</url></PrefSet></RCPRoot>");
            world.Resource("PrefSets/A", "<RCPRoot/>");

            // The lists keep duplicates in file order, while the name lookup takes the last match,
            // a2.
            Assert.Equal(new[] { "A", "B", "A" }, RCPrefsUtils.PrefSetNames());
            Assert.Equal(new[] { "http://localhost/a1", "http://localhost/b", "http://localhost/a2" }, RCPrefsUtils.PrefSetURLs());
            Assert.Equal("http://localhost/a2", RCPrefsUtils.PrefSetURLFromPrefSetName("A"));
            // An unknown name gives an empty string, not null.
            Assert.Equal("", RCPrefsUtils.PrefSetURLFromPrefSetName("C"));
            Assert.Equal("<RCPRoot/>", RCPrefsUtils.LoadLocalPrefs("A"));
            // B has no PrefSets/B resource, so its local copy is null.
            Assert.Null(RCPrefsUtils.LoadLocalPrefs("B"));
        }
    }

    [Fact]
    public void MissingServerInfoGivesEmptyResults()
    {
        using (new TestWorld())
        {
            // Without an RCPrefsServerInfo resource, both lists are empty and the lookup gives an
            // empty string.
            Assert.Empty(RCPrefsUtils.PrefSetNames());
            Assert.Empty(RCPrefsUtils.PrefSetURLs());
            Assert.Equal("", RCPrefsUtils.PrefSetURLFromPrefSetName("A"));
        }
    }
}

public class SpriteMirrorTests
{
    [Fact]
    public void ChangedPixelRectangleIsNoticedAndInvalidatesUVs()
    {
        GameObject gameObject = new GameObject();
        ManualSprite sprite = gameObject.AddComponent<ManualSprite>();
        SpriteMirror mirror = new SpriteMirror();

        // The flag is set so that DidChange's reset of it can be seen.
        sprite.uvsInitialized = true;
        mirror.Mirror(sprite);
        // A sprite that has just been mirrored reads as unchanged.
        Assert.False(mirror.DidChange(sprite));
        sprite.lowerLeftPixel = new Vector2 { x = 4f, y = 8f };
        Assert.True(mirror.DidChange(sprite));
        // DidChange clears uvsInitialized as a side effect of noticing the change.
        Assert.False(sprite.uvsInitialized);

        // Mirroring again takes the new corner into the cache, so the next DidChange sees only the
        // size change.
        mirror.Mirror(sprite);
        sprite.uvsInitialized = true;
        sprite.pixelDimensions = new Vector2 { x = 32f, y = 32f };
        Assert.True(mirror.DidChange(sprite));
        Assert.False(sprite.uvsInitialized);
        // The scene list is static, so the object is removed to keep it out of later tests.
        Object.Destroy(gameObject);
    }
}
