using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 
/// Public class for platform register data operations.
/// Behaviour actions, Logic actions and Generic Functions.
/// 
/// </summary>
public class RegisterManager : MonoBehaviour
{
	// ----------------------------------------
	// Register Manager data members
	// ----------------------------------------

	/// <summary>
	/// The user registers database table name.
	/// </summary>
	public const string regDatabaseTableName = "UserRegisters";

	/// <summary>
	/// The system registers database table name.
	/// </summary>
	public const string sysDatabaseTableName = "SystemRegisters";

	/// <summary>
	/// The user register prefs key prefix for saving/loading as a Player Prefs property.
	/// </summary>
	public const string regPrefsKeyPrefix = "UserRegKey#";

	/// <summary>
	/// The system register prefs key prefix for saving/loading as a Player Prefs property.
	/// </summary>
	public const string sysPrefsKeyPrefix = "SystemRegKey#";

	/// <summary>
	/// The user-defined aliases list as a prefs key prefix for saving user-defined aliases.
	/// </summary>
	public const string aliasPrefsKeyPrefix = "AliasRegKey#";

	/// <summary>
	/// The notify change event invoker for existing registers.
	/// </summary>
	private static EventHandler<EventArgs> regChangedInvoker = null;

	/// <summary>
	/// The register list.
	/// </summary>
	private static List<RegisterData> _regList;

	/// <summary>
	/// The register list.
	/// </summary>
	private static List<RegisterData> regList
	{
		// Every access re-reads the register XML. Callers that use regList more than once read the
		// file each time.
		get
		{
			return RegisterManagerFileUtil.ReadXML();
		}
	}
	/// <summary>
	/// The notify change event for existing registers.
	/// </summary>
	public static event EventHandler<EventArgs> regChangedEvent
	{
		add
		{
			regChangedInvoker += value;
		}
		remove
		{
			regChangedInvoker -= value;
		}
	}
	// ----------------------------------------
	// Register Manager methods
	// ----------------------------------------

	#region Save Register Operations
	private const string saveRegisterActionName = "Save Register (Simple)";
	private const string saveRegisterActionDesc = "Saves a value to the specified register.";
	private const string saveRegisterActionParam0 = "Key";
	private const string saveRegisterActionParam1 = "Value";
	/// <summary>
	/// Saves the register using specified key to a value passed as argument. Default version.
	/// </summary>
	/// <param name="key">The register key.</param>
	/// <param name="value">The data to store.</param>
	[SuperTriggerAction(saveRegisterActionName, saveRegisterActionDesc, saveRegisterActionParam0, saveRegisterActionParam1)]
	public static void SaveRegister(string key, string value)
	{
		SaveRegisterValue(key, value, 0, 0);
	}

	private const string saveRegisterListActionName = "Save Register (List)";
	private const string saveRegisterListActionDesc = "Saves a value to the specified register index (1..N).";
	private const string saveRegisterListActionParam0 = "Key";
	private const string saveRegisterListActionParam1 = "Value";
	private const string saveRegisterListActionParam2 = "Index";
	/// <summary>
	/// Saves the register using specified key to a value passed as argument and specified index. List version.
	/// </summary>
	/// <param name="key">The register key.</param>
	/// <param name="value">The data to store.</param>
	/// <param name="index">The index (vertical) in the register to save the data.</param>
	[SuperTriggerAction(saveRegisterListActionName, saveRegisterListActionDesc, saveRegisterListActionParam0, saveRegisterListActionParam1, saveRegisterListActionParam2)]
	public static void SaveRegisterList(string key, string value, int index)
	{
		// The list index is 1-based and maps to column index-1 on line 0. For example, index 3 is
		// stored under "_i0_j2".
		SaveRegisterValue(key, value, 0, index - 1);
	}

	private const string saveRegisterMatrixActionName = "Save Register (Matrix)";
	private const string saveRegisterMatrixActionDesc = "Saves a value to the specified register indexes (1..N).";
	private const string saveRegisterMatrixActionParam0 = "Key";
	private const string saveRegisterMatrixActionParam1 = "Value";
	private const string saveRegisterMatrixActionParam2 = "Line";
	private const string saveRegisterMatrixActionParam3 = "Column";
	/// <summary>
	/// Saves the register using specified key to a value passed as argument and specified double indexes. Matrix version.
	/// </summary>
	/// <param name="key">The register key.</param>
	/// <param name="value">The data to store.</param>
	/// <param name="line">The line index (vertical) in the register to save the data.</param>
	/// <param name="column">The column index (horizontal) in the register to save the data.</param>
	[SuperTriggerAction(saveRegisterMatrixActionName, saveRegisterMatrixActionDesc, saveRegisterMatrixActionParam0, saveRegisterMatrixActionParam1, saveRegisterMatrixActionParam2, saveRegisterMatrixActionParam3)]
	public static void SaveRegisterMatrix(string key, string value, int line, int column)
	{
		// Line and column are both 1-based. Line 2, column 1 becomes "_i1_j0".
		SaveRegisterValue(key, value, line - 1, column - 1);
	}

	/// <summary>
	/// Sets a register (or user-defined alias location) with the specified key and with the specified value.
	/// </summary>
	/// <param name="key">The register key.</param>
	/// <param name="value">The data to store.</param>
	/// <param name="iIndex">The line index (vertical) in the register to save the data.</param>
	/// <param name="jIndex">The column index (horizontal) in the register to save the data.</param>
	private static void SaveRegisterValue(string key, string value, int iIndex, int jIndex)
	{
		// Only registers declared in the register list can be written. Unknown keys are dropped
		// without notice.
		if (string.IsNullOrEmpty(key)) return;

		// Try to find a matching register in the global register list
		var reg = regList.FirstOrDefault(regData => regData.key == key);
		if (reg == null) return;

		// Register properties/PlayerPrefs key format:
		// "UserRegKey#{key}_i0_j0_@{locationKeyScope}"
		string regKey = RegisterManager.regPrefsKeyPrefix + key + "_i" + iIndex + "_j" + jIndex
			+ "_@" + GetCurrentRegKeyLocation(reg.scope);

		// The scope location is part of the prefs key, so the same register holds separate values
		// per app, package, chapter, content or page. Without an AppController the location is
		// empty and the key ends in "_@".
		UnifyDebugger.Log("--saving reg to key: " + regKey);

		// Set the register property value
		PlayerPrefs.SetString(regKey, value);

		// Raise registers event
		if (regChangedInvoker != null)
			regChangedInvoker(null, EventArgs.Empty);
	}
	#endregion

	#region Load Register Operations
	private const string loadRegisterActionName = "Load Register (Simple)";
	private const string loadRegisterActionDesc = "Reads a value from the specified register.";
	private const string loadRegisterActionParam0 = "Key";
	/// <summary>
	/// Loads the register data from the register list using the specified key. Default version.
	/// </summary>
	/// <param name="key">The register key.</param>
	/// <returns>The register value as a string.</returns>
	[SuperTriggerAction(loadRegisterActionName, loadRegisterActionDesc, loadRegisterActionParam0)]
	public static string LoadRegister(string key)
	{
		return LoadRegisterValue(key, 0, 0);
	}

	private const string loadRegisterListActionName = "Load Register (List)";
	private const string loadRegisterListActionDesc = "Reads a value from the specified register index (1..N).";
	private const string loadRegisterListActionParam0 = "Key";
	private const string loadRegisterListActionParam1 = "Index";
	/// <summary>
	/// Loads the register data from the register list using the specified key and offset index. List version.
	/// </summary>
	/// <param name="key">The register key.</param>
	/// <param name="index">The index (horizontal) in the register to save the data.</param>
	/// <returns>The register value as a string.</returns>
	[SuperTriggerAction(loadRegisterListActionName, loadRegisterListActionDesc, loadRegisterListActionParam0, loadRegisterListActionParam1)]
	public static string LoadRegisterList(string key, int index)
	{
		// Same index convention as SaveRegisterList, so a value saved at index N is read back at
		// index N.
		return LoadRegisterValue(key, 0, index - 1);
	}

	private const string loadRegisterMatrixActionName = "Load Register (Matrix)";
	private const string loadRegisterMatrixActionDesc = "Reads a value from the specified register indexes (1..N).";
	private const string loadRegisterMatrixActionParam0 = "Key";
	private const string loadRegisterMatrixActionParam1 = "Line";
	private const string loadRegisterMatrixActionParam2 = "Column";
	/// <summary>
	/// Loads the register data from the register list using the specified key and offset indexes. Matrix version.
	/// </summary>
	/// <param name="key">The register key.</param>
	/// <param name="line">The line index (vertical) in the register to read.</param>
	/// <param name="column">The column index (horizontal) in the register to read.</param>
	/// <returns></returns>
	[SuperTriggerAction(loadRegisterMatrixActionName, loadRegisterMatrixActionDesc, loadRegisterMatrixActionParam0, loadRegisterMatrixActionParam1, loadRegisterMatrixActionParam2)]
	public static string LoadRegisterMatrix(string key, int line, int column)
	{
		return LoadRegisterValue(key, line - 1, column - 1);
	}

	/// <summary>
	/// Loads the register data from the register list using the specified key and offset indexes.
	/// </summary>
	/// <param name="key">The register key.</param>
	/// <param name="iIndex">The line index (vertical) in the register to save the data.</param>
	/// <param name="jIndex">The column index (horizontal) in the register to save the data.</param>
	/// <returns></returns>
	private static string LoadRegisterValue(string key, int iIndex, int jIndex)
	{
		// Every failure path returns an empty string, never null.
		string value = string.Empty;

		// Input argument checks
		if (string.IsNullOrEmpty(key)) return value;

		// Try to find a matching register in the global register list
		var reg = regList.FirstOrDefault(regData => regData.key == key);
		if (reg == null) return value;

		string regKey = RegisterManager.regPrefsKeyPrefix + key + "_i" + iIndex + "_j" + jIndex
			+ "_@" + GetCurrentRegKeyLocation(reg.scope);

		// Lookup order: the scoped prefs value first, then a prefs value stored under the bare
		// prefixed key, then the runtime default for the current page or location, and finally the
		// declared default when no AppController exists.
		try
		{
			// PlayerPrefs properties format "UserRegKey#{key}_i0_j0_@{locationKeyScope}"
			if (PlayerPrefs.HasKey(regKey))
				value = PlayerPrefs.GetString(regKey);
			else if (PlayerPrefs.HasKey(RegisterManager.regPrefsKeyPrefix + key))
				value = PlayerPrefs.GetString(RegisterManager.regPrefsKeyPrefix + key);
			else
			{
				if (AppController.instance != null)
				{
					if (reg.scope == RegisterScope.PAGE)
					{
						// Page defaults come from the current page's PagePropertiesBehaviour. This
						// assumes a current page exists, and any null falls to the catch.
						var pagePropsBeh = AppController.CurrentPage.PageTransform.GetComponent<PagePropertiesBehaviour>();
						var runtimeReg = pagePropsBeh.pageRegisterData.Find(regData => regData.key == reg.key);
						if (runtimeReg != null)
							value = runtimeReg.values[iIndex * runtimeReg.valuesColumnCount + jIndex];
					}
					else
					{
						string location = GetCurrentRegKeyLocation(reg.scope);
						var runtimeReg = RegisterManagerFileUtil.ReadRuntimeVariablesXML().FirstOrDefault(regData => regData.key == key && regData.location == location);
						if (runtimeReg != null)
							value = runtimeReg.values[iIndex * runtimeReg.valuesColumnCount + jIndex];
					}
				}
				else
					value = reg.values[iIndex * reg.valuesColumnCount + jIndex];
			}
		}
		catch (Exception)
		{
			value = string.Empty;
		}

		UnifyDebugger.Log("Loaded register \"" + regKey + "\" the value \"" + value + "\"");

		// Return register contained data as a string
		return value;
	}

	/// <summary>
	/// Tries to fetch the "current register key location" that registers will use to set/get from/to other locations.
	/// Helper method to translate location keys (e.g. @App)
	/// </summary>
	/// <param name="registerScope">The location type to translate to register prefs key.</param>
	/// <returns>The translated register prefs key or an empty string or null.</returns>
	private static string GetCurrentRegKeyLocation(RegisterScope registerScope)
	{
		string currentLocKey = string.Empty;

		// With no AppController the location is empty, so save and load still agree on the key.
		if (AppController.instance == null) return currentLocKey;

		try
		{
			int slashIndex;
			switch (registerScope)
			{
				case RegisterScope.APP:
					// APP uses the first path segment. For example, "a/b/c" gives "a". A location
					// without "/" is the app root or, before a location opens, empty: both give the
					// app's prefix, as OpenLocation reads an empty location.
					slashIndex = AppController.CurrentLocation.IndexOf("/");
					if (slashIndex >= 0)
						currentLocKey = AppController.CurrentLocation.Substring(0, slashIndex);
					else
						currentLocKey = AppController.CurrentApp.data.prefix;
					break;

				case RegisterScope.PACKAGE:
					currentLocKey = AppController.CurrentPackage.uri.First();
					break;
				case RegisterScope.CHAPTER:
					currentLocKey = AppController.CurrentChapter.uri.First();
					break;

				case RegisterScope.CONTENT:
					// CONTENT removes the last segment, so "a/b/c" gives "a/b". A location without
					// "/" makes Substring throw; the exception is logged and the key stays empty.
					currentLocKey = AppController.CurrentLocation.Substring(0, AppController.CurrentLocation.LastIndexOf("/"));
					break;

				case RegisterScope.PAGE:
					currentLocKey = AppController.CurrentLocation;
					break;
			}
		}
		catch (Exception e)
		{
			UnifyDebugger.LogException(e);
		}

		return currentLocKey;
	}
	#endregion

	#region SaveSimple/LoadSimple by Name Operations
	private const string saveRegisterByNameActionName = "Save Register by Name (Simple)";
	private const string saveRegisterByNameActionDesc = "Saves a value to the specified register.";
	private const string saveRegisterByNameActionParam0 = "Name";
	private const string saveRegisterByNameActionParam1 = "Value";
	/// <summary>
	/// Saves the register using specified name to a value passed as argument. Default version.
	/// </summary>
	/// <param name="name">The register name.</param>
	/// <param name="value">The data to store.</param>
	[SuperTriggerAction(saveRegisterByNameActionName, saveRegisterByNameActionDesc, saveRegisterByNameActionParam0, saveRegisterByNameActionParam1)]
	public static void SaveRegisterByName(string name, string value)
	{
		// When no register has this name, keyName is null and SaveRegister ignores it. If several
		// share a name, the first match is used.
		string keyName = regList.Where(regData => regData.name == name).Select(regData => regData.key).FirstOrDefault();
		SaveRegister(keyName, value);
	}

	private const string saveRegisterListByNameActionName = "Save Register by Name (List)";
	private const string saveRegisterListByNameActionDesc = "Saves a value to the specified register index (1..N).";
	private const string saveRegisterListByNameActionParam0 = "Name";
	private const string saveRegisterListByNameActionParam1 = "Value";
	private const string saveRegisterListByNameActionParam2 = "Index";
	/// <summary>
	/// Saves the register using specified name to a value passed as argument and specified index. List version.
	/// </summary>
	/// <param name="name">The register name.</param>
	/// <param name="value">The data to store.</param>
	/// <param name="index">The index (vertical) in the register to save the data.</param>
	[SuperTriggerAction(saveRegisterListByNameActionName, saveRegisterListByNameActionDesc, saveRegisterListByNameActionParam0, saveRegisterListByNameActionParam1)]
	public static void SaveRegisterListByName(string name, string value, int index)
	{
		string keyName = regList.Where(regData => regData.name == name).Select(regData => regData.key).FirstOrDefault();
		SaveRegisterList(keyName, value, index);
	}

	private const string saveRegisterMatrixByNameActionName = "Save Register by Name (Matrix)";
	private const string saveRegisterMatrixByNameActionDesc = "Saves a value to the specified register indexes (1..N).";
	private const string saveRegisterMatrixByNameActionParam0 = "Name";
	private const string saveRegisterMatrixByNameActionParam1 = "Value";
	private const string saveRegisterMatrixByNameActionParam2 = "Line";
	private const string saveRegisterMatrixByNameActionParam3 = "Column";
	/// <summary>
	/// Saves the register using specified name to a value passed as argument and specified double indexes. Matrix version.
	/// </summary>
	/// <param name="name">The register name.</param>
	/// <param name="value">The data to store.</param>
	/// <param name="line">The line index (vertical) in the register to save the data.</param>
	/// <param name="column">The column index (horizontal) in the register to save the data.</param>
	[SuperTriggerAction(saveRegisterMatrixByNameActionName, saveRegisterMatrixByNameActionDesc, saveRegisterMatrixByNameActionParam0, saveRegisterMatrixByNameActionParam1, saveRegisterMatrixByNameActionParam2)]
	public static void SaveRegisterMatrixByName(string name, string value, int line, int column)
	{
		string keyName = regList.Where(regData => regData.name == name).Select(regData => regData.key).FirstOrDefault();
		SaveRegisterMatrix(keyName, value, line, column);
	}

	private const string loadRegisterByNameActionName = "Load Register by Name (Simple)";
	private const string loadRegisterByNameActionDesc = "Reads a value from the specified register.";
	private const string loadRegisterByNameActionParam0 = "Name";
	/// <summary>
	/// Loads the register data from the register list using the specified name. Default version.
	/// </summary>
	/// <param name="name">The register name.</param>
	/// <returns>The register value as a string.</returns>
	[SuperTriggerAction(loadRegisterByNameActionName, loadRegisterByNameActionDesc, loadRegisterByNameActionParam0)]
	public static string LoadRegisterByName(string name)
	{
		// An unknown name returns an empty string because LoadRegisterValue rejects a null key.
		string keyName = regList.Where(regData => regData.name == name).Select(regData => regData.key).FirstOrDefault();
		return LoadRegister(keyName);
	}

	private const string loadRegisterListByNameActionName = "Load Register by Name (List)";
	private const string loadRegisterListByNameActionDesc = "Reads a value from the specified register index (1..N).";
	private const string loadRegisterListByNameActionParam0 = "Name";
	private const string loadRegisterListByNameActionParam1 = "Index";
	/// <summary>
	/// Loads the register data from the register list using the specified name and offset index. List version.
	/// </summary>
	/// <param name="name">The register name.</param>
	/// <param name="index">The index (horizontal) in the register to save the data.</param>
	/// <returns>The register value as a string.</returns>
	[SuperTriggerAction(loadRegisterListByNameActionName, loadRegisterListByNameActionDesc, loadRegisterListByNameActionParam0, loadRegisterListByNameActionParam1)]
	public static string LoadRegisterListByName(string name, int index)
	{
		string keyName = regList.Where(regData => regData.name == name).Select(regData => regData.key).FirstOrDefault();
		return LoadRegisterList(keyName, index);
	}

	private const string loadRegisterMatrixByNameActionName = "Load Register by Name (Matrix)";
	private const string loadRegisterMatrixByNameActionDesc = "Reads a value from the specified register indexes (1..N).";
	private const string loadRegisterMatrixByNameActionParam0 = "Name";
	private const string loadRegisterMatrixByNameActionParam1 = "Line";
	private const string loadRegisterMatrixByNameActionParam2 = "Column";
	/// <summary>
	/// Loads the register data from the register list using the specified name and offset indexes. Matrix version.
	/// </summary>
	/// <param name="name">The register name.</param>
	/// <param name="line">The line index (vertical) in the register to read.</param>
	/// <param name="column">The column index (horizontal) in the register to read.</param>
	/// <returns></returns>
	[SuperTriggerAction(loadRegisterMatrixByNameActionName, loadRegisterMatrixByNameActionDesc, loadRegisterMatrixByNameActionParam0, loadRegisterMatrixByNameActionParam1, loadRegisterMatrixByNameActionParam2)]
	public static string LoadRegisterMatrixByName(string name, int line, int column)
	{
		string keyName = regList.Where(regData => regData.name == name).Select(regData => regData.key).FirstOrDefault();
		return LoadRegisterMatrix(keyName, line, column);
	}
	#endregion

	#region System Registers
	/// <summary>
	/// Saves a custom system register (very unusual, look method LoadSystemRegister).
	/// </summary>
	/// <param name="key">The register key.</param>
	/// <param name="value">The data to store.</param>
	public static void SaveSystemRegister(string key, string value)
	{
		// System registers are written under their own prefix, so they cannot collide with user
		// registers.
		if (!string.IsNullOrEmpty(key))
			PlayerPrefs.SetString(RegisterManager.sysPrefsKeyPrefix + key, value);
	}

	private const string loadSystemRegisterActionName = "Load System Register";
	private const string loadSystemRegisterActionDesc = "Loads a value from the system register.\n" +
		"Available options include: (case insensitive)\n" +
		"- UserLoginKeyHash\n" +
		"- PackageName\n" +
		"- ChapterName\n" +
		"- ContentName\n" +
		"- PageIndex\n" +
		"- DeviceID\n" +
		"- AppBundleID\n" +
		"- IsApplicationFirstRun\n" +
		"- IsApplicationVersionFirstRun";
	private const string loadSystemRegisterActionParam0 = "Key";
	/// <summary>
	/// Loads a system register value.
	/// </summary>
	/// <param name="key">The register key.</param>
	/// <returns>The register value.</returns>
	[SuperTriggerAction(loadSystemRegisterActionName, loadSystemRegisterActionDesc, loadSystemRegisterActionParam0)]
	public static string LoadSystemRegister(string key)
	{
		// Matching is case-insensitive. A null key throws here. Boolean results are lowercase
		// "true" or "false".
		switch (key.ToLower())
		{
			case "userloginkeyhash":
				return SystemActions.GetUserLoginKeyHash();
			case "packagename":
				return SystemActions.GetPackageName();
			case "chaptername":
				return SystemActions.GetChapterName();
			case "contentname":
				return SystemActions.GetContentName();
			case "pageindex":
				return System.Convert.ToString(SystemActions.GetPageIndex());
			case "deviceid":
				return SystemActions.GetDeviceID();
			case "appbundleid":
				return SystemActions.GetAppBundleID();
			case "isapplicationfirstrun":
				bool appFirstRun = SystemActions.GetApplicationFirstRun();
				return System.Convert.ToString(appFirstRun).ToLower();
			case "isapplicationversionfirstrun":
				return System.Convert.ToString(SystemActions.GetApplicationVersionFirstRun()).ToLower();
		}

		// Names not built in fall back to values stored by SaveSystemRegister, with the case
		// exactly as given.
		return PlayerPrefs.GetString(sysPrefsKeyPrefix + key, string.Empty);
	}
	#endregion

	#region Aliases Registries Set/Load

	private const string setAliasActionName = "Set Alias";
	private const string setAliasActionDesc = "Overrides the default Alias location.";
	private const string setAliasActionParam0 = "Alias Name";
	private const string setAliasActionParam1 = "New Location";
	/// <summary>
	/// Sets a user-defined alias.
	/// </summary>
	/// <param name="key">The alias key.</param>
	/// <param name="value">The new location value.</param>
	[SuperTriggerAction(setAliasActionName, setAliasActionDesc, setAliasActionParam0, setAliasActionParam1)]
	public static void SetAlias(string key, string value)
	{
		if (!string.IsNullOrEmpty(key))
			PlayerPrefs.SetString(RegisterManager.aliasPrefsKeyPrefix + key, value);
	}

	private const string getAliasActionName = "Get Alias";
	private const string getAliasActionDesc = "Returns the current Alias location (or the default location).";
	private const string getAliasActionParam0 = "Alias Name";
	private const string getAliasActionParam1 = "Should Get Default Instead";
	/// <summary>
	/// Gets a user-defined alias.
	/// </summary>
	/// <param name="key">The alias key.</param>
	/// <param name="getDefault">If true returns the default alias, else it will try to get a user-defined alias from PlayerPrefs, or even the default value if user did not define any.</param>
	/// <returns>The alias location.</returns>
	[SuperTriggerAction(getAliasActionName, getAliasActionDesc, getAliasActionParam0, getAliasActionParam1)]
	public static string GetAlias(string key, bool getDefault)
	{
		// A stored empty string counts as unset, so the default from aliasMap is used instead.
		string ret = PlayerPrefs.GetString(RegisterManager.aliasPrefsKeyPrefix + key, string.Empty);

		// If empty or explicitly user wants to get default, try to get default value
		if (getDefault || string.IsNullOrEmpty(ret))
		{
			// If no default exists, the stored value (possibly empty) is returned unchanged.
			if (AppController.instance != null && AppController.instance.aliasMap.ContainsKey(key))
				ret = AppController.instance.aliasMap[key];
		}

		return ret;
	}
	#endregion

	#region Register Utils
	/// <summary>
	/// Tries to initialize data using game initial properties.
	/// </summary>
	public static void InitRegisterDataIfPossible()
	{
		var aRegMap = RegisterManagerFileUtil.ImportInitData();
		if (aRegMap.Count == 0) return;

		bool ModeLoadOnce = false;
		bool canLoadData = true;

		// LoadOnce is true only for a case-insensitive "true". It is itself sent through
		// SaveRegisterByName like any other entry, which does nothing unless a register has that
		// name.
		if (aRegMap.ContainsKey("LoadOnce"))
			ModeLoadOnce = aRegMap["LoadOnce"].ToLower() == bool.TrueString.ToLower();

		if (ModeLoadOnce)
		{
			// The flag is set and saved before the import, so init data is applied at most once
			// per install, even if the import later fails.
			if (PlayerPrefs.GetInt("RegisterManager.LoadOnce", 0) == 0)
			{
				PlayerPrefs.SetInt("RegisterManager.LoadOnce", 1);
				PlayerPrefs.Save();
			}
			else
				canLoadData = false;
		}

		if (canLoadData)
		{
			foreach (var entry in aRegMap)
				SaveRegisterByName(entry.Key, entry.Value);
		}
	}
	#endregion
}
