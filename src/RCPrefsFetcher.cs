using UnityEngine;
using System.Collections;
using System.Xml;
using System.Globalization;
using RemoteControlPrefs;
/// <summary>
/// This component will fetch and process and preference file stored remoted on the web.  RCP lets you define a set of "Pref Sets", defining what updates can be made
/// where as a PrefSet is just a collection of PlayerPref updates to be grouped and made available as a unit.  You can
/// set a 1st Launch Remote URL that will only be fetched and processed the first time a PrefSet is ever fetched on
/// the current device.  This can be used to end-user caching for a PrefSet that needs frequent update.
/// </summary>

[System.Serializable]
public class RCPrefsFetcher : MonoBehaviour {
	//variables set by the user when applying to a GameObject.  These will be overridden if set via code
	[SerializeField]
	private FetchCallMethods _fetchMethod;
	[SerializeField]
	private ProcessingMode _currentProcessingMode;
	[SerializeField]
	private float _delay;
	[SerializeField]
	private bool _destroyAfterFetch;
	[SerializeField]
	private bool _firstLaunchInit;
	[SerializeField]
	private string _prefSetName = string.Empty;
	[SerializeField]
	private bool _firstLaunchProcessPlayerPrefs = true;
	[SerializeField]
	private bool _firstLaunchProcessEncryptedPrefs = true;
	[SerializeField]
	private bool _firstLaunchProcessSendMessage = true;
	[SerializeField]
	private bool _firstLaunchProcessCSharp = true;

	//getter/setter properties
	public string PrefSetName{
		get { return _prefSetName;	}
		set { _prefSetName = value; }
	}
	
	public bool DestroyAfterFetch{
		get { return _destroyAfterFetch; }
		set { _destroyAfterFetch = value; }
	}
	
	public float Delay{
		get { return _delay; }
		set { _delay = value; }
	}
	
	public FetchCallMethods FetchMethod
	{
		get { return _fetchMethod; }
		set { _fetchMethod = value; }
	}
	
	public bool FirstLaunchInit
	{
		get { return _firstLaunchInit; }
		set { _firstLaunchInit = value; }
	}
	
	public bool FirstLaunchProcessPlayerPrefs
	{
		get { return _firstLaunchProcessPlayerPrefs;  }
		set { _firstLaunchProcessPlayerPrefs = value; }
	}
	
	public bool FirstLaunchProcessEncryptedPrefs
	{
		get { return _firstLaunchProcessEncryptedPrefs; }
		set { _firstLaunchProcessEncryptedPrefs = value; }
	}
	
	public bool FirstLaunchProcessSendMessage
	{
		get { return _firstLaunchProcessSendMessage; }
		set { _firstLaunchProcessSendMessage = value; }
	}
	
	public bool FirstLaunchProcessCSharp
	{
		get { return _firstLaunchProcessCSharp; }
		set { _firstLaunchProcessCSharp = value;}
	}
	//enumerations to define RCPref concepts that can be exposed to Unity Designers
	public enum FetchCallMethods{
		Start 	= 0,
		Awake	= 1
	};
	
	public enum PreferenceType{ 
		Int 	= 0,
		Float 	= 1,
		String	= 2
	};	
	
	public enum ProcessingMode{
		Live 		= 0,	//Start fetching and processing the actual prefs from the server
		Test		= 1,
		FirstLaunch	= 2
	}
	
	//========================================================================
	//	MonoBehaviour Default Functions
	//========================================================================
	 
	void Awake ()
	{
		if( FetchMethod == FetchCallMethods.Awake )
			FetchPrefSetByName(_prefSetName, true);
	}
	
	void Start()
	{
		if(FetchMethod == FetchCallMethods.Start)
			FetchPrefSetByName(_prefSetName, true);
	}
	
	//========================================================================
	//	Public Functions
	//========================================================================
	
	/// <summary>
		///  Cause an immediate fetch and process of the PrefSet defined by PrefSetName, without waiting for Delay.
	/// </summary>
	public void FetchPrefSetNow()
	{
		FetchPrefSetByName(_prefSetName, false);
	}
	
	/// <summary>
	/// This lets you remotely fetch a PrefSet given the PrefSet's name.  This name will be looked up in the RCPrefsServerInfo
	/// resources file which stores the URL.  The URL refers to an XML file hosted somewhere on the web.  It won't be possible for
	/// this gameobjects PrefSetName to match names between different instances.  So this lets a single RCPrefsFetcher component refer
	/// to any PrefSet
	/// </summary>
	/// <param name="prefSetName">the name of the pref set you actually want to fetch</param>
	/// <param name="useDelay">whether or not to wait for Delay seconds before fetching</param>
	public void FetchPrefSetByName( string prefSetName, bool useDelay){
		string url = RCPrefsUtils.PrefSetURLFromPrefSetName(prefSetName);
		if(string.IsNullOrEmpty(url))
		{
			Debug.LogWarning("GameObject: " + gameObject.name + " - Can\'t Find The URL for Pref Set: " + prefSetName);
			return;
		}
		_prefSetName = prefSetName;
		FetchPrefSetByURL(url, useDelay);
	}
	/// <summary>
		///  Fetch an XML file located at the URL url
	/// </summary>
	/// <param name="url">Fully Qualified URL of a PrefSet Reference File</param>
	/// <param name="useDelay">True will wait for Delay seconds before fetching</param>
	public void FetchPrefSetByURL(string url, bool useDelay)
	{
		StartCoroutine(FetchAndProcessPrefSet( url, useDelay ) );
	}
	//========================================================================
	//	Private Functions
	//========================================================================
	
	IEnumerator FetchAndProcessPrefSet( string url, bool useDelay ) 
    {	
		string rawText = string.Empty;	
		// Every fetch starts in Live mode, so a FirstLaunch mode left over from an earlier run
		// never carries into this one.
		_currentProcessingMode = ProcessingMode.Live;
		
		//delayed load happens for Scene Timed cache loads, no need to delay if we're doing instant updated fetch (like player changing a setting)
		if(useDelay)
			yield return new WaitForSeconds(Delay);
		
		// On first launch the bundled copy is applied first. The mode is then reset to Live, so
		// the network fetch still runs afterward and overwrites the bundled values.
		if( PerformFirstLaunchInit(PrefSetName) ) {
			rawText = RCPrefsUtils.LoadLocalPrefs(PrefSetName);
			if(!string.IsNullOrEmpty(rawText)){
				// FirstLaunch mode turns on the per-kind FirstLaunchProcess filters in
				// ProcessPrefRouter, and it is what lets ProcessPrefSets write the initialized
				// flag.
				_currentProcessingMode = ProcessingMode.FirstLaunch;
				ProcessPrefSets(rawText, "LocalPrefFile");
			}
			_currentProcessingMode = ProcessingMode.Live;
		}
		
		if( _currentProcessingMode == ProcessingMode.Live )
		{
    		WWW www = new WWW(url);
			yield return www;
			// Every failure path reports an unsuccessful completion and honors DestroyAfterFetch,
			// so listeners always get exactly one completion report per network attempt.
			if( www.error !=null )
			{
				Debug.LogWarning("Canceling RCPref Fetch - " + www.error);
				RCPrefs.ReportPrefSetFetchCompleted(PrefSetName, false);
				CheckAndDestroy();
				yield break;
			}
			rawText = www.text;
			
			if(string.IsNullOrEmpty(rawText))
			{
				Debug.LogWarning("Prefs File is Empty at " + url);
				RCPrefs.ReportPrefSetFetchCompleted(PrefSetName, false);
				CheckAndDestroy();
				yield break;
			}
		}
		
		// When the live fetch succeeded, rawText here holds the downloaded text, not the local
		// copy.
		ProcessPrefSets(rawText, url);
		
		//Here we're letting PlayerPrefs flush to disk.  File IO is a heavy operation and its
		//good practice to flush it and let the game go back to running
		yield return new  WaitForSeconds(0.5f);
		PlayerPrefs.Save();
		yield return new WaitForSeconds(0.5f);
		
		CheckAndDestroy();
	}
	
	private void ProcessPrefSets(string rawText, string url){
		if(string.IsNullOrEmpty(rawText))
		{
			Debug.Log("PrefFile is Empty");
			return;
		}
		XmlDocument xDoc = new XmlDocument();
		xDoc.XmlResolver = null;
		
		// Only try to decrypt if we dont have the XML definition.  This means the prefset was readable in its raw format.
		if(!rawText.Contains("<?xml version="))
		{
			rawText = RemoteControlPrefs.RCPCipher.Decrypt(rawText);
		}
		
		// An empty result after decryption is treated as a decrypt failure and reported as
		// unsuccessful. No initialized flag is written in that case.
		if(string.IsNullOrEmpty(rawText))
		{
			if(_currentProcessingMode == ProcessingMode.Live)
				Debug.LogWarning("Unable to decrypt File at " + url + "\n. Check for corruption?");
			else
				Debug.LogWarning("Unable to decrypt local prefs file.  Check for corruption?");
			
			RCPrefs.ReportPrefSetFetchCompleted(PrefSetName, false);
			return;
		}
		
		// A malformed document is reported as unsuccessful, like a decrypt failure, and writes no
		// initialized flag.
		try {
			xDoc.LoadXml( rawText );
		}
		catch(XmlException e) {
			Debug.LogWarning("Unable to parse prefs file at " + url + " - " + e.Message);
			RCPrefs.ReportPrefSetFetchCompleted(PrefSetName, false);
			return;
		}
		
		// Only RCPref elements under RCPRoot/PrefSet are processed. Other elements are ignored.
		XmlNodeList nodeList = xDoc.SelectNodes( "RCPRoot/PrefSet/RCPref" );
		foreach( XmlNode node in nodeList )
		{
			ProcessPrefRouter( node );
		}
		
		RCPrefs.ReportPrefSetFetchCompleted(PrefSetName, true);

		// The flag is written only after a successful local apply, so a failed or empty bundled
		// copy will be retried on the next launch.
		if(_currentProcessingMode == ProcessingMode.FirstLaunch)
			PlayerPrefs.SetInt("RCPrefsInitialized_" + _prefSetName, 1);
	}
	
	
	/// <summary>
	/// Dispatches on child A: 0 is a plain pref, 1 an encrypted pref, 2 a SendMessage, 3 a change
	/// notification. Any other value is ignored. In FirstLaunch mode each kind can be switched off
	/// separately. A missing A, K, V, T or G child throws on InnerText.
	/// </summary>
	private void ProcessPrefRouter( XmlNode prefNode )
	{
		if(prefNode == null)
			return;
		
		string prefType = prefNode.SelectSingleNode("A").InnerText;
		
		switch(prefType)
		{
			case "0":
				if( _currentProcessingMode == ProcessingMode.FirstLaunch){
					if(_firstLaunchProcessPlayerPrefs)
						SaveAsPlayerPref( prefNode );
				}
				else
					SaveAsPlayerPref( prefNode );
			break;
			
			case "1":
				if( _currentProcessingMode == ProcessingMode.FirstLaunch){
					if(_firstLaunchProcessEncryptedPrefs)
						SaveAsEncryptedPlayerPref( prefNode );
				}
				else
					SaveAsEncryptedPlayerPref( prefNode );
			break;
			
			case "2":
				if( _currentProcessingMode == ProcessingMode.FirstLaunch){
					if(_firstLaunchProcessSendMessage)
						SendMessageToGameObject( prefNode );
				}
				else
					SendMessageToGameObject( prefNode );
			break;
			case "3":
				if(_currentProcessingMode == ProcessingMode.FirstLaunch){
					if(_firstLaunchProcessCSharp)
						TriggerEvent( prefNode );
				}
				else
					TriggerEvent( prefNode );
			break;
		}
			
	}
	
	/// <summary>
	/// T must be exactly "Int", "Float" or "String". An unparsable number or an unknown type writes
	/// nothing, but the log line is still produced.
	/// </summary>
	private void SaveAsPlayerPref( XmlNode prefNode )
	{
		if(prefNode == null)
			return;
		
		string val = prefNode.SelectSingleNode("V").InnerText;
		string key = prefNode.SelectSingleNode("K").InnerText;
		string type = prefNode.SelectSingleNode("T").InnerText;
		string settValue = val;
		
		switch(type)
		{
			case "Int":
				int intVal=0;
				if(int.TryParse( val, out intVal) == true)
					PlayerPrefs.SetInt(key, intVal);
			break;
			
			case "Float":
				float floatVal = 0f;
				if(float.TryParse( val, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out floatVal) == true)
					PlayerPrefs.SetFloat(key, floatVal);
			break;
			
			case "String":
				PlayerPrefs.SetString(key, val);
				settValue = "\"" + val + "\"";
			break;
		}
		
		VerboseLog("PlayerPrefs.Set" + type + "( \"" + key + "\", " + settValue +");");
	}
	
	private void SaveAsEncryptedPlayerPref( XmlNode prefNode )
	{
		if(prefNode == null)
			return;
		
		string val = prefNode.SelectSingleNode("V").InnerText;
		string key = prefNode.SelectSingleNode("K").InnerText;
		string type = prefNode.SelectSingleNode("T").InnerText;
		string settValue = val;
		switch(type)
		{
			case "Int":
				int intVal=0;
				if(int.TryParse( val, out intVal) == true)
					RCPrefs.SetEncryptedInt(key, intVal);
			break;
			
			case "Float":
				float floatVal = 0f;
				if(float.TryParse( val, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out floatVal) == true)
					RCPrefs.SetEncryptedFloat(key, floatVal);
			break;
			
			case "String":
				RCPrefs.SetEncryptedString(key, val);
				settValue = "\"" + val + "\"";
			break;
		}
		VerboseLog("RCPrefs.SetEncrypted"  + type + "( \"" + key + "\", " + settValue + ");");
	}
	
	private void SendMessageToGameObject( XmlNode prefNode )
	{
		if(prefNode == null)
			return;
		
		string val = prefNode.SelectSingleNode("V").InnerText;
		string key = prefNode.SelectSingleNode("K").InnerText;
		string objectName = prefNode.SelectSingleNode("G").InnerText;
		string type = prefNode.SelectSingleNode("T").InnerText;
		string settValue = val;
		
		// GameObject.Find only returns active objects, so an inactive target gets the warning and
		// no message.
		GameObject target = GameObject.Find(objectName);
		if(target == null)
		{
			Debug.LogWarning("RCPrefs Unable to Find GameObject Named: " + objectName + " For pref: " + key + ". No Message Sent.");
			return;
		}
		
		switch(type)
		{
			case "Int":
				int intVal=0;
				if(int.TryParse( val, out intVal) == true)
					target.SendMessage(key, intVal, SendMessageOptions.DontRequireReceiver);
			break;
			
			case "Float":
				float floatVal = 0f;
				if(float.TryParse( val, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out floatVal) == true)
					target.SendMessage(key, floatVal, SendMessageOptions.DontRequireReceiver);
			break;
			
			case "String":
				target.SendMessage(key, val, SendMessageOptions.DontRequireReceiver);
				settValue = "\"" + val + "\"";
			break;
		}
		VerboseLog( "[" + objectName + "].SendMessage( \""
						 + key + "\", " + settValue + " , SendMessageOptions.DontRequireReceiver);");
	}
	
	private void TriggerEvent( XmlNode prefNode )
	{
		if(prefNode == null)
			return;
		
		string val = prefNode.SelectSingleNode("V").InnerText;
		string key = prefNode.SelectSingleNode("K").InnerText;
		string type = prefNode.SelectSingleNode("T").InnerText;
		string settValue = val;
		switch(type)
		{
			case "Int":
				int intVal=0;
				if(int.TryParse( val, out intVal) == true)
					RCPrefs.ReportIntValueUpdated(key, intVal);
			break;
			
			case "Float":
				float floatVal = 0f;
				if(float.TryParse( val, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out floatVal) == true)
					RCPrefs.ReportFloatValueUpdated(key, floatVal);
			break;
			
			case "String":
				// String updates are also stored as encrypted prefs before listeners are notified.
				// Int and Float updates are only reported.
				RCPrefs.SetEncryptedString(key, val);
				RCPrefs.ReportStringValueUpdated(key, val);
				settValue = "\"" + val + "\"";
			break;
		}
		VerboseLog( "RCPrefs.Updated" + type + "( \"" + key + "\", " + settValue + ");");
	}
	
	private bool PerformFirstLaunchInit(string prefSetName)
	{
		// A prefset counts as initialized once its flag is 1 or more. A missing flag reads as 0,
		// so first launch runs.
		if(  _firstLaunchInit &&
			PlayerPrefs.GetInt("RCPrefsInitialized_" + prefSetName) < 1)
		{
			return true;
		}
		return false;
    }
	
	private void CheckAndDestroy()
	{
		if(DestroyAfterFetch == true)
			Destroy(gameObject);
	}
	
	public static void VerboseLog(string msg)
	{
		Debug.Log(msg);
	}
	
	public static void Log(int msg){
		VerboseLog(msg.ToString());
	}
	
	public static void Log(float msg){
		VerboseLog(msg.ToString());
	}
} 
