/*
 * Checks access keys against lists of salted SHA-1 key hashes and tracks a time-limited trial.
 * LoadVersionControlFile first reads an XML control document that sets the data version, the
 * check-digit order, a refresh period, the trial limits and the first-hash-byte range of each
 * group file. CrossKeyWithValidationHashes then hashes a key, loads on demand the one group file
 * whose range holds the hash's first byte into shared static collections, and decides the result
 * from membership, device binding, expiry or, failing those, a check-digit test. On non-web
 * builds, files come from the persistent data folder when present, else from bundled Resources,
 * and are signature-checked and decrypted before parsing; web builds fetch them through coroutines
 * on a temporary component. Trial state lives in an AES-encrypted XML registry plus a separate
 * elapsed-time counter file.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Security.Cryptography;
using System;
using System.Text;
using System.Linq;
using System.IO;
using System.Diagnostics;
using UnityEngine.Assertions;
using System.Text.RegularExpressions;

/// <summary>
/// All state is static; an instance exists only as a host for the web download coroutines, added to
/// a temporary GameObject by the two loaders.
/// </summary>
public class ValidationHashCheck : MonoBehaviour
{
    /// <summary>
    /// One group file covering an inclusive range of first hash bytes; name is the file name inside
    /// the validation folder, and loaded makes sure the file is read once per control-file load,
    /// since reloading the control file builds fresh groups.
    /// </summary>
    public class HashGroup
    {
        public byte firstValue;
        public byte lastValue;
        public string name;
        public bool loaded;
        public HashGroup(string _name, byte _firstValue, byte _lastValue)
        {
            firstValue = _firstValue;
            lastValue = _lastValue;
            name = _name;
        }

        /// <summary>
        /// Both ends are inclusive, so a group 0..63 accepts 0 and 63; if firstValue is above
        /// lastValue no byte matches at all.
        /// </summary>
        public bool CheckRange(byte valueToCheck)
        {
            if (valueToCheck >= firstValue && valueToCheck <= lastValue)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Result of CrossKeyWithValidationHashes; VALID_BUT_NOT_AUTHENTICATED means the key passed the
    /// check-digit test but is not among the loaded hashes, and VALIDATION_FILES_EXPIRED replaces
    /// INVALID when the control file is past its refresh period.
    /// </summary>
    public enum AuthenticationResult
    {
        AUTHENTICATED = 0,
        NO_DEVICE_MATCH = 1,
        VALID_BUT_NOT_AUTHENTICATED = 2,
        EXPIRED = 3,
        INVALID = 4,
        VALIDATION_FILES_EXPIRED = 5
    }

    /// <summary>
    /// Maps the start of each check-byte range (key) to the character code that range begins at
    /// (value); GetCheckStringFromByte and GetByteFromCheckChar use it as forward and inverse maps,
    /// which only round-trip while both columns rise in the same order.
    /// </summary>
    public static readonly Dictionary<byte, byte> CheckReference = new Dictionary<byte, byte>
    {
        {(byte)0, (byte)35},
        {(byte)2, (byte)48},
        {(byte)12, (byte)65},
        {(byte)38, (byte)97}
    };

    #region PRIVATE PROPERTIES
    private static readonly string fileExtension = ".bytes"; //7 bytes
    private static readonly string webValidationFolderName = "webvalidationfiles";
    private static readonly string validationFileName = "a37b0444f88b148511aa23771a8d3b2b40f615e77a5830e8dd109d7234563c03"; //3 bytes
    private static readonly string versionControlFileName = "bd2648e61f73230ecf02828312a2cf1c1d981ae0fa92f2b63a8416d87fec5dd9"; //3 bytes
    /// <summary>
    /// Prefixed to the trimmed key before every SHA-1 here, so changing it makes every stored hash
    /// and user token differ.
    /// </summary>
    private static readonly string validationHashSalt = "<VALIDATION_HASH_SALT>";
    private static readonly string validationHashesXMLNodeName = "VersionControl"; //0 bytes, xml node name
    /// <summary>
    /// Combined with the 32-byte peer key stored in each file through Curve25519 to derive that
    /// file's AES key.
    /// </summary>
    private static readonly string privateKey = "<PRIVATE_KEY_HEX>";
    /// <summary>
    /// RSA public key blob, as hex, used to verify the 256-byte signature at the start of each
    /// bundled or downloaded file.
    /// </summary>
    private static readonly string publicSignatureKey = "0602000000A40000525341310008000011000000C937F60F0A3428AC617029DCF841187E434EED3D21A25975A41913E2CFFADE766BCBC6FEE4B402C0BD385350C547081F8298152F34536C51F53932DB3E056A42BF6F381C0144FA3B4F54C95B0623AE93262531105F9C125EB4AC16474DCFCEBFF5DA982183C13E17ADB7405FA3AD82F7BA6B044F7AD0804FEE6008CC58DB3B8D08580911257CBBA1A95CC2AE5FFEC847EF10EC82DD4D294E354ADEE65B116001F1C3187AAB1B9700723F57E5B6010DB1169D6D7CAA991468FA577C405C2F625CE8913F3CAECB9097C17E5DB2410BA328B628CA786405C181157BFA1B1086D8E29960DC37A5919751B2D2FD0A264A232B85612357CF1CD324EC0BABFB0345F4DD";
    /// <summary>
    /// AES key and IV, as hex, shared by every writer and reader of the trial registry and time
    /// counter files.
    /// </summary>
    private static readonly string trialKey = "<TRIAL_KEY_HEX>";
    private static readonly string trialIV = "<TRIAL_IV_HEX>";
    /// <summary>
    /// Both trial files live in the persistent data folder; the counter file is read only when the
    /// registry file exists.
    /// </summary>
    private static readonly string trialRegistryFileName = "99507b47b6bd648b0ab3a2f274d46af98c407953df505644fd89780c709b6319.bytes";
    private static readonly string timeCounterFileName = "99507b47b6bd648b0ab3a2f274d46af98c407953df505644fd89780c709b6320.bytes";
    #endregion

    #region PRIVATE ATTRIBUTES
    /// <summary>
    /// Days left on the last authenticated key's expiry, as computed in
    /// CrossKeyWithValidationHashes; 0 once expired, and unchanged for keys without an expiry.
    /// </summary>
    private static int _lastKeyValidationPeriod = 0;
    /// <summary>
    /// Number of positions in the control file's check attribute; -1 until parsed, and the
    /// check-digit test is skipped while negative.
    /// </summary>
    private static int _numberOfDigits = -1;
    /// <summary>
    /// Maximum age in days of the last validation update; 0 or less turns both age checks off.
    /// </summary>
    private static int forceUpdatePeriod = -1;
    /// <summary>
    /// Trial length in days, counted from the registry's InitialDate.
    /// </summary>
    private static int trialPeriod = -1;
    /// <summary>
    /// Absolute trial end in ticks; 0 means no limit to GetTrialDaysLeft.
    /// </summary>
    private static long trialLimitDate = -1;
    private static string _editorKey = string.Empty;
    /// <summary>
    /// Salted hash of the last authenticated or trial key; empty until one succeeds.
    /// </summary>
    private static string _userToken = string.Empty;
    /// <summary>
    /// Key hashes from every loaded group file, as ASCII strings built from SHA-1 bytes; the two
    /// maps below use the same strings as keys.
    /// </summary>
    private static HashSet<string> validationContent = new HashSet<string>();
    /// <summary>
    /// Device identifier a key is bound to; a key with no entry is accepted on any device.
    /// </summary>
    private static Dictionary<string, string> keyToDeviceIdBind = new Dictionary<string, string>();
    /// <summary>
    /// Expiry of a key in ticks; a key with no entry does not expire here.
    /// </summary>
    private static Dictionary<string, long> keyValidationBind = new Dictionary<string, long>();
    /// <summary>
    /// Groups searched in list order; the first range containing the hash byte wins, so with
    /// overlapping ranges the earlier group takes the byte.
    /// </summary>
    private static List<HashGroup> controlFiles = new List<HashGroup>();
    private static int fileVersion = -2; //-1 = new document; -2 = document with errors
    /// <summary>
    /// Set by the parameterless LoadVersionControlFile so CheckValidationVersion triggers that load
    /// only when none has been made.
    /// </summary>
    private static bool shouldNotReloadVersionControlFile = false;
    /// <summary>
    /// True once files are read from, or a download is started into, the persistent folder;
    /// LoadFile warns when a group's source disagrees with it.
    /// </summary>
    private static bool newFilesDownloaded = false;
    private static bool _filesLoaded = false;
    private static bool _versionControllLoaded = false;
    /// <summary>
    /// Permutation applied to the key after its check character is removed; position i of the
    /// result takes the character at checkDigitOrder[i].
    /// </summary>
    private static int[] checkDigitOrder = null;
    #endregion

    #region PUBLIC PROPERTIES
    /// <summary>
    /// Both load flags stay false while a web coroutine is still fetching, so callers can poll
    /// them.
    /// </summary>
    public static bool versionControllLoaded { get { return _versionControllLoaded; } }
    public static bool filesLoaded { get { return _filesLoaded; } }
    public static int numberOfDigits { get { return _numberOfDigits; } }
    public static int lastKeyValidationPeriod { get { return _lastKeyValidationPeriod; } }
    public static string editorKey { get { return _editorKey; } }
    public static string userToken { get { return _userToken; } }
    #endregion

    #region PUBLIC UTIL FUNCTIONS   
    /// <summary>
    /// Picks the CheckReference entry with the largest value not above ascii. For code 51 the
    /// candidates are 35 and 48, so it returns (2, 48); below 35 nothing qualifies, an error is
    /// logged and the default pair (0, 0) is returned.
    /// </summary>
    private static KeyValuePair<byte, byte> GetMapFromASCII(byte ascii)
    {
        // Set once a candidate is found; later candidates replace ret only when their value is
        // larger.
        bool firstIntegerIsNothing = false;
        KeyValuePair<byte, byte> ret = new KeyValuePair<byte, byte>();
        foreach (var pair in CheckReference)
        {
            if (pair.Value <= ascii)
            {
                if (firstIntegerIsNothing)
                {
                    if (ret.Value < pair.Value)
                    {
                        ret = new KeyValuePair<byte, byte>(pair.Key, pair.Value);
                    }
                }
                else
                {
                    firstIntegerIsNothing = true;
					ret = new KeyValuePair<byte, byte>(pair.Key, pair.Value);
                }
            }
        }
        if (firstIntegerIsNothing == false)
        {
            UnifyDebugger.LogError("Error when performing loggin checksum. Char map could not be found.");
        }
        return ret;
    }

    /// <summary>
    /// Same search on the key column: the entry with the largest key not above value, so 5 gives
    /// (2, 48) and 40 gives (38, 97). Because the table has a key of 0, every byte finds an entry.
    /// </summary>
    private static KeyValuePair<byte, byte> GetMapFromByte(byte value)
    {
        bool firstIntegerIsNothing = false;
        KeyValuePair<byte, byte> ret = new KeyValuePair<byte, byte>();
        foreach (var pair in CheckReference)
        {
            if (pair.Key <= value)
            {
                if (firstIntegerIsNothing)
                {
                    if (ret.Key < pair.Key)
                    {
                        ret = new KeyValuePair<byte, byte>(pair.Key, pair.Value);
                    }
                }
                else
                {
                    firstIntegerIsNothing = true;
					ret = new KeyValuePair<byte, byte>(pair.Key, pair.Value);
                }
            }
        }
        if (firstIntegerIsNothing == false)
        {
            UnifyDebugger.LogError("Error when performing loggin checksum. Char map could not be found.");
        }
        return ret;
    }

    //Dependable static methods
    public static string GetUnifyHash(string input)
    {
        // Same salt and trim as the hashing in CrossKeyWithValidationHashes, returned in
        // LoginEncryption's string form; used for the user token and analytics labels.
        return LoginEncryption.GetSHA1String(validationHashSalt + input.Trim());
    }

    /// <summary>
    /// Builds a string whose i-th character is input[newOrder[i]], so "abcd" with {3, 0, 2, 1}
    /// gives "dacb". Lengths must match, otherwise an error is logged and input comes back
    /// unchanged; each entry must be a valid index into input.
    /// </summary>
    public static string ReordeString(string input, int[] newOrder)
    {
        if (input.Length != newOrder.Length)
        {
            UnifyDebugger.LogError(TextManager.GetText("Cannot apply reorder to string."));
            return input;
        }
        
        char[] arrays = input.Select(x => x).ToArray();
        string ret = string.Empty;
        
        for (int i = 0; i < newOrder.Length; i++)
        {
            ret += arrays[newOrder[i]];
        }

        return ret;
    }

    /// <summary>
    /// Offsets checkByte from its range start into that range's character codes: 5 falls in the
    /// range starting at 2, so 5 - 2 + 48 gives character code 51.
    /// </summary>
    public static char GetCheckStringFromByte(byte checkByte)
    {
        KeyValuePair<byte, byte> map = GetMapFromByte(checkByte);
        byte multiplierByte = (byte)(checkByte - map.Key);
        return (char)(multiplierByte + map.Value);
    }

    /// <summary>
    /// Reverses GetCheckStringFromByte: character code 51 maps through (2, 48) to 51 - 48 + 2 = 5.
    /// A non-ASCII character is encoded as '?' before the lookup.
    /// </summary>
    public static byte GetByteFromCheckChar(char checkCharacter)
    {
        byte asciiByteChar = Encoding.ASCII.GetBytes(checkCharacter + "")[0];
        KeyValuePair<byte, byte> map = GetMapFromASCII(asciiByteChar);
        return (byte)(asciiByteChar - map.Value + map.Key);
    }
    #endregion

    #region PRIVATE LOGIN VALIDATION METHODS
    /// <summary>
    /// Parses a decrypted group file into the three shared collections. Layout: one Int32 key
    /// length, then per record that many ASCII key bytes, an Int32 device-id length followed by
    /// that many UTF-8 bytes when positive, and an Int64 expiry in ticks kept only when positive.
    /// Returns false only for null or empty input, and sets _filesLoaded in both cases.
    /// </summary>
    private static bool LoadFile(byte[] hashes)
    {
        int keySize = 0;
        int clientSize = 0;
        long lastUpdate = 0;
        string key = string.Empty;
        byte[] checkValue = null;

        if (hashes != null && hashes.Length > 0)
        {
            using (MemoryStream ms = new MemoryStream(hashes))
            {
                using (BinaryReader buffer = new BinaryReader(ms))
                {
                    keySize = buffer.ReadInt32();
                    // Reading stops when fewer than keySize bytes remain, which is how the end of
                    // the data is found.
                    while ((checkValue = buffer.ReadBytes(keySize)).Length == keySize)
                    {
                        key = Encoding.ASCII.GetString(checkValue);

                        // A key already present, from this or an earlier group file, logs an error
                        // and its device and expiry fields are not read.
                        if (!validationContent.Add(key))
                        {
                            UnifyDebugger.LogError("Validation file content is corrupted.");
                        }
                        else
                        {
                            clientSize = buffer.ReadInt32();
                            if (clientSize > 0)
                            {
                                keyToDeviceIdBind.Add(key, Encoding.UTF8.GetString(buffer.ReadBytes(clientSize)));
                            }

                            lastUpdate = buffer.ReadInt64();
                            if (lastUpdate > 0)
                            {
                                keyValidationBind.Add(key, lastUpdate);
                            }
                        }
                    }

                    // A short but non-empty last read means trailing bytes that do not form a
                    // whole key.
                    if (checkValue.Length != 0)
                    {
                        UnifyDebugger.LogError("Validation file is corrupted.");
                    }
                }
            }

            _filesLoaded = true;
            return true;
        }
        else
        {
            _filesLoaded = true;
            return false;
        }
    }

    /// <summary>
    /// Loads the group file that would hold key's hash without authenticating it, using the same
    /// age test and range search as CrossKeyWithValidationHashes. Nothing loads when the control
    /// file is older than forceUpdatePeriod days or when no range contains the first hash byte.
    /// </summary>
    public static void LoadGroupFromKey(string key)
    {
        byte[] hashCheck = null;
        hashCheck = LoginEncryption.GetSHA1Bytes(validationHashSalt + key.Trim());

        bool CheckValidityPeriod = true;
        long currentTime = TimeManager.GetUtcTime(true).Ticks;
        if (forceUpdatePeriod > 0)
        {
            if (!UnityEngine.Application.isWebPlayer)
            {
                if (LoginUpdateController.instance != null)
                {
                    long lastTime = LoginUpdateController.instance.GetLastValidationUpdate();
                    // With forceUpdatePeriod 7, a last update 6.9 days ago gives Days 6 and
                    // passes, while 7.1 days gives 7 and fails; a clock earlier than the last
                    // update fails outright.
                    if (currentTime >= lastTime)
                    {
                        TimeSpan differenceTime = new TimeSpan(currentTime - lastTime);
                        CheckValidityPeriod = differenceTime.Days < forceUpdatePeriod;
                    }
                    else
                    {
                        CheckValidityPeriod = false;
                    }
                }
                else
                {
                    UnifyDebugger.LogError("CrossKeyWithValidationHashes: Login Update Controller is null.");
                }
            }
            else
            {
                UnifyDebugger.LogWarning("forceUpdatePeriod is enabled on a web build. This property will be ignored.");
            }
        }

        if (hashCheck != null)
        {
            if (CheckValidityPeriod)
            {
                //Finds within which range of int values the first byte of the key belongs to
                foreach (HashGroup group in controlFiles)
                {
                    if (group.CheckRange(hashCheck[0]))
                    {
                        if (group.loaded == false)
                        {
							LoadFile(group.name);
                            // Marked loaded right after the call; on web builds the file is still
                            // downloading at this point.
                            group.loaded = true;
                        }
                        break;
                    }
                }
            }
        }
    }


    /// <summary>
    /// Loads one group file by name, preferring a downloaded copy at
    /// persistentDataPath/validationFileName/group.bytes and falling back to the bundled Resources
    /// asset at the same relative path. Web builds hand off to a coroutine and return with
    /// _filesLoaded still false until it finishes.
    /// </summary>
    public static void LoadFile(string groupName)
    {
        _filesLoaded = false;
        double totalTime = 0.0f;
        bool usingEncriptedDoc = false;
        Stopwatch timeCounter = new Stopwatch();
        timeCounter.Start();

        byte[] encriptedDocument = null;
        string resourceFileName = validationFileName + "/" + groupName;
        string fileName = Application.persistentDataPath + "/" + resourceFileName + fileExtension;
        if (Application.isWebPlayer)
        {
            GameObject go = new GameObject("TemporaryObject");
            ValidationHashCheck content = go.AddComponent<ValidationHashCheck>();
            content.StartFileCoroutine(groupName);
            return;
        }
        else if (!Application.isWebPlayer && LoginFileUtil.CheckFileExistance(fileName))
        {
            usingEncriptedDoc = true;
            encriptedDocument = GetEncriptedBytesFromFile(fileName);
        }
        else
        {
            // Resources.Load takes the path without its extension, so resourceFileName is used
            // here rather than fileName.
            UnityEngine.TextAsset tAsset = Resources.Load(resourceFileName) as UnityEngine.TextAsset;
            if (tAsset == null)
            {
                UnifyDebugger.LogWarning("Verification file missing.");
            }
            else
            {
                if (Application.isWebPlayer)
                {
                    encriptedDocument = tAsset.bytes;
                }
                else
                {
                    encriptedDocument = GetEncriptedBytesFromBytes(tAsset.bytes);
                }
            }
        }

        // Only warns: a group read from the persistent folder with no download recorded, or a
        // bundled one while a download is recorded, is still loaded.
        if (usingEncriptedDoc != newFilesDownloaded)
        {
            UnifyDebugger.LogWarning("Files placement mismatch.");
        }

        // A null document, from a missing asset or a failed read or signature check, leaves the
        // collections unchanged and skips the timing log.
        if (LoadFile(encriptedDocument))
        {
            timeCounter.Stop();
            totalTime = timeCounter.Elapsed.TotalSeconds;
            UnifyDebugger.Log("Total time to unpack keys: " + totalTime.ToString("F2") + "s");
        }
        _filesLoaded = true;
    }

    /// <summary>
    /// Parses control XML text. Attributes of the first element named by
    /// validationHashesXMLNodeName set fileVersion, the check-digit order, forceUpdatePeriod, the
    /// trial values and _editorKey; each File element then adds a HashGroup whose inner text names
    /// its group file. An empty string changes nothing except marking the load done.
    /// </summary>
    private static void LoadVersionControlFile(string versionControlFile)
    {
        if (!string.IsNullOrEmpty(versionControlFile))
        {
            XmlDocument serializedDocument = new XmlDocument();
            serializedDocument.LoadXml(versionControlFile);

            XmlNodeList nodeList = serializedDocument.GetElementsByTagName(validationHashesXMLNodeName);
            if (nodeList.Count > 0)
            {
                XmlElement rootElement = (XmlElement)nodeList[0];
                // An unparsable version becomes -2, so UpdateFile sees a mismatch with any server
                // version other than -2.
                if (!Int32.TryParse(rootElement.GetAttribute("version"), out fileVersion))
                {
                    fileVersion = -2;
                }

                //Get key size
                string checkPositions = string.Empty;
                if (rootElement.HasAttribute("check"))
                {
                    checkPositions = rootElement.GetAttribute("check");
                }
                else
                {
                    UnifyDebugger.LogError("Unexpected error. key validation file is corrupted.");
                }

                //Get validation period
                if (rootElement.HasAttribute("UpdatePeriod"))
                {
                    // A missing or unparsable period falls back to 0, which turns off the age
                    // checks in CheckVersionControlFileValidation and LoadGroupFromKey.
                    if (!Int32.TryParse(rootElement.GetAttribute("UpdatePeriod"), out forceUpdatePeriod))
                    {
                        forceUpdatePeriod = 0;
                        UnifyDebugger.LogError("Could not parse validation control file.");
                    }
                }
                else
                {
                    forceUpdatePeriod = 0;
                }

                //Get trial data
                if (rootElement.HasAttribute("trialLimitDate"))
                {
                    // Stored as ticks so it can be subtracted directly from the current UTC ticks
                    // in the trial methods.
                    if (!Int64.TryParse(rootElement.GetAttribute("trialLimitDate"), out trialLimitDate))
                    {
                        trialLimitDate = 0;
                        UnifyDebugger.LogError("Could not parse validation control file.");
                    }
                }
                else
                {
                    trialLimitDate = 0L;
                }

                if (rootElement.HasAttribute("trialPeriod"))
                {
                    // Counted in whole days against the registry's InitialDate.
                    if (!Int32.TryParse(rootElement.GetAttribute("trialPeriod"), out trialPeriod))
                    {
                        trialPeriod = 0;
                        UnifyDebugger.LogError("Could not parse validation control file.");
                    }
                }
                else
                {
                    trialPeriod = 0;
                }

                if (rootElement.HasAttribute("editorKey"))
                {
                    _editorKey = rootElement.GetAttribute("editorKey");
                }
                else
                {
                    _editorKey = string.Empty;
                }

                if (!string.IsNullOrEmpty(checkPositions))
                {
                    //Get digit map
                    string pattern = @"((?<checkPosition> \d+)\.*)+";
                    RegexOptions options = RegexOptions.IgnorePatternWhitespace | RegexOptions.ExplicitCapture;
                    Regex regex = new Regex(pattern, options);
                    Match digitPositionResult = regex.Match(checkPositions);
                    if (digitPositionResult.Success)
                    {
                        _numberOfDigits = digitPositionResult.Groups["checkPosition"].Captures.Count;
                        CaptureCollection captures = digitPositionResult.Groups["checkPosition"].Captures;
                        checkDigitOrder = new int[_numberOfDigits];
                        for (int i = 0; i < captures.Count; i++)
                        {
                            // Stops at the first entry that fails to parse, leaving the later
                            // entries at 0.
                            if (!int.TryParse(captures[i].Value, out checkDigitOrder[i]))
                            {
                                UnifyDebugger.LogError(TextManager.GetText("Key definitions file is corrupted. Could not read keys size."));
                                break;
                            }
                        }
                    }
                    else
                    {
                        UnifyDebugger.LogError(TextManager.GetText("Key definitions file is corrupted. Could not read keys size."));
                    }
                }

                //Check last time of validation file update
                if (!Application.isWebPlayer && !CheckVersionControlFileValidation())
                {
                    // Reached when the control file is past forceUpdatePeriod days; a new server
                    // version is requested while the values just read stay in use.
                    if (LoginUpdateController.instance != null)
                    {
                        UnifyDebugger.LogWarning("Verification control file has expired. Trying to download new server version.");
                        LoginUpdateController.instance.GetServerVersion();
                    }
                }
            }

            // File elements are read from the whole document, even when no root element was found
            // above.
            nodeList = serializedDocument.GetElementsByTagName("File");
            byte firstValue = 0;
            byte lastValue = 0;
            foreach (XmlNode node in nodeList)
            {
                // Both attributes must parse as bytes from 0 to 255; a node failing either is
                // skipped with a warning.
                if (!byte.TryParse(node.Attributes["FirstValue"].Value, out firstValue) ||
                    !byte.TryParse(node.Attributes["LastValue"].Value, out lastValue))
                {
                    UnifyDebugger.LogWarning("Version file is corrupted");
                }
                else
                {
                    controlFiles.Add(new HashGroup(node.InnerText, firstValue, lastValue));
                }
            }
        }
        _versionControllLoaded = true;
    }

    /// <summary>
    /// Clears the key sets and groups, then reads the control file: a downloaded copy in
    /// persistentDataPath first, else the bundled Resources asset, each checked and decrypted by
    /// GetEncriptedStringFromBytes. Web builds start a coroutine and return with
    /// _versionControllLoaded false until it completes. No group files are loaded here;
    /// CrossKeyWithValidationHashes and LoadGroupFromKey load them on demand.
    /// </summary>
    public static void LoadVersionControlFile()
    {
        _versionControllLoaded = false;
        validationContent.Clear();
        keyToDeviceIdBind.Clear();
        controlFiles.Clear();
        // Marks the load as attempted so CheckValidationVersion does not repeat it.
        shouldNotReloadVersionControlFile = true;

        double totalTime = 0.0f;
        Stopwatch timeCounter = new Stopwatch();
        timeCounter.Start();

        string content = null;
        string resourceFileName = versionControlFileName;
        string fileName = Application.persistentDataPath + "/" + resourceFileName + fileExtension;
        if (Application.isWebPlayer)
        {
            GameObject go = new GameObject("TemporaryObject");
            ValidationHashCheck content_ = go.AddComponent<ValidationHashCheck>();
            content_.StartVersionControlCoroutine();
            return;
        }
        else if (!Application.isWebPlayer && LoginFileUtil.CheckFileExistance(fileName))
        {
            // Recorded so group files are expected in the persistent folder too; LoadFile warns on
            // a mismatch.
            newFilesDownloaded = true;
            content = GetEncriptedStringFromFile(fileName);
        }
        else 
        {
            UnityEngine.TextAsset tAsset = Resources.Load(resourceFileName) as UnityEngine.TextAsset;
            if (tAsset == null)
            {
                // With no bundled copy either, a server version is requested when a controller
                // exists, and the state stays empty until files arrive.
                if (!UnityEngine.Application.isWebPlayer && LoginUpdateController.instance != null)
                {
                    UnifyDebugger.LogWarning("Verification control file missing. Trying to download server version.");
                    LoginUpdateController.instance.GetServerVersion();
                }
                else
                {
                    UnifyDebugger.LogWarning("Verification control file missing.");
                }
            }
            else
            {
                UnifyDebugger.Log("Decrypting validation file.");
                if (Application.isWebPlayer)
                {
                    content = tAsset.text;
                }
                else
                {
                    content = GetEncriptedStringFromBytes(tAsset.bytes);
                }
            }
        }

        // Null content, from a failed read or signature check, leaves the cleared state in place
        // and skips parsing.
        if (!string.IsNullOrEmpty(content))
        {
            LoadVersionControlFile(content);

            timeCounter.Stop();
            totalTime = timeCounter.Elapsed.TotalSeconds;
            UnifyDebugger.Log("Total time to unpack version control file: " + totalTime.ToString("F2") + "s");
        }
        _versionControllLoaded = true;
    }

    //Returns true if a new file is being downloaded
    public static bool CheckValidationVersion()
    {
        // Loads the control file on first use, then compares fileVersion with the server version
        // through UpdateFile.
        if (!shouldNotReloadVersionControlFile)
        {
            LoadVersionControlFile();
        }
        return UpdateFile(fileVersion);
    }

    /// <summary>
    /// Returns false once the last validation update is forceUpdatePeriod days old or more, or when
    /// the clock reads earlier than that update; true when the period is 0 or less, on web builds,
    /// or without a LoginUpdateController. A time of 0 means the current UTC time.
    /// </summary>
    private static bool CheckVersionControlFileValidation(long time = 0)
    {
        bool CheckValidityPeriod = true;
        if (forceUpdatePeriod > 0)
        {
            long currentTime = time == 0 ? TimeManager.GetUtcTime(true).Ticks : time;
            if (!UnityEngine.Application.isWebPlayer)
            {
                if (LoginUpdateController.instance != null)
                {
                    long lastTime = LoginUpdateController.instance.GetLastValidationUpdate();
                    if (currentTime >= lastTime)
                    {
                        TimeSpan differenceTime = new TimeSpan(currentTime - lastTime);
                        CheckValidityPeriod = differenceTime.Days < forceUpdatePeriod;
                    }
                    else
                    {
                        CheckValidityPeriod = false;
                    }
                }
                else
                {
                    UnifyDebugger.LogError("CrossKeyWithValidationHashes: Login Update Controller is null.");
                }
            }
            else
            {
                UnifyDebugger.LogWarning("forceUpdatePeriod is enabled on a web build. This property will be ignored.");
            }
        }
        return CheckValidityPeriod;
    }

    /// <summary>
    /// Decides the result for key. Its salted SHA-1 picks and loads the group file whose range
    /// holds the first hash byte, unless the control file is past its refresh period, and the hash
    /// is then looked up among all loaded keys. A found key is checked for device binding and
    /// expiry; an unknown key falls back to a check-digit test. Analytics events are sent for each
    /// failure kind and for success.
    /// </summary>
    public static AuthenticationResult CrossKeyWithValidationHashes(string key)
    {
        double totalTime = 0.0f;
        double finalTime = 0.0f;
        byte[] hashCheck = null;
        hashCheck = LoginEncryption.GetSHA1Bytes(validationHashSalt + key.Trim());
        long currentTime = TimeManager.GetUtcTime(true).Ticks;
        // Computed once; when false no new group is loaded, but hashes from earlier loads still
        // count.
        bool CheckValidityPeriod = CheckVersionControlFileValidation(currentTime);

        if (hashCheck != null)
        {
            if (CheckValidityPeriod)
            {
                //Finds within which range of int values the first byte of the key belongs to
                foreach (HashGroup group in controlFiles)
                {
                    if (group.CheckRange(hashCheck[0]))
                    {
                        if(group.loaded == false)
                        {
                            LoadFile(group.name);
                            group.loaded = true;
                        }
                        break;
                    }
                }
            }

            //Converts hashed key into ASCII char
            string resultKey = Encoding.ASCII.GetString(hashCheck);
            AuthenticationResult result = AuthenticationResult.INVALID;

            // Encoding.ASCII turns each byte above 127 into '?', and LoadFile builds stored keys
            // the same way, so matching depends on both sides using this conversion.
            if (validationContent.Contains(resultKey))
            {
                result = AuthenticationResult.AUTHENTICATED;

                //Device Identifier check
                if (keyToDeviceIdBind.ContainsKey(resultKey))
                {
                    string deviceUniqueKey = string.Empty;
                    // Device ids are compared in upper case, with hyphens removed on non-Windows
                    // platforms, so bound ids must be stored in that same form.
                    if (UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer ||
                        UnityEngine.Application.platform == RuntimePlatform.WindowsEditor)
                    {
                        deviceUniqueKey = WinUniqueIdGenerator.GetUniqueId().ToUpper();
                    }
                    else
                    {
                        deviceUniqueKey = SystemInfo.deviceUniqueIdentifier.Replace("-", string.Empty).ToUpper();
                    }

                    //DeviceID validation
                    if (keyToDeviceIdBind[resultKey] == deviceUniqueKey)
                    {
                        result = AuthenticationResult.AUTHENTICATED;
                    }
                    else
                    {
                        result = AuthenticationResult.NO_DEVICE_MATCH;
                        AnalyticsParameter parameter = new AnalyticsParameter();
                        string tag = AnalyticsEvents.UnifyEventsTag;
                        string stringParameter = "Login Runtime NO_DEVICE_MATCH";
                        string label = GetUnifyHash(key);
                        parameter.location = "LOGIN";
                        parameter.editorKey = _editorKey;
                        parameter.eventDescriptor = "Failed to log at " + Application.productName + ". Error: NO_DEVICE_MATCH";
                        AnalyticsEvents.OnLogEventEventTrigger(tag, stringParameter, label, -1, parameter);
                    }
                }

                //Expire time validation
                if (result == AuthenticationResult.AUTHENTICATED)
                {
                    if (keyValidationBind.ContainsKey(resultKey))
                    {
                        // Days truncates toward zero and one day is added: an expiry 2.5 days
                        // ahead gives 3, one 0.5 days past gives 1 and still passes, and one 1.2
                        // days past gives 0 and expires.
                        TimeSpan differenceTime = new TimeSpan(keyValidationBind[resultKey] - currentTime);
                        _lastKeyValidationPeriod = differenceTime.Days + 1;
                        if (_lastKeyValidationPeriod <= 0)
                        {
                            result = AuthenticationResult.EXPIRED;
                            _lastKeyValidationPeriod = 0;

                            AnalyticsParameter parameter = new AnalyticsParameter();
                            string tag = AnalyticsEvents.UnifyEventsTag;
                            string stringParameter = "Login Runtime EXPIRED";
                            string label = GetUnifyHash(key);
                            parameter.location = "LOGIN";
                            parameter.editorKey = _editorKey;
                            parameter.eventDescriptor = "Failed to log at " + Application.productName + ". Error: EXPIRED"; ;
                            AnalyticsEvents.OnLogEventEventTrigger(tag, stringParameter, label, -1, parameter);
                        }
                    }
                }
            }
            else if (checkDigitOrder == null || _numberOfDigits < 0)
            {
                // Without a parsed check attribute the result stays INVALID with no analytics
                // event, and VALIDATION_FILES_EXPIRED is not considered.
                UnifyDebugger.LogError("Unexpected error. validation properties were not initialized.");
            }
            else
            {
				if (key.Length == 0)
				{
					result = AuthenticationResult.INVALID;
				}
				else
				{
                    // Picks the check character's position from the first character's ASCII code,
                    // landing in 1 to _numberOfDigits - 1. With _numberOfDigits 4 and a first
                    // character of code 75, 75 % 3 = 0, so idx is 1. The key is used untrimmed
                    // here, unlike in hashing.
                    int idx = (Encoding.ASCII.GetBytes(key[0] + "")[0] % (_numberOfDigits - 1)) + 1;
                    if (key.Length <= idx)
                    {
                        result = AuthenticationResult.INVALID;
                    }
                    else
                    {
                        char checkCharacter = key[idx];
						// Removing the check character must leave exactly _numberOfDigits
						// characters for the reorder to apply; otherwise ReordeString returns the
						// shortened key as is. The CRC over the reordered text, given the check
						// character's byte, must come out 0.
						string reorderedKey = ReordeString(key.Remove(idx, 1), checkDigitOrder);
						if (LoginEncryption.CalculateCRC6(reorderedKey, GetByteFromCheckChar(checkCharacter)) == 0)
						{
							result = AuthenticationResult.VALID_BUT_NOT_AUTHENTICATED;
						}
						else
						{
							result = AuthenticationResult.INVALID;
						}
                    }

					if (result == AuthenticationResult.INVALID)
					{
						AnalyticsParameter parameter = new AnalyticsParameter();
						string tag = AnalyticsEvents.UnifyEventsTag;
						string stringParameter = "Login Runtime INVALID";
						// This event's label is the raw key, not its hash.
						string label = key;
						parameter.location = "LOGIN";
						parameter.editorKey = _editorKey;
						parameter.eventDescriptor = "Failed to log at " + Application.productName + ". Error: INVALID. Label field contains plain key tried.";
						AnalyticsEvents.OnLogEventEventTrigger(tag, stringParameter, label, -1, parameter);
					}
				}

				// Only an INVALID result from the check-digit path becomes
				// VALIDATION_FILES_EXPIRED; a key that passes the check digit keeps
				// VALID_BUT_NOT_AUTHENTICATED.
				if (CheckValidityPeriod == false && result == AuthenticationResult.INVALID)
				{
					result = AuthenticationResult.VALIDATION_FILES_EXPIRED;

					AnalyticsParameter parameter = new AnalyticsParameter();
					string tag = AnalyticsEvents.UnifyEventsTag;
					string stringParameter = "Login Runtime VALIDATION_FILES_EXPIRED";
					string label = GetUnifyHash(key);
					parameter.location = "LOGIN";
					parameter.editorKey = _editorKey;
					parameter.eventDescriptor = "Failed to log at " + Application.productName + ". Error: VALIDATION_FILES_EXPIRED";
					AnalyticsEvents.OnLogEventEventTrigger(tag, stringParameter, label, -1, parameter);
				} 
            }   

            if (result == AuthenticationResult.AUTHENTICATED)
            {
                // The token is the salted hash of the key, kept for later reads through userToken
                // and sent with the device id for push registration.
                _userToken = GetUnifyHash(key);
                AnalyticsParameter parameter = new AnalyticsParameter();
                string tag = AnalyticsEvents.UnifyEventsTag;
                string stringParameter = "Login Runtime Authenticated";
                string label = _userToken;
                parameter.location = "LOGIN";
                parameter.userToken = _userToken;
                parameter.editorKey = _editorKey;
                parameter.eventDescriptor = "Logging in at " + Application.productName;
                AnalyticsEvents.OnLogEventEventTrigger(tag, stringParameter, label, -1, parameter);

                string deviceUniqueKey = string.Empty;
                if (UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer ||
                    UnityEngine.Application.platform == RuntimePlatform.WindowsEditor)
                {
                    deviceUniqueKey = WinUniqueIdGenerator.GetUniqueId().ToUpper();
                }
                else
                {
                    deviceUniqueKey = SystemInfo.deviceUniqueIdentifier.Replace("-", string.Empty).ToUpper();
                }

                PushEvents.OnPushRegisterEventTrigger(_userToken, deviceUniqueKey);
            }

            // Every non-web result other than AUTHENTICATED, including NO_DEVICE_MATCH and
            // EXPIRED, asks the controller for a new server version.
            if (!Application.isWebPlayer && result != AuthenticationResult.AUTHENTICATED)
            {
                UnifyDebugger.LogWarning("Failed to log in. Trying to download server version.");
                LoginUpdateController.instance.GetServerVersion();
            }

            return result;
        }
        else
        {
            // Reached only when LoginEncryption returns no hash bytes.
            return AuthenticationResult.INVALID;
        }
    }
    #endregion

    #region PRIVATE TRIAL METHODS
    /// <summary>
    /// Returns remaining trial days as the smaller of the days until trialLimitDate and trialPeriod
    /// minus the days since the registry's InitialDate. It returns -1 when trialLimitDate is 0,
    /// when the limit is less than a day away or past, or when the clock reads earlier than the
    /// stored CurrentDate plus the time counter, and 0 when the registry cannot be read. With no
    /// registry file the full trialPeriod is capped by the limit.
    /// </summary>
    public static int GetTrialDaysLeft()
    {
        if (trialLimitDate == 0) //Unlimited
        {
            return -1;
        }

        long currentTime = TimeManager.GetUtcTime(true).Ticks;
        TimeSpan differenceTime = new TimeSpan(trialLimitDate - currentTime);
        int actualTrialLimitDays = differenceTime.Days;

        if (actualTrialLimitDays <= 0) //must not be expired
        {
            return -1;
        }

        byte[] registry = null;
        long lastRegisteredTime = 0;
        int trialTimeLeft = trialPeriod;
        int trialReturnPeriod = trialPeriod;
        if (LoginFileUtil.CheckFileExistanceAtPersistent(trialRegistryFileName))
        {
            try
            {
                registry = LoginFileUtil.ReadFileAtPersistent(trialRegistryFileName);
            }
            catch (Exception ex)
            {
                UnifyDebugger.Log("Error: " + ex.Message);
                return 0;
            }

            XmlDocument serializedDocument = new XmlDocument();
            // Decrypted with the same key and IV RegisterTrial uses to write it.
            serializedDocument.LoadXml
            (
                LoginEncryption.DecryptStringFromBytes_Aes
                (
                    registry,
                    LoginEncryption.GetByteArrayFromHexString(trialKey),
                    LoginEncryption.GetByteArrayFromHexString(trialIV)
                )
            );

            XmlNodeList nodeList = serializedDocument.GetElementsByTagName("CurrentDate");
            if (nodeList.Count > 0)
            {
                if (!long.TryParse(nodeList[0].InnerText, out lastRegisteredTime))
                {
                    lastRegisteredTime = 0;
                    UnifyDebugger.LogError("Unexpected error. Stored update data is corrupted.");
                }
                else
                {
                    // The counter is added straight to the CurrentDate ticks, so it is taken as
                    // ticks too.
                    lastRegisteredTime += GetLastTimeCounter();
                }
            }
            else
            {
                UnifyDebugger.LogError("Could not parse trial control files.");
            }

            // With no CurrentDate node the comparison runs against 0 and passes.
            if (currentTime < lastRegisteredTime)
            {
                return -1;
            }

            nodeList = serializedDocument.GetElementsByTagName("InitialDate");
            if (nodeList.Count > 0)
            {
                if (!long.TryParse(nodeList[0].InnerText, out lastRegisteredTime))
                {
                    lastRegisteredTime = 0;
                    UnifyDebugger.LogError("Unexpected error. Stored update data is corrupted.");
                }
            }
            else
            {
                UnifyDebugger.LogError("Could not parse trial control files.");
            }

            differenceTime = new TimeSpan(currentTime - lastRegisteredTime);
            // With trialPeriod 30 and InitialDate 10.5 days ago, Days is 10 and 20 days remain.
            trialTimeLeft = trialPeriod - differenceTime.Days;
        }

        // Caps by the limit date: 20 trial days left with the limit 15.3 days away returns 15.
        if (trialTimeLeft > actualTrialLimitDays)
        {
            trialReturnPeriod = actualTrialLimitDays;
        }
        else
        {
            trialReturnPeriod = trialTimeLeft;
        }

        return trialReturnPeriod;

    }

    /// <summary>
    /// Starts or refreshes the trial registry unless trialLimitDate is past by a full day or more:
    /// the first call writes InitialDate and CurrentDate as now, later calls only move CurrentDate
    /// to now. The document is encrypted with trialKey and trialIV and overwrites the registry,
    /// then the user token, analytics, time counting and push registration follow as for an
    /// authenticated key.
    /// </summary>
    public static bool RegisterTrial(string key)
    {
        long currentTime = TimeManager.GetUtcTime(true).Ticks;
        TimeSpan differenceTime = new TimeSpan(trialLimitDate - currentTime);
        // With trialLimitDate 0 the span is hugely negative, so registration returns false.
        int actualTrialLimitDays = differenceTime.Days;

        XmlDocument serializedDocument;
        string fileContent;
        byte[] registry;

        if (actualTrialLimitDays >= 0)
        {
            serializedDocument = new XmlDocument();
            fileContent = string.Empty;

            if (!LoginFileUtil.CheckFileExistanceAtPersistent(trialRegistryFileName))
            {
                XmlElement documentRoot = serializedDocument.CreateElement("TrialDocument");
                serializedDocument.AppendChild(documentRoot);

                XmlElement initialTime = serializedDocument.CreateElement("InitialDate");
                initialTime.InnerText = currentTime.ToString();
                documentRoot.AppendChild(initialTime);

                XmlElement currentTimeXML = serializedDocument.CreateElement("CurrentDate");
                currentTimeXML.InnerText = currentTime.ToString();
                documentRoot.AppendChild(currentTimeXML);
            }
            else
            {
                registry = LoginFileUtil.ReadFileAtPersistent(trialRegistryFileName);
                serializedDocument.LoadXml
                (
                    LoginEncryption.DecryptStringFromBytes_Aes
                    (
                        registry,
                        LoginEncryption.GetByteArrayFromHexString(trialKey),
                        LoginEncryption.GetByteArrayFromHexString(trialIV)
                    )
                );

                XmlNodeList nodeList = serializedDocument.GetElementsByTagName("CurrentDate");
                if (nodeList.Count > 0)
                {
                    nodeList[0].InnerText = currentTime.ToString();
                }
                else
                {
                    UnifyDebugger.LogError("Could not parse trial control files.");
                }
            }

            registry = LoginEncryption.EncryptStringToBytes_Aes
            (
                LoginFileUtil.GetStringFromXmlDocument(serializedDocument),
                LoginEncryption.GetByteArrayFromHexString(trialKey),
                LoginEncryption.GetByteArrayFromHexString(trialIV)
            );

            LoginFileUtil.SaveFileAtPersistent(registry, trialRegistryFileName);


            _userToken = GetUnifyHash(key);
            AnalyticsParameter parameter = new AnalyticsParameter();
            string tag = AnalyticsEvents.UnifyEventsTag;
            string stringParameter = "Login Runtime Trial";
            string label = _userToken;
            parameter.location = "LOGIN";
            parameter.userToken = _userToken;
            parameter.editorKey = _editorKey;
            parameter.eventDescriptor = "Logging in as trial at " + Application.productName;
            AnalyticsEvents.OnLogEventEventTrigger(tag, stringParameter, label, -1, parameter);

            if (LoginUpdateController.instance != null)
            {
                LoginUpdateController.instance.CountTime();
            }
            else
            {
                UnifyDebugger.LogError("RegisterTrial: Login Update Controller is null.");
            }

            string deviceUniqueKey = string.Empty;
            if (UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer ||
                UnityEngine.Application.platform == RuntimePlatform.WindowsEditor)
            {
                deviceUniqueKey = WinUniqueIdGenerator.GetUniqueId().ToUpper();
            }
            else
            {
                deviceUniqueKey = SystemInfo.deviceUniqueIdentifier.Replace("-", string.Empty).ToUpper();
            }

            PushEvents.OnPushRegisterEventTrigger(_userToken, deviceUniqueKey);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Overwrites the counter file with timeElapsed as encrypted decimal text; GetLastTimeCounter
    /// reads it back and GetTrialDaysLeft adds it to CurrentDate. A negative value is ignored and
    /// leaves the old file in place.
    /// </summary>
    public static void RegisterTimeCounter(long timeElapsed)
    {
        if (timeElapsed < 0)
        {
            return;
        }
        byte[] counter = LoginEncryption.EncryptStringToBytes_Aes
        (
            timeElapsed.ToString(),
            LoginEncryption.GetByteArrayFromHexString(trialKey),
            LoginEncryption.GetByteArrayFromHexString(trialIV)
        );
        LoginFileUtil.SaveFileAtPersistent(counter, timeCounterFileName);
    }

    /// <summary>
    /// Returns the stored counter, or 0 when no trial registry exists, when reading or decrypting
    /// throws, or when the text is not a number. Existence is tested on the registry file, not on
    /// the counter file itself.
    /// </summary>
    private static long GetLastTimeCounter()
    {
        if (LoginFileUtil.CheckFileExistanceAtPersistent(trialRegistryFileName))
        {
            byte[] counter = null;
            long timeElapsed = 0L;

            try
            {
                counter = LoginFileUtil.ReadFileAtPersistent(timeCounterFileName);
                if (!long.TryParse
                    (
                        LoginEncryption.DecryptStringFromBytes_Aes
                        (
                            counter,
                            LoginEncryption.GetByteArrayFromHexString(trialKey),
                            LoginEncryption.GetByteArrayFromHexString(trialIV)
                        ),
                        out timeElapsed
                    )
                )
                {
                    timeElapsed = 0L;
                    UnifyDebugger.LogError("Unexpected error. Stored update data is corrupted.");
                }
            }
            catch (Exception ex)
            {
                UnifyDebugger.Log("Error: " + ex.Message);
                return 0L;
            }

            return timeElapsed;
        }

        return 0L;
    }
    #endregion

    #region PRIVATE VALIDATION FILE UPDATING
    /// <summary>
    /// Starts a download into persistentDataPath when the controller is in STANDBY and its server
    /// version differs from currentVersion, and returns true only then. A differing version while
    /// the controller is in another state, a matching version, a missing controller or a web build
    /// all return false after a log line.
    /// </summary>
    private static bool UpdateFile(int currentVersion)
    {
        if (!Application.isWebPlayer)
        {
            if (LoginUpdateController.instance != null)
            {
                if (LoginUpdateController.instance.state == LoginUpdateController.DownloadState.STANDBY &&
                    LoginUpdateController.instance.currentServerVersion != currentVersion)
                {
                    LoginUpdateController.instance.StartUpdate(Application.persistentDataPath);
                    // Makes later loads expect group files in the persistent folder.
                    newFilesDownloaded = true;
                    return true;
                }
                else if (LoginUpdateController.instance.currentServerVersion != currentVersion)
                {
                    UnifyDebugger.LogWarning("Login Update Controller could not be found.");
                }
                else
                {
                    UnifyDebugger.Log("Validation file is up-to-date.");
                }
            }
            else
            {
                UnifyDebugger.LogError("UpdateFile: LoginUpdateController instance could not be found.");
            }
        }
        else
        {
            UnifyDebugger.LogError("UpdateFile being called on a WebBuild.");
        }

        return false;
    }
    #endregion

    #region PRIVATE FILE MANAGEMENT METHODS
    /// <summary>
    /// Reads the whole file and hands it to GetEncriptedStringFromBytes; a read error is logged and
    /// gives null.
    /// </summary>
    private static string GetEncriptedStringFromFile(string filePath)
    {
        string content = null;
        byte[] loadedFile = null;
        try
        {
            loadedFile = File.ReadAllBytes(filePath);
        }
        catch (Exception ex)
        {
            UnifyDebugger.Log("Error: " + ex.Message);
            return null;
        }

        return loadedFile == null ? null : GetEncriptedStringFromBytes(loadedFile);
    }
    /// <summary>
    /// Checks and decrypts a file laid out as a 256-byte signature followed by a signed block of a
    /// 32-byte peer public key, a 16-byte IV and the AES ciphertext. The signature covers the whole
    /// signed block. When it verifies, the AES key is the MD5 of the Curve25519 shared secret
    /// between privateKey and the peer key, 16 bytes long. Returns null on a failed signature or
    /// any exception.
    /// </summary>
    private static string GetEncriptedStringFromBytes(byte[] inputDocument)
    {
        string content = null;
        try
        {
            byte[] signature = new byte[64 * 2 * 2]; //(sign2 + sign1 + sizeParam) * sizeof(short)
            // A 1,000-byte input leaves 744 signed bytes and 696 bytes of ciphertext; an input
            // under 304 bytes makes a negative array size, which throws and returns null.
            byte[] contentSignature = new byte[inputDocument.Length - signature.Length];
            byte[] ivSignature = new byte[16];
            byte[] peerSignature = new byte[32];
            byte[] encryptedContent = new byte[contentSignature.Length - (peerSignature.Length + ivSignature.Length)];
            byte[] aesKey = null;

            Array.Copy(inputDocument, 0, signature, 0, signature.Length);
            Array.Copy(inputDocument, signature.Length, contentSignature, 0, contentSignature.Length);
            Array.Copy(contentSignature, 0, peerSignature, 0, peerSignature.Length);
            Array.Copy(contentSignature, peerSignature.Length, ivSignature, 0, ivSignature.Length);
            Array.Copy(contentSignature, peerSignature.Length + ivSignature.Length, encryptedContent, 0, encryptedContent.Length);
            MD5 MD5Hash = new MD5CryptoServiceProvider();

            if (LoginEncryption.RSACheckSignedData(contentSignature,
                            signature,
                            LoginEncryption.GetByteArrayFromHexString(publicSignatureKey)))
            {
                aesKey = MD5Hash.ComputeHash(Curve25519.GetSharedSecret(LoginEncryption.GetByteArrayFromHexString(privateKey), peerSignature));
                content = LoginEncryption.DecryptStringFromBytes_Aes(encryptedContent, aesKey, ivSignature);
            }
        }
        catch (Exception ex)
        {
            UnifyDebugger.LogError("Error: " + ex.Message);
            return null;
        }

        return content;
    }

    private static byte[] GetEncriptedBytesFromFile(string filePath)
    {
        string content = null;
        byte[] loadedFile = null;
        try
        {
            loadedFile = File.ReadAllBytes(filePath);
        }
        catch (Exception ex)
        {
            UnifyDebugger.Log("Error: " + ex.Message);
            return null;
        }

        return loadedFile == null ? null : GetEncriptedBytesFromBytes(loadedFile);
    }
    /// <summary>
    /// Same layout and checks as GetEncriptedStringFromBytes, but returns decrypted bytes for the
    /// binary group files.
    /// </summary>
    private static byte[] GetEncriptedBytesFromBytes(byte[] inputDocument)
    {
        byte[] content = null;
        try
        {
            byte[] signature = new byte[64 * 2 * 2]; //(sign2 + sign1 + sizeParam) * sizeof(short)
            byte[] contentSignature = new byte[inputDocument.Length - signature.Length];
            byte[] ivSignature = new byte[16];
            byte[] peerSignature = new byte[32];
            byte[] encryptedContent = new byte[contentSignature.Length - (peerSignature.Length + ivSignature.Length)];
            byte[] aesKey = null;

            Array.Copy(inputDocument, 0, signature, 0, signature.Length);
            Array.Copy(inputDocument, signature.Length, contentSignature, 0, contentSignature.Length);
            Array.Copy(contentSignature, 0, peerSignature, 0, peerSignature.Length);
            Array.Copy(contentSignature, peerSignature.Length, ivSignature, 0, ivSignature.Length);
            Array.Copy(contentSignature, peerSignature.Length + ivSignature.Length, encryptedContent, 0, encryptedContent.Length);
            MD5 MD5Hash = new MD5CryptoServiceProvider();

            if (LoginEncryption.RSACheckSignedData(contentSignature,
                            signature,
                            LoginEncryption.GetByteArrayFromHexString(publicSignatureKey)))
            {
                aesKey = MD5Hash.ComputeHash(Curve25519.GetSharedSecret(LoginEncryption.GetByteArrayFromHexString(privateKey), peerSignature));
                content = LoginEncryption.DecryptBytesFromBytes_Aes(encryptedContent, aesKey, ivSignature);
            }
        }
        catch (Exception ex)
        {
            UnifyDebugger.Log("Error: " + ex.Message);
            return null;
        }

        return content;
    }
    #endregion

    #region REQUEST CORUTINES
    public void StartVersionControlCoroutine()
    {
        StartCoroutine(WebGetVersionControl());
    }

    public void StartFileCoroutine(string groupName)
    {
        StartCoroutine(WebGetFile(groupName));
    }

    /// <summary>
    /// Fetches the control file from the build's StreamingAssets web folder and passes its text
    /// straight to the parser, so control files for web builds must be plain XML rather than the
    /// signed layout. On success the component is destroyed; on error only a log line is written
    /// and _versionControllLoaded stays false.
    /// </summary>
    IEnumerator WebGetVersionControl()
    {
        string path = Application.dataPath + "/StreamingAssets/" + webValidationFolderName + "/" + versionControlFileName + fileExtension;
        WWW www = new WWW(path);
        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            LoadVersionControlFile(www.text);
            GameObject.Destroy(this);
        }
        else
        {
            UnifyDebugger.Log("Error on loading web validation version controler file.");
        }
    }

    /// <summary>
    /// Same for one group file: the raw bytes go straight to the binary parser in LoadFile, and a
    /// failed request leaves _filesLoaded false.
    /// </summary>
    IEnumerator WebGetFile(string groupName)
    {
        string path = Application.dataPath + "/StreamingAssets/" + webValidationFolderName + "/" + validationFileName + "/" + groupName + fileExtension;
        WWW www = new WWW(path);
        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            LoadFile(www.bytes);
            GameObject.Destroy(this);
        }
        else
        {
            UnifyDebugger.Log("Error on loading web validation file.");
        }
    }
    #endregion
}
