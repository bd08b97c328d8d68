using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.Threading;
using System.Json;

namespace Proxy.Mono.Utility.PrxConfig
{
    /// <summary>
    /// Settings kept as key/value strings in memory and written to an XML appSettings file;
    /// dictionary and list values are stored as JSON strings.
    /// </summary>
    public class PrxConfigMacOnDisk : IPrxConfigHandler
    {
        private string LocalUserConfigFilePath { get; set; }
        private bool readonly_ = false;
        private Proxy.Mono.Utility.PrxLog.InstanceLogger instanceLogger;
        /// <summary>
        /// Created on first use so the logger is tied to this instance.
        /// </summary>
        private Proxy.Mono.Utility.PrxLog.InstanceLogger Log
        {
            get
            {
                if (instanceLogger is null)
                    instanceLogger = new Proxy.Mono.Utility.PrxLog.InstanceLogger(Debug.Log, this);
                return instanceLogger;
            }
        }
        
        public int Retries
        {
            get { return retries_; }
            set { retries_ = value; }
        }
        private int retries_ = 5;

        private Dictionary<string, String> stringValues = new Dictionary<String, String>();

        //blank saveFiltersString -> save everything
        //otherwise, comma-separated keys (eg "gws.sid,gws.user.id")
        private HashSet<string> saveFilters = new HashSet<string>();

        /// <summary>
        /// Settings stored as an XML file below /Library/Application Support
        /// </summary>
        /// <param name="configSharedName">File name of the config file</param>
        /// <param name="configSharedPath">Folder below /Library/Application Support</param>
        /// <param name="saveFiltersString">Comma-separated keys to save; empty saves everything</param>
        /// <param name="readOnly">If true, assume this is a pha</param>
        /// <param name="retries">Number of retries when opening the file</param>
        public PrxConfigMacOnDisk(string configSharedName, string configSharedPath, string saveFiltersString = "", bool readOnly = false, int retries = 5)
        {
            readonly_ = readOnly;
            retries_ = retries;

            // An empty or null filter saves every key; otherwise only the listed keys are written.
            if (saveFiltersString != null && saveFiltersString.Length > 0)
            {
                foreach (string s in saveFiltersString.Split(','))
                {
                    saveFilters.Add(s);
                }
            }

            // https://developer.apple.com/library/archive/documentation/FileManagement/Conceptual/FileSystemProgrammingGuide/FileSystemOverview/FileSystemOverview.html
            //
            // AppSupport Folders
            //
            // The Application Support directories are where you put things like private support files
            // (such as templates and document interchange files), database files, configuration files,
            // modifiable resources, and so on. Application Support directories can be at the user level,
            // local level, network level, or system level.
            // • The directory root of the local Application Support directory is /Library/Application
            //   Support/. It has the attributes kFSDomainLocalMask and kFSDomainSystemMask. This directory
            //   is reserved for application-created item types.
            // • The directory root of the user Application Support directory is ~/Library/Application Support/.
            //   This directory has the attribute kFSDomainUserMask. For permission reasons, you should limit
            //   your writes to this directory.

            string save_folder = Path.Combine("Library/Application Support", configSharedPath);
            // The path is rooted at "/", so the file lives in the system-wide folder, not the
            // user's home.
            string save_folderRooted = Path.Combine("/", save_folder);
            // Only a writable instance checks and creates the folder; a read-only instance takes
            // the path as is.
            if (readOnly == false)
            {
                Log.WriteInfo("PrxConfigMacOnDisk ensuring/creating dir for config file {0}", configSharedName);
                if (Utility.Utilities.IsDirectoryWritableNoThrow(save_folderRooted))
                {
                    LocalUserConfigFilePath = Path.Combine(save_folderRooted, configSharedName);
                }                
                else
                {
                    Log.WriteError("PrxConfigMacOnDisk failed to find write-accessible settings config dir");
                    // A writable instance without a writable folder fails at construction rather
                    // than losing saves later.
                    throw new Exception("Failed to find write-accessible settings config dir");
                }
            }
            else
            {
                LocalUserConfigFilePath = Path.Combine(save_folderRooted, configSharedName);
            }
           
            // A missing file is not an error: the instance starts with no values.
            if (File.Exists(LocalUserConfigFilePath) == false)
            {
                Log.WriteWarning("PrxConfigMacOnDisk no config file found at {0}, default settings will be used", LocalUserConfigFilePath);
                return;
            }

            Log.WriteInfo("PrxConfigMacOnDisk loading config file {0}", LocalUserConfigFilePath);
            Load(retries_);
        }

        public void GetValue(string Name, out string Value)
        {
            // All readers and writers lock on this instance so the dictionary is never changed
            // during a read.
            lock (this)
            {
                // Value is null when the key is absent.
                Value = null;
                if (stringValues.ContainsKey(Name))
                {
                    Value = stringValues[Name];
                }
            }
        }

        public void GetValue(string Name, out System.Collections.Generic.Dictionary<string, string> Value)
        {
            lock (this)
            {
                // Value is null when the key is absent, and empty when the stored text is not a
                // JSON object.
                Value = null;
                if (stringValues.Keys.Contains(Name) == true)
                {
                    Value = new Dictionary<String, String>();
                    // Throws if the stored text is not valid JSON.
                    JsonObject dict = JsonValue.Parse(stringValues[Name]) as System.Json.JsonObject;
                    if (dict != null && dict.Keys != null)
                    {
                        foreach (String key in dict.Keys)
                        {
                            Value.Add(key, dict[key]);
                        }
                    }
                }
            }
        }

        public void GetValue(string Name, out System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>> Value)
        {
            lock (this)
            {
                // Value is null when the key is absent; an array entry that is not an object
                // yields an empty dictionary.
                Value = null;
                if (stringValues.Keys.Contains(Name) == true)
                {
                    Value = new List<System.Collections.Generic.Dictionary<string, string>>();
                    JsonArray list = JsonValue.Parse(stringValues[Name]) as System.Json.JsonArray;
                    if (list != null)
                    {
                        for (int idx = 0; idx < list.Count; idx++)
                        {
                            Dictionary<String, String> dict = new Dictionary<string, string>();

                            JsonObject dictInfo = list[idx] as System.Json.JsonObject;
                            if (dictInfo != null && dictInfo.Keys != null)
                            {
                                foreach (String key in dictInfo.Keys)
                                {
                                    dict.Add(key, dictInfo[key]);
                                }
                            }
                            Value.Add(dict);
                        }
                    }
                }
            }
        }

        public void SetValue(string Name, string Value)
        {
            lock (this)
            {
                bool save = false;
                if (stringValues.ContainsKey(Name))
                {
                    // The file is written only when the value actually changes.
                    save = stringValues[Name] != Value;
                    stringValues[Name] = Value;
                }
                else
                {
                    stringValues.Add(Name, Value);
                    save = true;
                }

                if (save) Save();
            }
        }

        public void SetValue(string Name, System.Collections.Generic.Dictionary<string, string> Value)
        {
            lock (this)
            {
                bool save = false;

                // Builds a JSON object so the dictionary fits in a single string value.
                JsonObject obj = new JsonObject();
                foreach (String key in Value.Keys)
                {
                    obj[key] = Value[key];
                }

                StringWriter objString = new StringWriter();
                obj.Save(objString);

                if (stringValues.Keys.Contains(Name) == true)
                {
                    string original = stringValues[Name];
                    string newString = objString.ToString();
                    // Compares serialized text, so a change in key order also counts as a change
                    // and triggers a save.
                    save = original != newString;
                    stringValues[Name] = newString;
                }
                else
                {
                    stringValues.Add(Name, objString.ToString());
                    save = true;
                }
                if (save) Save();
            }
        }

        public void SetValue(string Name, List<Dictionary<string, string>> Value)
        {
            lock (this)
            {
                bool save = false;

                JsonArray list = new JsonArray();
                foreach (Dictionary<String, String> dict in Value)
                {
                    JsonObject obj = new JsonObject();
                    foreach (String key in dict.Keys)
                    {
                        obj[key] = dict[key];
                    }
                    list.Add(obj);
                }

                StringWriter objString = new StringWriter();
                list.Save(objString);

                if (stringValues.Keys.Contains(Name) == true)
                {
                    string original = stringValues[Name];
                    string newString = objString.ToString();
                    save = original != newString;
                    stringValues[Name] = newString;
                }
                else
                {
                    stringValues.Add(Name, objString.ToString());
                    save = true;
                }
                if (save) Save();
            }
        }

        public void RemoveValue(string Name)
        {
            lock (this)
            {
                if (stringValues.Keys.Contains(Name) == true)
                {
                    // Removal is not written to disk until the next save.
                    stringValues.Remove(Name);
                }
            }
        }

        public void GetUserPreferenceValue(string Name, out string Value)
        {
            throw new NotImplementedException();
        }

        public void SetUserPreferenceValue(string Name, string Value)
        {
            throw new NotImplementedException();
        }

        public void Reload()
        {
            Load(retries_);
        }

        private void Load(int retries)
        {
            FileStream fileStream = null;
            int retry = 0;

            try
            {
                fileStream = File.OpenRead(LocalUserConfigFilePath);
            }
            catch (Exception ex)
            {
                Log.WriteError("Load OpenRead config file: {0} Error: {1}.", LocalUserConfigFilePath, ex.Message);
            }

            // Retries after the first attempt, waiting 250 ms each time; with 5 retries the whole
            // wait is at most about 1.25 s.
            while (fileStream == null && retry++ < retries)
            {
                Thread.Sleep(250);

                try
                {
                    fileStream = File.OpenRead(LocalUserConfigFilePath);
                }
                catch (Exception ex)
                {
                    Log.WriteError("Load OpenRead retry({0}) config file: {1} Error: {2}.", retry, LocalUserConfigFilePath, ex.Message);
                }
            }

            // If the file cannot be opened, the current values are kept unchanged.
            if (fileStream == null)
            {
                Log.WriteError("Load failed to OpenRead config file: {0}", LocalUserConfigFilePath);
                return;
            }

            // Values are cleared only after the file opened, but a parse error below leaves
            // whatever was read before it.
            lock (this)
            {
                stringValues.Clear();

                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(fileStream);

                    XmlNodeList keys = doc.GetElementsByTagName("add");

                    for (int idx = 0; idx < keys.Count; idx++)
                    {
                        // Only add elements with both key and value attributes are loaded; a duplicate
                        // key throws and stops loading.
                        string key = keys[idx]?.Attributes?["key"]?.InnerText;
                        string value = keys[idx]?.Attributes?["value"]?.InnerText;

                        if (key != null && value != null)
                        {
                            stringValues.Add(key, value);
                        }
                    }
                }
                catch (Exception ex)
                {
                    fileStream.Dispose();
                    Log.WriteError("Load Loading config file: {0} Error: {1}.", LocalUserConfigFilePath, ex.Message);
                    return;
                }
            }

            fileStream.Dispose();
        }

        public void Save()
        {
            Save(retries_);
        }

        public void Save(int retries)
        {
            // A read-only instance never writes; changes stay in memory only.
            if (readonly_ == true)
            {
                Log.WriteInfo("Save ignoring attempted write in readonly mode: {0}", LocalUserConfigFilePath);
                return;
            }

            Log.WriteInfo("Save starting OpenWrite config file: {0}", LocalUserConfigFilePath);

            FileStream fileStream = null;
            int retry = 0;

            try
            {
                // FileMode.Create truncates the file before writing, so a failed write below can
                // leave it empty or partial.
                fileStream = File.Open(LocalUserConfigFilePath, FileMode.Create, FileAccess.Write, FileShare.None);
            }
            catch (Exception ex)
            {
                Log.WriteError("Save OpenWrite config file: {0} Error: {1}.", LocalUserConfigFilePath, ex.Message);
            }

            while (fileStream == null && retry++ < retries)
            {
                Thread.Sleep(250);

                try
                {
                    fileStream = File.Open(LocalUserConfigFilePath, FileMode.Create, FileAccess.Write, FileShare.None);
                }
                catch (Exception ex)
                {
                    Log.WriteError("Save OpenWrite retry({0}) config file: {1} Error: {2}.", retry, LocalUserConfigFilePath, ex.Message);
                }
            }

            if (fileStream == null)
            {
                Log.WriteError("Save failed to OpenWrite config file: {0}", LocalUserConfigFilePath);
                return;
            }

            // The file is opened before taking the lock, so retries do not block other callers.
            lock (this)
            {
                try
                {
                    var settings = new XmlWriterSettings();
                    settings.Encoding = Encoding.UTF8;
                    settings.Indent = true;

                    using (XmlWriter writer = XmlWriter.Create(fileStream, settings))
                    {
                        writer.WriteStartDocument();
                        writer.WriteStartElement("configuration");
                        writer.WriteStartElement("appSettings");

                        foreach (string key in stringValues.Keys)
                        {
                            // Keys outside the filter stay in memory but are not persisted.
                            if (saveFilters.Count <= 0 || saveFilters.Contains(key))
                            {
                                writer.WriteStartElement("add");
                                writer.WriteAttributeString("key", key);
                                writer.WriteAttributeString("value", stringValues[key]);
                                writer.WriteEndElement();
                            }
                        }

                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        writer.Flush();
                    }
                }
                catch (Exception ex)
                {
                    fileStream.Dispose();
                    Log.WriteError("Save writing config file: {0} Error: {1}.", LocalUserConfigFilePath, ex.Message);
                    return;
                }

                fileStream.Dispose();
                Log.WriteInfo("Save completed writing config file: {0}", LocalUserConfigFilePath);
            }
        }
    }
}
