/*
 * Reads the RCPrefsServerInfo text resource as XML to turn pref set names into URLs or list all
 * names and URLs, loads bundled pref set text from Resources/PrefSets, and keeps a static cache of
 * encrypted keys. Every name or URL query reloads and reparses the resource, so the results track
 * the current asset. The key cache is created on first use by either lookup method.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;
using System;

namespace RemoteControlPrefs {
	public class RCPrefsUtils {
		
		private static Dictionary<string, string> lookUp = null;
		
			public static string PrefSetURLFromPrefSetName( string name )
			{
				string url = string.Empty;
				XmlDocument refDoc = LoadServerInfoDocument();
				if(refDoc == null)
					return url;
				XmlNodeList nodeList = refDoc.SelectNodes( "RCPRoot/PrefSet" );
				foreach(XmlNode node in nodeList)
				{
					// The loop does not stop at a match, so if several PrefSet entries share a
					// name the last one's url wins; no match leaves the empty string.
					if(node.SelectSingleNode("name").InnerText == name)
					{
						url = node.SelectSingleNode("url").InnerText;
					}
				}
				return url;
			}
		
			
			public static string[] PrefSetURLs()
			{
				List<string> output = new List<string>();
				XmlDocument refDoc = LoadServerInfoDocument();
				if(refDoc == null)
					return output.ToArray();
				XmlNodeList nodeList = refDoc.SelectNodes( "RCPRoot/PrefSet" );
				foreach(XmlNode node in nodeList)
				{
						output.Add(node.SelectSingleNode("url").InnerText);
				}
				return output.ToArray();
			}
			
			public static string[] PrefSetNames()
			{
				List<string> output = new List<string>();
				XmlDocument refDoc = LoadServerInfoDocument();
				if(refDoc == null)
					return output.ToArray();
				XmlNodeList nodeList = refDoc.SelectNodes( "RCPRoot/PrefSet" );
				foreach(XmlNode node in nodeList)
				{
						output.Add(node.SelectSingleNode("name").InnerText);
				}
				return output.ToArray();
			}
		
			public static XmlDocument LoadServerInfoDocument()
			{
				XmlDocument refDoc = new XmlDocument();
				// Setting the resolver to null stops the parser from fetching external DTDs or
				// entities.
				refDoc.XmlResolver = null;
				try{
					// A missing resource makes serverInfoAsset null. The resulting exception is
					// caught, so the method returns null. An empty asset returns an empty
					// document.
					TextAsset serverInfoAsset = Resources.Load("RCPrefsServerInfo") as TextAsset;
					if(!string.IsNullOrEmpty(serverInfoAsset.text)){
						refDoc.LoadXml(serverInfoAsset.text);
				}
				}catch(Exception e){
					Debug.LogException(e);
					return null;
				}
				return refDoc;
			}
			
			public static string LoadLocalPrefs(string prefSetName){
				TextAsset localPrefAsset = Resources.Load("PrefSets/" + prefSetName) as TextAsset;
				if(localPrefAsset != null){
					return localPrefAsset.text;
				}
				// A missing asset gives null, not an empty string; FetchAndProcessPrefSet tests
				// with IsNullOrEmpty, so both skip local processing.
				return null;
			}
		
		//  Look Up key dictionary 
		//
		
		public static string GetKeyFromLookUp(string key){
			// The first request for a key stores RCPCipher.Encrypt(key). Later requests return the
			// stored value until RemoveKeyFromLookUp drops it.
			CheckAndInitLookUp();
			string output = null;
			if(lookUp.ContainsKey(key)){
				output = lookUp[key];
			}else{
				output = RCPCipher.Encrypt(key);
				lookUp.Add(key, output);
			}
			return output;
		}
		
		public static void RemoveKeyFromLookUp(string key){
			CheckAndInitLookUp();
			lookUp.Remove(key);
		}
		
		private static void CheckAndInitLookUp(){
			if(lookUp == null)
				lookUp = new Dictionary<string,string>();
		}
	}	
}
