/*
 * Static front end for remote prefs. A server fetch is started by creating a GameObject and
 * configuring an RCPrefsFetcher component on it. The encrypted helpers map each key through the
 * RCPrefsUtils lookup and store RCPCipher-encrypted text in PlayerPrefs. The Report methods raise
 * the static events, so subscribers are shared by every fetch.
 */
using UnityEngine;
using RemoteControlPrefs;

public class RCPrefs
{
    /// <summary>
    /// Raised through ReportPrefSetFetchCompleted; static, so handlers stay attached across every
    /// fetch until removed.
    /// </summary>
    public delegate void PrefSetFetchComplete(string prefSetName, bool fetchSuccess);
    public static event PrefSetFetchComplete PrefSetFetchCompleted;

    public delegate void UpdatedInt(string prefName, int value);
    public static event UpdatedInt IntValueUpdated;

    public delegate void UpdatedFloat(string prefName, float value);
    public static event UpdatedFloat FloatValueUpdated;

    public delegate void UpdatedString(string prefName, string value);
    public static event UpdatedString StringValueUpdated;

    public static void RequestRCPrefsFromServer(string prefSetName)
    {
        RequestRCPrefsFromServer(prefSetName, false);

    }

    public static void RequestRCPrefsFromServer(string prefSetName, bool initPrefValuesOnFirstLaunch)
    {
        // The single flag is fanned out, so first-launch init turns all four processing paths on
        // or off together.
        RequestRCPrefsFromServer(prefSetName, initPrefValuesOnFirstLaunch, initPrefValuesOnFirstLaunch, initPrefValuesOnFirstLaunch, initPrefValuesOnFirstLaunch, initPrefValuesOnFirstLaunch);
    }

    public static void RequestRCPrefsFromServer(string prefSetName, bool initPrefValuesOnFirstLaunch, bool firstLaunchProcessPlayerPrefs, bool firstLaunchProcessEncyrptedPrefs, bool firstLaunchProcessSendMessage, bool firstLaunchProcessCSharp)
    {
        // Each call builds its own GameObject, so two calls run two independent fetchers.
        GameObject coreObject = new GameObject();
        coreObject.name = "RCPrefsFetcher";

        RCPrefsFetcher fetcher = coreObject.AddComponent<RCPrefsFetcher>();
        if (fetcher != null)
        {
            fetcher.PrefSetName = prefSetName;
            // The fetcher is marked to remove itself once its fetch ends, so the caller keeps no
            // reference to clean up.
            fetcher.DestroyAfterFetch = true;
            fetcher.FirstLaunchInit = initPrefValuesOnFirstLaunch;
            fetcher.FirstLaunchProcessPlayerPrefs = firstLaunchProcessPlayerPrefs;
            fetcher.FirstLaunchProcessEncryptedPrefs = firstLaunchProcessEncyrptedPrefs;
            fetcher.FirstLaunchProcessSendMessage = firstLaunchProcessSendMessage;
            fetcher.FirstLaunchProcessCSharp = firstLaunchProcessCSharp;
        }
    }

    #region Encrypted Saving
    /// <summary>
    /// Ints are stored as encrypted text under the looked-up key, so plain PlayerPrefs.GetInt
    /// cannot read them back.
    /// </summary>
    public static void SetEncryptedInt(string key, int value)
    {
        string encryptedKey = RCPrefsUtils.GetKeyFromLookUp(key);
        string encryptedValue = RCPCipher.Encrypt(value.ToString());
        PlayerPrefs.SetString(encryptedKey, encryptedValue);
    }

    public static int GetEncryptedInt(string key)
    {
        return GetEncryptedInt(key, 0);
    }

    public static int GetEncryptedInt(string key, int defaultValue)
    {
        string encryptedKey = RCPrefsUtils.GetKeyFromLookUp(key);
        string encryptedValue = PlayerPrefs.GetString(encryptedKey);
        // PlayerPrefs.GetString yields an empty string for an absent key, so a never-saved key
        // returns the default without decrypting.
        if (string.IsNullOrEmpty(encryptedValue)) return defaultValue;
        // Decrypt returns null if the stored text is not base64 or was encrypted under another
        // password. TryParse then fails, so such a value also falls back to the default.
        string actualValue = RCPCipher.Decrypt(encryptedValue);
        int value = 0;
        if (int.TryParse(actualValue, out value)) return value;
        return defaultValue;
    }

    public static void SetEncryptedFloat(string key, float value)
    {
        string encryptedKey = RCPrefsUtils.GetKeyFromLookUp(key);
        string encryptedValue = RCPCipher.Encrypt(value.ToString());
        PlayerPrefs.SetString(encryptedKey, encryptedValue);
    }

    public static float GetEncryptedFloat(string key)
    {
        return GetEncryptedFloat(key, 0.0f);
    }

    /// <summary>
    /// Same path as GetEncryptedInt. For example, a stored "2.5" decrypts and parses to 2.5f, while
    /// text that is not a number yields defaultValue.
    /// </summary>
    public static float GetEncryptedFloat(string key, float defaultValue)
    {
        string encryptedKey = RCPrefsUtils.GetKeyFromLookUp(key);
        string encryptedValue = PlayerPrefs.GetString(encryptedKey);
        if (string.IsNullOrEmpty(encryptedValue)) return defaultValue;
        string actualValue = RCPCipher.Decrypt(encryptedValue);
        float value = 0.0f;
        if (float.TryParse(actualValue, out value)) return value;
        return defaultValue;
    }

    public static void SetEncryptedString(string key, string value)
    {
        string encryptedKey = RCPrefsUtils.GetKeyFromLookUp(key);
        string encryptedValue = RCPCipher.Encrypt(value);
        PlayerPrefs.SetString(encryptedKey, encryptedValue);
    }

    public static string GetEncryptedString(string key)
    {
        return GetEncryptedString(key, string.Empty);
    }

    public static string GetEncryptedString(string key, string defaultValue)
    {
        string encryptedKey = RCPrefsUtils.GetKeyFromLookUp(key);
        string encryptedValue = PlayerPrefs.GetString(encryptedKey);
        if (string.IsNullOrEmpty(encryptedValue)) return defaultValue;
        // Unlike the int and float getters, a failed decrypt is returned as null here, not as
        // defaultValue.
        return RCPCipher.Decrypt(encryptedValue);
    }

    public static void DeleteEncryptedKey(string key)
    {
        // The storage key is resolved before the lookup entry is removed, because resolving it
        // afterwards may not give the key the value was saved under.
        string encryptedKey = RCPrefsUtils.GetKeyFromLookUp(key);
        RCPrefsUtils.RemoveKeyFromLookUp(key);
        PlayerPrefs.DeleteKey(encryptedKey);
    }

    public static bool HasEncryptedKey(string key)
    {
        string encryptedKey = RCPrefsUtils.GetKeyFromLookUp(key);
        // Only tests presence; a value that no longer decrypts still counts as present.
        if (PlayerPrefs.HasKey(encryptedKey)) return true;
        return false;
    }
    #endregion

    public static void ReportPrefSetFetchCompleted(string prefSetName, bool fetchSuccess)
    {
        // The null check avoids a NullReferenceException when no handler is subscribed.
        if (PrefSetFetchCompleted != null)
        {
            PrefSetFetchCompleted(prefSetName, fetchSuccess);
        }
    }

    public static void ReportIntValueUpdated(string prefName, int value)
    {
        if (IntValueUpdated != null)
        {
            IntValueUpdated(prefName, value);
        }
    }

    public static void ReportFloatValueUpdated(string prefName, float value)
    {
        if (FloatValueUpdated != null)
        {
            FloatValueUpdated(prefName, value);
        }
    }

    public static void ReportStringValueUpdated(string prefName, string value)
    {
        if (StringValueUpdated != null)
        {
            StringValueUpdated(prefName, value);
        }
    }
}
