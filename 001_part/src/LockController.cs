/*
 * Decides whether the running device may proceed by checking it against lock entries, and saves or
 * loads those entries with a settings table as XML or CSV. The XML has a Locks root holding a
 * Settings element of key-value children, then SingleLock elements. Encrypted saves replace each
 * entry's fields with the MD5 of value plus salt and AES-encrypt the whole document.
 * IsDeviceEligible reads that copy through Unity Resources and compares hashes of the device's own
 * model and unique ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using UnityEngine;

public class LockController : MonoBehaviour {		
    public static readonly string path_plain = "System/cb75bca9a859ct45easb136b27e152353227.bytes";
    public static readonly string path_crypto = "Assets/Unify/Resources/efefde4c4ca9b047c3g8988ocfb5dea3bf57.bytes";

    private static readonly Encoding encodingUTF8 = new UTF8Encoding(false);
    private static readonly string salt = "SALT_PLACEHOLDER";

    private static readonly byte[] cryptoKey = new byte[32];
    
    private static readonly byte[] cryptoIV = new byte[16];
    
    /// <summary>
    /// Editor and Web Player runs always pass. Elsewhere any load failure locks the device, an
    /// inactive lock lets it through, and otherwise the first active entry whose non-empty fields
    /// all match the device grants access.
    /// </summary>
    public static bool IsDeviceEligible () {
        if (Application.isEditor || Application.isWebPlayer) {
            UnifyDebugger.Log("LOCK: runing in Editor or Web Player; allowing device to proceed.");
            return true;
        }

        // Each of these calls reads and decrypts the source separately; either returns null when
        // the encrypted resource cannot be loaded.
        Dictionary<string, string> settingsDictionary = LoadSettingsDictionary(true);
        List<SingleLock> lockList = LoadLockList(true);

        if (lockList == null || settingsDictionary == null) {
            UnifyDebugger.LogError("LOCK: couldn't load XML; locking device.");
            return false;
        }

        // The ActivateLock setting must be present and parse as a boolean; a missing key or other
        // text throws below rather than returning false.
        UnifyDebugger.Log("LOCK: loaded XML successfully.");

        // if lock is innactive return true
        if (!bool.Parse(settingsDictionary["ActivateLock"])) {
            UnifyDebugger.Log("LOCK: lock is innactive; allowing device to proceed.");
            return true;
        }

        for (int i = 0; i < lockList.Count; i++) {
            SingleLock l = lockList[i];

            //if the entry is encrypted, set salt to decrypt
            l.encrypted = true;
            // Loaded entries hold hashed fields but are built unencrypted, so each one is switched
            // to hashed comparison before any check. Because SingleLock is a struct, only this
            // local copy changes.
            l.salt = salt;

            // skip those lock entries that match every device
            if (l.IsNullOrEmpty()) continue;
            // skip those entries that are set inactive
            if (!l.isActive) continue;
            
            // else, we test for certain conditions, until one of them fails
            // when that happens the device IS NOT ELIGIBLE on this entry
            bool isEligible = true;
            
            // An empty field acts as a wildcard: an entry with only deviceUniqueID set, for
            // example, matches a device with that ID whatever its model.
            if (!l.IsNullOrEmpty(l.model)) {
                isEligible &= (l.model == Encryption.MD5Sum(SystemInfo.deviceModel + salt)); // same device model
            }
            
            if (!l.IsNullOrEmpty(l.deviceUniqueID)) {
                isEligible &= (l.deviceUniqueID == Encryption.MD5Sum(SystemInfo.deviceUniqueIdentifier + salt)); // same unique device id
            }
            
            // Entries are tried in list order and the first match returns; an entry with both
            // fields empty was skipped above and never grants access.
            if (isEligible) {
                UnifyDebugger.Log(string.Format("LOCK: found eligible device: model={0}, uniqueID={1}.", SystemInfo.deviceModel, SystemInfo.deviceUniqueIdentifier));
                return true; // if it got out of the "skip lock" block, it means the device is eligible
            }
        }
        
        // if no lock entry matched this device, the devices has no eligible lock entries and will be locked
        UnifyDebugger.Log("LOCK: no eligible device found; locking device.");
        return false;
    }

    public static void SaveLockXML (Dictionary<string, string> settingsDictionary, List<SingleLock> lockList, bool shouldEncrypt) {
        WriteXML(shouldEncrypt ? path_crypto : path_plain, settingsDictionary, lockList, shouldEncrypt);
    }

    public static List<SingleLock> LoadLockList (bool shouldDecrypt) {
        Dictionary<string, string> settingsDictionary;
        List<SingleLock> lockList;
        
        ReadXML(shouldDecrypt ? path_crypto : path_plain, shouldDecrypt, out settingsDictionary, out lockList);
        return lockList;
    }

    public static Dictionary<string, string> LoadSettingsDictionary (bool shouldDecrypt) {
        Dictionary<string, string> settingsDictionary;
        List<SingleLock> lockList;
        
        ReadXML(shouldDecrypt ? path_crypto : path_plain, shouldDecrypt, out settingsDictionary, out lockList);
        return settingsDictionary;
    }

    /// <summary>
    /// Writes one row per entry as active;model;deviceUniqueID ending in '\n', with no header row,
    /// so reading it back needs skipFirstRow false.
    /// </summary>
    public static void WriteCSV (string path, List<SingleLock> lockList) {
        StringBuilder lockStringBuilder = new StringBuilder();
        foreach (SingleLock l in lockList) {
            lockStringBuilder.Append(string.Join(";", l.ToArray()) + '\n');
        }
        File.WriteAllText(path, lockStringBuilder.ToString());
    }

    public static List<SingleLock> ReadCSV (string path, bool skipFirstRow) {
        // does not exist
        if (!File.Exists(path)) {
            // A missing file yields null, which callers can tell apart from the empty list
            // returned for a file with no usable rows.
            return null;
        }

        List<SingleLock> lockList = new List<SingleLock>();

        string lockCSV = File.ReadAllText(path);
        var lockRows = lockCSV.Split('\n');

        for (int i = skipFirstRow ? 1 : 0; i < lockRows.Length; i++) {
            string lockRow = lockRows[i];
            var rowValues = lockRow.Split(';');
            // Rows with fewer than three fields, such as the empty string after a trailing '\n',
            // are skipped; fields past the third are ignored.
            if (rowValues.Length < 3) continue;

            SingleLock l;
            try {
                // The constructor runs bool.Parse on the first field, so a row like "yes;A;B" is
                // dropped while "true;A;B" is kept.
                l = new SingleLock(rowValues);
            }
            catch (FormatException) {
                continue;
            }

            if (!l.IsNullOrEmpty()) {
                lockList.Add(l);
            }
        }

        return lockList;
    }

    private static void WriteXML (string path, Dictionary<string, string> settingsDictionary, List<SingleLock> lockList, bool shouldEncrypt) {
        XmlWriterSettings settings = new XmlWriterSettings() {
            Indent = true,
            IndentChars = "\t",
            Encoding = encodingUTF8,
            NewLineHandling = NewLineHandling.None
        };

        using (var memoryStream = new MemoryStream()) {
            using (XmlWriter outputWriter = XmlWriter.Create(memoryStream, settings)) {
                outputWriter.WriteStartDocument();
                // Empty comments separate the sections in the output; ReadXML sets IgnoreComments,
                // so they never reach parsing.
                outputWriter.WriteComment(string.Empty);
                outputWriter.WriteStartElement("Locks");
                    outputWriter.WriteComment(string.Empty);
                    outputWriter.WriteStartElement("Settings");
                        foreach (var pair in settingsDictionary) {
                            outputWriter.WriteElementString(pair.Key, pair.Value);
                        }
                    outputWriter.WriteEndElement();
                    for (int i = 0; i < lockList.Count; i++) {
                        SingleLock l = lockList[i];
                        // Hashing changes only l, a copy of the list element since SingleLock is a
                        // struct, so the caller's list keeps its plain values after an encrypted
                        // save.
                        if (shouldEncrypt) {
                            l.active = Encryption.MD5Sum(l.active + salt);
                            l.model = Encryption.MD5Sum(l.model + salt);
                            l.deviceUniqueID = Encryption.MD5Sum(l.deviceUniqueID + salt);
                        }
                        outputWriter.WriteComment(string.Empty);
                        outputWriter.WriteStartElement("SingleLock");
                        outputWriter.WriteElementString("active", l.active);
                        outputWriter.WriteElementString("model", l.model);
                        outputWriter.WriteElementString("deviceUniqueID", l.deviceUniqueID);
                        outputWriter.WriteEndElement();
                    }
                    outputWriter.WriteComment(string.Empty);
                outputWriter.WriteEndElement();
                outputWriter.WriteEndDocument();
            }
            
            // ToArray runs after the writer's using block has disposed it, which flushes the
            // buffered XML; reading inside that block could miss the end of the document.
            string textXml = encodingUTF8.GetString(memoryStream.ToArray());

            if (shouldEncrypt) {
                File.WriteAllBytes(path, Encryption.EncryptAES(textXml, cryptoKey, cryptoIV));
            }
            else {
                File.WriteAllText(path, textXml, encodingUTF8);
            }
        }
    }

    private static void ReadXML (string path, bool shouldDecrypt, out Dictionary<string, string> settingsDictionary, out List<SingleLock> lockList) {
        settingsDictionary = null;
        lockList = null;

        string textXml;
        
        // Of the two paths only the encrypted one contains "Resources", so encrypted reads go
        // through Resources.Load, which takes the bare file name without extension, while plain
        // reads use the file system.
        if (path.Contains("Resources")) {
            var resource_xml = Resources.Load(Path.GetFileNameWithoutExtension(path), typeof(TextAsset)) as TextAsset;
            if (resource_xml == null) return;

            if (shouldDecrypt) {
                textXml = Encryption.DecryptAES(resource_xml.bytes, cryptoKey, cryptoIV, encodingUTF8);
            }
            else {
                textXml = resource_xml.text;
            }
        }
        else {
            // create directory if inexistent
            if (!Directory.Exists(Directory.GetParent(path).FullName)) {
                // The parent folder is created even on a read, so a later plain save to this path
                // finds its directory.
                Directory.CreateDirectory(Directory.GetParent(path).FullName);
            }
            
            // does not exist? nothing to read
            if (!File.Exists(path)) {
                return;
            }

            // if reached this point, the file exists
            if (shouldDecrypt) {
                textXml = Encryption.DecryptAES(File.ReadAllBytes(path), cryptoKey, cryptoIV, encodingUTF8);
            }
            else {
                textXml = File.ReadAllText(path, encodingUTF8);
            }
        }
        
        // Both outputs stay null on every early return above, which is how callers tell a missing
        // source from an empty one.
        settingsDictionary = new Dictionary<string, string>();    
        lockList = new List<SingleLock>();

        XmlReaderSettings settings = new XmlReaderSettings();
        settings.IgnoreComments = true;

        using (var stringReader = new StringReader(textXml))
        using (var inputReader = XmlReader.Create(stringReader, settings)) {
            var doc = new XmlDocument();
            doc.Load(inputReader);

            foreach (XmlNode node in doc.SelectNodes("Locks/Settings/*")) {
                // Dictionary.Add throws on a repeated setting name, so each Settings child must be
                // unique.
                settingsDictionary.Add(node.Name, node.InnerText);
            }

            foreach (XmlNode node in doc.SelectNodes("Locks/SingleLock")) {
                // Each SingleLock element needs active, model and deviceUniqueID children; a
                // missing one makes SelectSingleNode return null and the InnerText access throw.
                lockList.Add(new SingleLock(
                    node.SelectSingleNode("active").InnerText, 
                    node.SelectSingleNode("model").InnerText, 
                    node.SelectSingleNode("deviceUniqueID").InnerText
                ));
            }
        }
    }
}
