using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

/// <summary>
/// This class abstracts menory operations so that changes can be made later if needed without affecting other classes.
/// </summary>
public static class Memory
{
    #region Constants

    //These are the reserved variable names
    private const string DIALOG_LOCALS = "localDialogVariables";
    private const string SCENE_LOCALS = "localSceneVariables";
    public const string BOOLEAN_TRUE = "true";
    public const string BOOLEAN_FALSE = "false";
    private const string EMPTY_VALUE_STRING = "[Empty Value]";
    public const string UNDEFINED_STRING = "[Memory Value Not Defined]";
    private const string NOT_FOUND_STRING = "[Value Not Found]";
    private const char DELIMITER = ',';

    //These are restricted variable prefixes
    public const char SCENE_LOCAL_PREFIX = '%';
    public const char DIALOG_LOCAL_PREFIX = '#';
    public const string ACHIEVEMENT_PREFIX = "$achPersist_";

    //These are modifiable constants used for the save slot UI
    public const int SLOT_MINIMUM = 0;
    public const int SLOT_MAXIMUM = 8;
    private static readonly string SLOT_MINIMUM_STRING = SLOT_MINIMUM.ToString();

    public static int EX_SAVE_SLOT = -1;
    public static int AUTO_SAVE_SLOT = -2;
    public static int QUICK_SAVE_SLOT = -3;
    public static int CONTINUE_SAVE_SLOT = 99;

    //These are variables with special meaning relating to save slots
    public const string SAVE_SLOT_NAME = "saveSlot";
    public const string SAVE_NUMBER_NAME = "numSaveGames";
    public static readonly ScriptValue UNDEFINED = new ScriptValue(UNDEFINED_STRING, string.Empty);

    #endregion

    private static readonly Dictionary<string, string> _mainMemoryDictionary = new Dictionary<string, string>();
    private static readonly Dictionary<string, string> _mainRestoreDictionary = new Dictionary<string, string>();
    private static bool _memoryTableChanged;

    public static List<string> DoNotClearTheseVariables = new List<string>();
    public static bool ShouldRestore { get; private set; }

    public static void LockState()
    {
        if(!ShouldRestore)
        {
            _mainRestoreDictionary.Clear();
            foreach(KeyValuePair<string, string> entry in _mainMemoryDictionary)
            {
                _mainRestoreDictionary.Add(entry.Key, entry.Value);
            }
            ShouldRestore = true;
        }
    }

    public static void UnlockState()
    {
        ShouldRestore = false;
    }

    public static void UnlockAndRestore()
    {
        if(ShouldRestore)
        {
            ShouldRestore = false;
            _mainMemoryDictionary.Clear();
            foreach(KeyValuePair<string, string> entry in _mainRestoreDictionary)
            {
                _mainMemoryDictionary.Add(entry.Key, entry.Value);
            }
        }
    }

    /// <summary>
    /// Determines what save slot from 0 to 8 the player is using
    /// </summary>
    public static int SaveSlot
    {
        get
        {
            return (int)Get(SAVE_SLOT_NAME, SLOT_MINIMUM_STRING);
        }
        set
        {
            if (value < 0)
            {
                Set(SAVE_SLOT_NAME, SLOT_MINIMUM_STRING, false, true);
            }
            else if (value > SLOT_MAXIMUM)
            {
                Set(SAVE_SLOT_NAME, SLOT_MAXIMUM, false, true);
            }
            else
            {
                Set(SAVE_SLOT_NAME, value, false, true);
            }
        }
    }

    public static int NumberOfSavedGames
    {
        get { return (int)Get(SAVE_NUMBER_NAME, 0f); }
        private set { Set(SAVE_NUMBER_NAME, value, false, true); }
    }

    /// <summary>
    /// Determines if the provided variable name is set-ed
    /// </summary>
    /// <param name="key">the variable name to check</param>
    /// <returns>true if variable </returns>
    public static bool Contains(string key)
    {
        return _mainMemoryDictionary.ContainsKey(key) || Configuration.Contains(key);
    }

    /// <summary>
    /// Clears variables stored in the memory table that are acting as scene local variables
    /// </summary>
    public static void ClearSceneLocals()
    {
        ClearList(SCENE_LOCALS);
    }

    /// <summary>
    /// Clears variables stored in the memory table that are acting as dialog local variables
    /// </summary>
    public static void ClearDialogLocals()
    {
        ClearList(DIALOG_LOCALS);
    }

    /// <summary>
    /// Does the deferencing and enumeration required to clear variables stored in a local variable memory table
    /// </summary>
    /// <param name="listName"></param>
    private static void ClearList(string listName)
    {
        string list = (string)Get(listName);
        if (!string.IsNullOrEmpty(list) && list != EMPTY_VALUE_STRING && list != UNDEFINED_STRING)
        {
            string[] items = list.Split(DELIMITER);
            foreach (string item in items)
            {
                Set(item, EMPTY_VALUE_STRING);
            }
            Set(listName, EMPTY_VALUE_STRING);
        }
    }

    /// <summary>
    /// Updates memory lists whenever a value is set
    /// </summary>
    /// <param name="key"></param>
    /// <param name="encoded"></param>
    private static void UpdateInternals(string key, string encoded, bool force)
    {
        if (force && ShouldRestore)
        {
            if (_mainRestoreDictionary.ContainsKey(key))
            {
                _mainRestoreDictionary[key] = encoded;
            }
            else
            {
                _mainRestoreDictionary.Add(key, encoded);
            }
        }

        if (key.StartsWith("$ach"))
        {
            AchievementManager.Instance.CheckAchievement(key);
        }

        _memoryTableChanged = true;
        //If the variable has a local prefix, add to a internal enumeration for clearing later when clearing locals
        if (key[0] == SCENE_LOCAL_PREFIX)
        {
            Set(SCENE_LOCALS, (string)Get(SCENE_LOCALS) + DELIMITER + key);
        }

        //Same as above but for dialog local variables
        if (key[0] == DIALOG_LOCAL_PREFIX)
        {
            Set(DIALOG_LOCALS, (string)Get(DIALOG_LOCALS) + DELIMITER + key);
        }

        //Track variables that need to be persisted for each save slot (such as achievements)
        if (key.StartsWith(ACHIEVEMENT_PREFIX))
        {
            string trackedList = Configuration.Get("achPersist");

            if (!trackedList.Split(DELIMITER).Contains(key) && encoded.Equals(BOOLEAN_TRUE))
            {
                string list = Configuration.Get("achPersist");
                Configuration.UpdateVariable("achPersist", list + DELIMITER + key);
            }
            else if (trackedList.Split(DELIMITER).Contains(key) && !encoded.Equals(BOOLEAN_TRUE))
            {
                string list = Configuration.Get("achPersist");
                Configuration.UpdateVariable("achPersist", string.Join(DELIMITER.ToString(), list.Split(DELIMITER).Where(item => item != key).ToArray()));
            }
        }

        //Track variables that unlock new music in the music select UI
        if (key.StartsWith("music_"))
        {
            string trackedList = Configuration.Get("musicUnlocks");

            if (!trackedList.Split(DELIMITER).Contains(key))
            {
                string list = Configuration.Get("musicUnlocks");
                Configuration.UpdateVariable("musicUnlocks", list + DELIMITER + key);
            }
        }
    }

    #region Memory Setter Methods

    /// <summary>
    /// Creates/Updates a node state memory variable
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public static void Set(string key, MaintenanceChase.Node.State value, bool force = false, bool permanent = false)
    {
        Set(key, (int)value, force, permanent);
    }

    /// <summary>
    /// Creates/Updates a localization code memory variable
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public static void Set(string key, LocalizationCode value, bool force = false, bool permanent = false)
    {
        Set(key, value.ToString("f").ToLower(), force, permanent);
    }

    /// <summary>
    /// Creates/Updates a boolean memory variable
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public static void Set(string key, bool value, bool force = false, bool permanent = false)
    {
        Set(key, value ? BOOLEAN_TRUE : BOOLEAN_FALSE, force, permanent);
    }

    /// <summary>
    /// Creates/Updates a float memory variable
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public static void Set(string key, float value, bool force = false, bool permanent = false)
    {
        Set(key, value.ToString(CultureInfo.InvariantCulture), force, permanent);
    }

    /// <summary>
    /// Creates/Updates a string memory variable
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public static void Set(string key, string value, bool force = false, bool permanent = false)
    {
        //Error checking
        if (string.IsNullOrEmpty(key) || key.Equals(EMPTY_VALUE_STRING) ||
            key.Equals(UNDEFINED_STRING) || key.Equals(NOT_FOUND_STRING))
        {
            return;
        }

        if (string.IsNullOrEmpty(value))
        {
            value = EMPTY_VALUE_STRING;
        }

        //Add or update variable
        if(Configuration.Contains(key))
        {
            Configuration.UpdateVariable(key, value);
            return;
        }

        if (_mainMemoryDictionary.ContainsKey(key))
        {
            _mainMemoryDictionary[key] = value;
        }
        else
        {
            _mainMemoryDictionary.Add(key, value);
        }

        //Do any updates to available data structures when memory is altered
        UpdateInternals(key, value, force);
    }

    #endregion

    #region Memory Getter Methods

    public static ScriptValue Get(string key, float defaultValue)
    {
        return Get(key, defaultValue.ToString(CultureInfo.InvariantCulture).ToLower());
    }

    public static ScriptValue Get(string key, bool defaultValue)
    {
        return Get(key, defaultValue.ToString(CultureInfo.InvariantCulture).ToLower());
    }

    public static ScriptValue Get(string key, LocalizationCode defaultValue)
    {
        return Get(key, defaultValue.ToString("f").ToLower());
    }

    /// <summary>
    /// Gets a string memory variable
    /// </summary>
    /// <param name="key"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    public static ScriptValue Get(string key, string defaultValue = UNDEFINED_STRING)
    {
        //Error checking
        if (string.IsNullOrEmpty(key) || key.Equals(EMPTY_VALUE_STRING) ||
            key.Equals(UNDEFINED_STRING) || key.Equals(NOT_FOUND_STRING))
        {
            throw new ArgumentNullException("key");
        }

        // Get variable
        string value = _mainMemoryDictionary.ContainsKey(key) ? 
            _mainMemoryDictionary[key] : Configuration.Contains(key) ? 
            Configuration.Get(key) : defaultValue;

        return new ScriptValue(string.IsNullOrEmpty(value) ? defaultValue : value.Equals(EMPTY_VALUE_STRING) ? string.Empty : value, key);
    }
    #endregion

    /// <summary>
    /// Clears all but reserved variables in memory
    /// </summary>
    public static void ClearAll(bool resetConfiguration)
    {
        var removeUs = new List<string>();

        foreach(var pair in _mainMemoryDictionary)
        {
            if (!DoNotClearTheseVariables.Contains(pair.Key))
            {
                removeUs.Add(pair.Key);
            }
        }

        foreach(string remove in removeUs)
        {
            _mainMemoryDictionary.Remove(remove);
        }

        if (resetConfiguration)
        {
            Configuration.Clear();
        }
    }

    /// <summary>
    /// Helper method to determine if the named variable contains a valid value in memory
    /// </summary>
    /// <returns></returns>
    public static bool IsUndefined(string valueName) { return IsUndefined(Get(valueName)); }
    /// <summary>
    /// Helper method to determine if the scriptvalue contains a valid value
    /// </summary>
    /// <returns></returns>
    public static bool IsUndefined(ScriptValue scriptValue) { return scriptValue.ToString().Equals(UNDEFINED_STRING); }
    /// <summary>
    /// Helper method to determine if the named variable contains a valid numeric value in memory
    /// </summary>
    /// <returns></returns>
    public static bool IsNumeric(string valueName) { return IsNumeric(Get(valueName)); }
    /// <summary>
    /// Helper method to determine if the scriptvalue contains a valid numeric value
    /// </summary>
    /// <returns></returns>
    public static bool IsNumeric(ScriptValue scriptValue)
    {
        int intVal;
        float floatVal;
        return int.TryParse(scriptValue.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out intVal) || float.TryParse(scriptValue.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out floatVal);
    }

    public static Dictionary<string, string> _gameIODictionary;

    /// <summary>
    /// Used to prepare memory for storage into any data structure
    /// </summary>
    private static void Serialize()
    {
        _gameIODictionary = ShouldRestore ? _mainRestoreDictionary : _mainMemoryDictionary;
    }

    public static void Deserialize(Action callback = null)
    {
        _mainMemoryDictionary.Clear();
        _mainRestoreDictionary.Clear();
        ShouldRestore = false;
        foreach (KeyValuePair<string, string> entry in _gameIODictionary)
        {
            _mainMemoryDictionary.Add(entry.Key, entry.Value);
        }

        if (callback != null) { callback(); }
    }

    #region File I/O Functions

    /// <summary>
    /// Determines the save slot files in use.
    /// </summary>
    /// <returns>names of the save slot files in use</returns>
    public static string[] SaveFiles()
    {
        if (!Directory.Exists(Application.persistentDataPath))
        {
            return new string[]{};
        }
        var fileInfo = new DirectoryInfo(Application.persistentDataPath);
        FileInfo[] files = fileInfo.GetFiles().OrderBy(x => x.Name).ToArray();
        var result = new List<string>();

        int slotNum = 0;
        foreach (FileInfo file in files)
        {
            string fileName = file.Name;
            if (fileName.Contains(SaveFormat.EXTENSION) && !fileName.Contains(SaveFormat.RESERVED_CHAR))
            {
                result.Add(fileName);
            }
            else if(fileName.Contains(SaveFormat.META) && !fileName.Contains(SaveFormat.RESERVED_CHAR))
            {
                if (File.Exists(file.FullName))
                {
                    SaveDisplayInfo info = LoadDisplayInfoDesktop(file.FullName);
                    SaveDisplayInfo.SetDisplayInfoForSave(slotNum++, info);
                }
            }
        }

        NumberOfSavedGames = result.Count;

        return result.ToArray();
    }

    public static void DefragmentSaveFiles()
    {
        if(!Directory.Exists(Application.persistentDataPath))
        {
            return;
        }
        var fileInfo = new DirectoryInfo(Application.persistentDataPath);

        FileInfo[] unfilteredFiles = fileInfo.GetFiles();

        var filteredFiles = new List<FileInfo>();
        foreach(FileInfo file in unfilteredFiles)
        {
            if(!file.Name.Contains(SaveFormat.RESERVED_CHAR) && file.Name.Contains(SaveFormat.EXTENSION))
            {
                filteredFiles.Add(file);
            }
        }

        FileInfo[] files = filteredFiles.OrderBy(x => x.Name).ToArray();

        int newIndex = 0;

        for(int i = 0; i < files.Length; i++)
        {
            if(File.Exists(files[i].FullName))
            {
                int fileIndex = SaveFormat.GetSlotFromName(files[i].Name);

                if(fileIndex > newIndex)
                {
                    File.Move(files[i].FullName, files[i].DirectoryName + "/" + SaveFormat.GetNameForType(SaveSlotType.STANDARD, newIndex) + SaveFormat.EXTENSION);
                    File.Move(files[i].FullName.Replace(SaveFormat.EXTENSION,SaveFormat.META), files[i].DirectoryName + "/" + SaveFormat.GetNameForType(SaveSlotType.STANDARD, newIndex) + SaveFormat.META);
                }
            }

            newIndex++;
        }

        UpdateSaveLength();
    }

    public static void UpdateSaveLength()
    {
        //Update save length
        int numSaves = 0;

        if(!Directory.Exists(Application.persistentDataPath))
        {
            NumberOfSavedGames = 0;
            return;
        }

        var fileInfo = new DirectoryInfo(Application.persistentDataPath);
        FileInfo[] files = fileInfo.GetFiles().OrderBy(x => x.Name).ToArray();

        foreach (FileInfo file in files)
        {
            if (file.Name.Contains(SaveFormat.EXTENSION) && !file.Name.Contains(SaveFormat.RESERVED_CHAR))
            {
                numSaves++;
            }
        }

        NumberOfSavedGames = numSaves;
    }

    /// <summary>
    /// Determines if the provided fileString points to a file that exists on the platform's disk
    /// </summary>
    /// <param name="saveFileString">the file to search for</param>
    /// <returns>true if file exists</returns>
    public static bool HasSave(string saveFileString)
    {
        string saveFilePath = Utils.PathCombine(Application.persistentDataPath, saveFileString + SaveFormat.EXTENSION);
        return File.Exists(saveFilePath);
    }
    /// <summary>
    /// Saves the current game memory (and configuration if out of date) to the disk, if the table has changed.
    /// </summary>
    /// <param name="force">True if the memory should be saved to the disk regardless of any changes</param>
    /// <param name="fromSave">True if the call is from the save game process</param>
    /// <param name="slotNum">If fromSave, the save slot used</param>
    /// <param name="saveDisplayName">If fromSave, the optional save game display name</param>
    public static IEnumerator FlushToStorage(bool force = false, bool fromSave = false, int slotNum = 0, string saveDisplayName = null)
    {
        if (_memoryTableChanged || force)
        {
            if (!fromSave)
            {
                if (force || Configuration.HasChanged)
                {
                    SaveConfigurationDesktop();
                }
            }
            if(!Directory.Exists(Application.persistentDataPath))
            {
                Directory.CreateDirectory(Application.persistentDataPath);
            }
            string path = Utils.PathCombine(Application.persistentDataPath, SaveFormat.MAIN_MEMORY_NAME);

            if (File.Exists(path))
            {
                File.Delete(path);
            }
            Serialize();
            SaveGameDesktop(path);
            
            _memoryTableChanged = false;
        }
        yield break;
    }

    private static void RefreshFromStorage(Action callback, bool configOnly, int slotNumToLoad)
    {
        string path = Utils.PathCombine(Application.persistentDataPath, SaveFormat.MAIN_MEMORY_NAME);

        if (File.Exists(path))
        {
            LoadGameDesktop(path);
            Deserialize(callback);
        }
    }

    public static IEnumerator SaveGame(string saveFilename, string saveDisplayName, int slotNum)
    {
        if (!Directory.Exists(Application.persistentDataPath))
        {
            Directory.CreateDirectory(Application.persistentDataPath);
        }
        string filePath = Utils.PathCombine(Application.persistentDataPath, saveFilename + SaveFormat.EXTENSION);

        if (File.Exists(filePath))
        {
            File.Delete(filePath);
        }

        yield return SceneManager.Instance.StartCoroutine(FlushToStorage(false, true, 0, null));

        string fromPath = Path.Combine(Application.persistentDataPath, SaveFormat.MAIN_MEMORY_NAME);
        File.Copy(fromPath, filePath);

        List<string> activeObjects = SceneManager.Instance.GetActiveObjects();
        var info = new SaveDisplayInfo(saveDisplayName, (string)Get("currentSet"), (string)Get("$chapter"), DateTime.Now,
            activeObjects);

        filePath = Path.Combine(Application.persistentDataPath, saveFilename + SaveFormat.META);

        if (File.Exists(filePath))
        {
            File.Delete(filePath);
        }

        SaveDisplayInfoDesktop(filePath, info);
    }

    /// <summary>
    /// Loads the save game from the platform disk into memory
    /// </summary>
    /// <param name="saveSlot"></param>
    /// <returns></returns>
    public static IEnumerator LoadGame(SaveSlotType slotType, int saveSlot, Action betaDemoErrorCall, Action finalizeCall, bool configOnly)
    {
        InputManager.Blocked = true;
        yield return new WaitForSeconds(0.5f); //Necessary to flush the file stream
        SceneManager.Instance.Paused = true;

        string replacementName = SaveFormat.GetNameForType(slotType, saveSlot) + SaveFormat.EXTENSION;

        string fromPath = Utils.PathCombine(Application.persistentDataPath, replacementName);
        string mainPath = Utils.PathCombine(Application.persistentDataPath, SaveFormat.MAIN_MEMORY_NAME);

        if (File.Exists(fromPath))
        {
            ClearAll(false);
            File.Delete(mainPath);
            File.Copy(fromPath, mainPath);
            RefreshFromStorage(null, configOnly, saveSlot);
        }

        Set(ACHIEVEMENT_PREFIX + "ironman_failed", true);

        //Check on save/load for beta/demo boundaries
        if (SceneManager.Instance.Beta || SceneManager.Instance.Demo)
        {
            if ((SceneManager.Instance.Beta && SceneManager.Act > SceneManager.Instance.MaxBetaChapter) ||
                (SceneManager.Instance.Demo && SceneManager.Act > SceneManager.Instance.MaxDemoChapter))
            {
                if(betaDemoErrorCall != null) { betaDemoErrorCall(); }
                InputManager.Blocked = false;
                Set("$completed_demo", true);
                yield break;
            }
        }

        // Get load info from memory
        string currDialog = (string)Get("currDialog");
        if (currDialog.StartsWith("Dialogs/"))
        {
            currDialog = currDialog.Replace("Dialogs/", string.Empty);
        }
        if (currDialog.Equals("default"))
        {
            currDialog = "shared";
        }
        bool scrollSet = (bool)Get("scrollSet");
        float currX = 0;
        float currY = 0;

        if ((int)Get("version") < SceneManager.Instance.VersionValue || (bool)Get("changedLanguage"))
        {
            Set("changedLanguage", false);
            IEnumerator updateVersion = SceneManager.Instance.LoadDefaultOptions(-1, true);
            while (updateVersion.MoveNext()) { yield return new WaitForEndOfFrame(); }
        }   

        IEnumerator updateDate = SceneManager.Instance.LoadDate();
        while (updateDate.MoveNext()) { yield return new WaitForEndOfFrame(); }

        if (scrollSet)
        {
            currX = (float)Get("currX");
            currY = (float)Get("currY");
        }
        string currNode = (string)Get("currNode");
        string currProfile = (string)Get("currProfile");
        string currMusic = (string)Get("currMusic");
        string currMenu = (string)Get("currTextMenu");
        float currMusicVolume = (float)Get("currMusicVolume");
        ScriptValue setToLoad = Get("currentSet");

        // Load the set
        if (!IsUndefined(setToLoad))
        {
            System.Action transitionAction = () => { };
            System.Action loadCompleteAction = () => {
                InputManager.Blocked = false;
            };
            string setupString = "<playMusic name=\"" + currMusic + "\" volume=" + currMusicVolume + " force>" + currProfile + currMenu;

            //Start the set with the state derived above
            SceneManager.Instance.LoadSet((string)setToLoad, false, false, transitionAction, loadCompleteAction, currX, currY, currDialog.Replace("Dialogs/", string.Empty), currNode, setupString, false);
        }

        // If there is a finalize call, invoke it
        if (finalizeCall != null) { finalizeCall(); }
    }

    public static void RestoreConfiguration()
    {
        RestoreConfigurationDesktop();
    }

    /// <summary>
    /// Lets the binary formatter build only the types that the game writes to its save, meta and configuration files.
    /// </summary>
    private sealed class SaveFileBinder : SerializationBinder
    {
        // A string dictionary is written with its comparer as GenericEqualityComparer<string>, a type that is not public to compile against.
        private static readonly Type[] SaveFileTypes = { typeof(Dictionary<string, string>), typeof(KeyValuePair<string, string>),
            Type.GetType("System.Collections.Generic.GenericEqualityComparer`1[[System.String]]"), typeof(SaveDisplayInfo), typeof(List<string>) };

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + new System.Reflection.AssemblyName(assemblyName).Name);
            if (Array.IndexOf(SaveFileTypes, type) < 0)
            {
                throw new SerializationException("Type not allowed in a save file: " + typeName);
            }
            return type;
        }
    }

    private static void SaveGameDesktop(string path)
    {
        Serialize();
        var bFormat = new BinaryFormatter();
        FileStream file = File.Create(path);
        bFormat.Serialize(file, _gameIODictionary);
        file.Close();
        Debug.Log("--- Saved Game to " + path);
    }

    private static void LoadGameDesktop(string path)
    {
        var bFormat = new BinaryFormatter { Binder = new SaveFileBinder() };
        FileStream file = File.Open(path, FileMode.Open);
        _gameIODictionary = (Dictionary<string, string>)bFormat.Deserialize(file);
        file.Close();
    }

    private static void SaveDisplayInfoDesktop(string path, SaveDisplayInfo info)
    {
        var bFormat = new BinaryFormatter();
        FileStream file = File.Create(path);
        bFormat.Serialize(file, info);
        file.Close();
    }

    private static SaveDisplayInfo LoadDisplayInfoDesktop(string path)
    {
        var bFormat = new BinaryFormatter { Binder = new SaveFileBinder() };
        FileStream file = File.Open(path, FileMode.Open);
        var info = (SaveDisplayInfo)bFormat.Deserialize(file);
        file.Close();
        return info;
    }
   
    public static void SaveConfigurationDesktop()
    {
        var bFormat = new BinaryFormatter();
        string path = Utils.PathCombine(Application.persistentDataPath, SaveFormat.CONFIGURATION_NAME);
        FileStream file = File.Create(path);
        bFormat.Serialize(file, Configuration.MemoryStructure);
        file.Close();
    }

    public static void RestoreConfigurationDesktop()
    {
        var bFormat = new BinaryFormatter { Binder = new SaveFileBinder() };
        string path = Utils.PathCombine(Application.persistentDataPath, SaveFormat.CONFIGURATION_NAME);
        if (File.Exists(path))
        {
            FileStream file = File.Open(path, FileMode.Open);
            Configuration.Deserialize(bFormat.Deserialize(file));
            file.Close();
        }
    }

    public static void DeleteMainMemoryDesktop()
    {
        string path = Utils.PathCombine(Application.persistentDataPath, SaveFormat.MAIN_MEMORY_NAME);
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    /// <summary>
    /// Deletes all save slots from the file. Does not delete the configuration settings file.
    /// </summary>
    public static void DeleteStoredSlotsDesktop()
    {
        foreach (string deleteFileString in SaveFiles())
        {
            DeleteDesktop(deleteFileString);
        }

        string path = Utils.PathCombine(Application.persistentDataPath, SaveFormat.MAIN_MEMORY_NAME);
        if (File.Exists(path))
        {
            File.Delete(path);
        }

        ClearAll(false);
    }

    /// <summary>
    /// Deletes a given file name in the persistent data folder.
    /// </summary>
    /// <param name="deleteFileString"></param>
    public static void DeleteDesktop(string deleteFileString)
    {
        string path = Utils.PathCombine(Application.persistentDataPath, deleteFileString + SaveFormat.EXTENSION);
        if (File.Exists(path))
        {
            File.Delete(path);
        }
        path = Utils.PathCombine(Application.persistentDataPath, deleteFileString + SaveFormat.META);
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }
    #endregion

    #region Save Info & Save Game Display Info Methods
   

    
   
    public static int GetMostRecentSaveSlot()
    {
        int slots = SaveFiles().Length;
        var slotData = new List<SaveDisplayInfo>();
        var lookup = new Dictionary<SaveDisplayInfo, int>();
        for (int i = 0; i < slots; i++)
        {
            SaveDisplayInfo data = SaveDisplayInfo.GetDisplayInfoForSlot(i);
            if (data == null)
            {
                continue;
            }
            slotData.Add(data);
            lookup.Add(data, i);
        }

        slotData.Sort(delegate(SaveDisplayInfo dataA, SaveDisplayInfo dataB)
        {
            return dataB.Date.CompareTo(dataA.Date);
        });

        return slotData.Count > 0 ? lookup[slotData[0]] : SLOT_MINIMUM;
    }
    #endregion
}

#region Serializable Structures
/// <summary>
/// The display information structure that is persisted and displayed when loading/saving a game
/// </summary>
[Serializable]
public class SaveDisplayInfo
{
    //Index mapped to a save game's display info
    public const int DESCRIPTIVE_NAME_INDEX = 0;
    public const int SET_INDEX = 1;
    public const int CHAPTER_INDEX = 2;
    public const int DATE_INDEX = 3;
    public const int ACTIVE_OBJECTS_INDEX = 4;
    public const string DELIMITER = ",";

    public string DescriptiveName;
    public string Set;
    public string Chapter;
    public DateTime Date;
    public List<string> ActiveObjects;

    public SaveDisplayInfo(string newDescriptiveName, string newSet, string newChapter, DateTime newDate, List<string> newActiveObjects = null)
    {
        DescriptiveName = newDescriptiveName;
        Set = newSet;
        Chapter = newChapter;
        Date = newDate;
        ActiveObjects = newActiveObjects;
    }

    private static readonly Dictionary<int, SaveDisplayInfo> _saveInfo = new Dictionary<int, SaveDisplayInfo>();

    public static SaveDisplayInfo GetDisplayInfoForSlot(int slot)
    {
        SaveDisplayInfo result = null;
        if (slot >= Memory.SLOT_MINIMUM && slot <= Memory.SLOT_MAXIMUM)
        {
            if (_saveInfo.ContainsKey(slot))
            {
                result = _saveInfo[slot];
            }
        }
        return result;
    }

    public static void SetDisplayInfoForSave(int slot, SaveDisplayInfo info)
    {
        if (_saveInfo.ContainsKey(slot))
        {
            _saveInfo[slot] = info;
        }
        else
        {
            _saveInfo.Add(slot, info);
        }
    }

    public StringBuilder ToBuilder()
    {
        string objects = ActiveObjects == null ? string.Empty : string.Join(DELIMITER, ActiveObjects.ToArray());
        return new StringBuilder(DescriptiveName + DELIMITER + Set + DELIMITER + Chapter + DELIMITER + Date + (string.IsNullOrEmpty(objects) ? string.Empty : DELIMITER + objects));
    }

    public new string ToString()
    {
        return ToBuilder().ToString();
    }

    public static SaveDisplayInfo GetDisplayInfoFromString(string inString)
    {
        string[] fields = inString.Split(',');
        if(fields.Length == 5)
        {
            return new SaveDisplayInfo(fields[DESCRIPTIVE_NAME_INDEX], fields[SET_INDEX], fields[CHAPTER_INDEX],
                DateTime.Parse(fields[DATE_INDEX]));
        }

        var legacyDisplayInfo = new SaveDisplayInfo(fields[DESCRIPTIVE_NAME_INDEX], fields[SET_INDEX], fields[CHAPTER_INDEX],
            DateTime.Parse(fields[DATE_INDEX]));
        Debug.Log(fields[DATE_INDEX]);
        return legacyDisplayInfo;
    }
}

/// <summary>
/// A class that maintains naming information shared between different platform classes for I/O
/// </summary>
public static class SaveFormat
{
    //File extension of a standard memory save
    public const string EXTENSION = ".rom";
    public const string META = ".meta";
    //Default save slot prefix
    private const string SLOT_PREFIX = "Slot";
    //The reserved names of each other type of save slot
    public static readonly string EX_MEMORY_NAME = "EX_SAVE";
    public static readonly string QUICK_SAVE_NAME = "QUICK_SAVE";
    public static readonly string AUTO_SAVE_NAME = "AUTO_SAVE";
    public static readonly string MAIN_MEMORY_NAME = "Core_Memory" + EXTENSION;
    public static readonly string CONFIGURATION_NAME = "Core_Memory" + ".cfg";
    public static readonly string DISPLAY_INFO_NAME = "Core_Memory" + META;
    public static readonly string RESERVED_CHAR = "_";

    /// <summary>
    /// Given a file string that has been filtered from the SaveFiles array, return it's numeric value
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    public static int GetSlotFromName(string fileName)
    {
        int result = -1;
        if (fileName.Contains(SLOT_PREFIX))
        {
            result = int.Parse(Utils.FastSubstring(fileName, SLOT_PREFIX.Length, 1), NumberStyles.Number, CultureInfo.InvariantCulture);
        }

        return result;
    }

    /// <summary>
    /// Gets the appropriate filename for a standard save
    /// </summary>
    /// <param name="saveSlot">Save slot index</param>
    /// <returns></returns>
    private static string GetNameForSlot(int saveSlot)
    {
        return SLOT_PREFIX + saveSlot;
    }

    /// <summary>
    /// Gets the appropriate filename for the various save types
    /// </summary>
    /// <param name="slotType">special save slot type</param>
    /// <param name="saveSlot">standard save slot type index</param>
    /// <returns></returns>
    public static string GetNameForType(SaveSlotType slotType, int saveSlot)
    {
        var result = string.Empty;
        switch (slotType)
        {
            case SaveSlotType.CONTINUE:
                break;  
            case SaveSlotType.AUTO:
                result = AUTO_SAVE_NAME;
                break;
            case SaveSlotType.QUICK:
                result = QUICK_SAVE_NAME;
                break;
            case SaveSlotType.EX:
                result = EX_MEMORY_NAME;
                break;
            case SaveSlotType.STANDARD:
                if(saveSlot < Memory.SLOT_MINIMUM)
                {
                    saveSlot = Memory.SaveSlot;
                }
                result = GetNameForSlot(saveSlot);
                break;
            default:
                throw new ArgumentOutOfRangeException("slotType", slotType, null);
        }

        return result;
    }

    public static string GetSaveDescription()
    {
        return "This year is turning out busy....";
    }
}
#endregion
