/*
 * Loads levelData.json from the StreamingAssets folder, parses it with JsonUtility into GameData,
 * then rebuilds each array of language/value pairs as a dictionary keyed by language. JsonUtility
 * leaves Dictionary fields unfilled, so ConvertToDicts has to run after parsing before any of the
 * Dict fields are read; the string overload does both steps.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class JsonLoader : MonoBehaviour {

	private static string LEVEL_DATA_JSON = "levelData.json";

	//---- Classes for converting JSON
	[System.Serializable]
	public class GameData {
		public LevelData[] levelData;
		/// <summary>
		/// Each entry's key becomes an outer key of additionalTextDicts, mapping to that entry's
		/// translations by language.
		/// </summary>
		public KeyValuePair[] additionalText;

		// Dictionaries
		public Dictionary<string,Dictionary<string,string>> additionalTextDicts;

		public GameData() {

		}

		public void ConvertToDicts() {
			// LevelData
			for (byte i = 0; i < this.levelData.Length; i++) {
				this.levelData [i].ConvertToDicts ();
			}

			// Additional Text
			this.additionalTextDicts = new Dictionary<string, Dictionary<string,string>> ();

			for (byte i = 0; i < this.additionalText.Length; i++) {
				// Dictionary.Add throws on a repeated key, so a key appearing twice in
				// additionalText, or a language appearing twice within one entry, stops the
				// conversion.
				this.additionalTextDicts.Add (this.additionalText [i].key, new Dictionary<string, string> ());
				for (byte j = 0; j < this.additionalText [i].value.Length; j++) {
					this.additionalTextDicts [this.additionalText [i].key].Add (
						this.additionalText [i].value [j].language
						, this.additionalText [i].value [j].value
					);
				}
			}
		}
	}

	[System.Serializable]
	public class LevelData {
		public TranslatedString[] worldName;
		public byte offset;
		public levelName[] levelNames;

		// Dictionaries
		public Dictionary<string,string> worldNameDict;
		/// <summary>
		/// levelNameDicts[j] holds the translations of levelNames[j], so indices follow the order
		/// of levelNames in the JSON.
		/// </summary>
		public Dictionary<string,string>[] levelNameDicts;

		public LevelData() {

		}

		public void ConvertToDicts() {
			this.worldNameDict = new Dictionary<string, string> ();
			for (byte j = 0; j < this.worldName.Length; j++) {
				this.worldNameDict.Add (this.worldName [j].language, this.worldName [j].value);
			}

			this.levelNameDicts = new Dictionary<string, string> [this.levelNames.Length];
			for (byte j = 0; j < this.levelNames.Length; j++) {
				this.levelNameDicts [j] = new Dictionary<string, string> ();
				for (byte k = 0; k < this.levelNames [j].names.Length; k++) {
					this.levelNameDicts [j].Add (this.levelNames [j].names [k].language, this.levelNames [j].names [k].value);
				}
			}
		}
	}
		
	[System.Serializable]
	public struct TranslatedString {
		public string language;
		public string value;
	}

	[System.Serializable]
	public struct levelName {
		public TranslatedString[] names;
	}

	[System.Serializable]
	public class TranslationData {
		public TranslationData() {

		}
	}

	[System.Serializable]
	public struct KeyValuePair {
		public string key;
		public TranslatedString[] value;
	}

	//---- Static functions
	public static GameData LoadLevelData() {
		// Path.Combine combines strings into a file path
		// Application.streamingAssetsPath points to Assets/StreamingAssets in the Editor, and the StreamingAssets folder in a build
		string levelDataFilePath = Path.Combine (Application.streamingAssetsPath, LEVEL_DATA_JSON);
		GameData loadedGameObj = new GameData ();

		// When the file is missing, the error is logged and the freshly constructed GameData is
		// returned with null arrays and no dictionaries, because ConvertToDicts never runs on it.
		if (File.Exists (levelDataFilePath)) {
			// Read the json from the file into a string
			string dataAsJson = File.ReadAllText (levelDataFilePath);

			// Parse the GameData from the string
			loadedGameObj = LoadLevelData (dataAsJson);
		} else {
			Debug.LogError ("Cannot load game data!");
		}

		return loadedGameObj;
	}

	/// <summary>
	/// Takes JSON text directly and skips the file lookup; the object it returns already has its
	/// dictionaries built.
	/// </summary>
	public static GameData LoadLevelData(string levelDataJson) {
		// Parse the GameData from the string
		GameData loadedGameObj = JsonUtility.FromJson<GameData>(levelDataJson);
		loadedGameObj.ConvertToDicts ();

		return loadedGameObj;
	}
}
