/*
 * Holds the app configuration read from a Master XML document in process-wide static state, and
 * writes edited values back to that document. LoadMasterXml passes the text to ParseMasterXml,
 * which rebuilds the book, notebook, subject, path and setting collections. Until that has run,
 * the dictionaries are null: path getters return null, GetSetting returns an empty string, and
 * setters that touch a dictionary throw. Most typed properties are thin views over the string
 * settings dictionary, parsing on every get and formatting on every set. UpdateMasterXml reopens
 * the file on disk, copies the current dictionary, navigation enums and notebook states into it,
 * saves it and refreshes the download manager's cached text. CalculateMasterKey hashes parsed
 * values, and IsMasterKeyValid compares that hash with the stored Key.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

/// <summary>
/// Static class that contains all values defined in Master.xml. There should only 
/// be one instance of this in the project. It should be accessed statically at all
/// times. This means that MasterData.BackgroundColor can be used etc.
/// </summary>
public static class MasterData
{
	#region Enums
	public enum PageOrientation
	{
		Portrait,
		Landscape
	}

	/// <summary>
	/// Member names are the exact strings BorderTapMode accepts; its getter compares them
	/// case-sensitively after trimming.
	/// </summary>
	public enum BorderTapModeEnum
	{
		None,
		Sides,
		TopCorner,
		BottomCorner
	}

	/// <summary>
	/// PageChangeMode parses these names case-insensitively, and its setter stores ToString, for
	/// example "Fade".
	/// </summary>
	public enum PageChangeModeEnum
	{
		Move,
		Jump,
		Fade
	}

	/// <summary>
	/// Shared by FlickOneFinger and FlickTwoFinger, which ParseMasterXml fills only from exact,
	/// case-sensitive member names.
	/// </summary>
	public enum NavigationFlickEnum
	{
		None,
		Page,
		Chapter,
		Both
	}

	public enum NavigationSwipeEnum
	{
		None,
		OneFinger,
		TwoFinger,
		Hybrid
	}

	public enum AutoLoadSidePageEnum
	{
		None,
		Orientation
	}

	public enum MainNavigationDirectionEnum
	{
		Vertical,
		Horizontal
	}

	public enum NavigationStyleEnum
	{
		Nav_2D
	}

	public enum QRCodeURLFormat
	{
		HTTPS,
		HTTP
	}
	#endregion
	public static readonly string VersionNumber = "0.9";

	/// <summary>
	/// These navigation enums are plain fields set only inside ParseMasterXml from the matching
	/// setting strings, and written back by UpdateMasterXml. An unrecognized string leaves the
	/// previous value, which on the first load is the first member.
	/// </summary>
	public static AutoLoadSidePageEnum AutoLoadSidePage;
	public static NavigationFlickEnum FlickOneFinger;
	public static NavigationFlickEnum FlickTwoFinger;
	public static NavigationSwipeEnum SwipeMode;
	public static MainNavigationDirectionEnum MainNavigationDirection;
	public static NavigationStyleEnum NavigationStyle;
	public static bool TrialMode = true;
	/// <summary>
	/// Receives the parsed SleepTimeout value during ParseMasterXml; it is 0 when the text isn't an
	/// integer.
	/// </summary>
	public static int sleepTimeout;
	/// <summary>
	/// Writer settings used only by UpdateMasterXml; the static constructor fills them in before
	/// any member is used.
	/// </summary>
	public static XmlWriterSettings m_sXMLSettings = new XmlWriterSettings();
	/// <summary>
	/// One Book per /Master/App element, in document order; CalculateMasterKey depends on that
	/// order.
	/// </summary>
	public static List<Book> m_sBooks;
    /// <summary>
    /// Notebook lists keyed by the owning book's prefix, filled alongside m_sBooks.
    /// </summary>
    public static Dictionary<string, List<Notebook>> m_sNotebooks;
    public static List<Subject> m_sSubjects;
	
	public static string m_sChapterDef = "Chapter";
	public static  string m_sFrontDef = "Front";
	/// <summary>
	/// Holds the Server URL after a trailing slash and a platform folder have been appended;
	/// RemoteUrl keeps the raw text.
	/// </summary>
	public static string m_sRemoteUrl;
	/// <summary>
	/// KeyServer URL, always ending in a slash once parsed.
	/// </summary>
	public static string m_sRemoteKeyUrl;
	public static string m_sKeyServerAuth;
	public static string m_sServerAuth;
	
	/// <summary>
	/// A reference to the current book. 
	/// </summary>
	public static Book m_sCurrentBook;
	
	/// <summary>
	/// Indicates whether a Runtime exception is found
	/// </summary>
	public static bool runtimeExceptionFound;
	/// <summary>
	/// Runs before the first access to the class. It sets tab indentation, keeps the XML
	/// declaration, uses UTF-8 without a byte-order mark and CRLF line breaks. Newline characters
	/// inside text are written as character references, so they survive being read back.
	/// </summary>
	static MasterData()
	{
		m_sXMLSettings.Indent = true;
		m_sXMLSettings.IndentChars = "\t";
		m_sXMLSettings.OmitXmlDeclaration = false;
		m_sXMLSettings.Encoding = new System.Text.UTF8Encoding(false);
		m_sXMLSettings.NewLineHandling = NewLineHandling.Entitize;
		m_sXMLSettings.NewLineChars = "\r\n";
	}

	#region Directories
	/// <summary>
	/// Reads the Path named "Apps". It is null before parsing, and GetPath also returns null when
	/// no Path element has that name. The setter throws before parsing because the dictionary is
	/// null.
	/// </summary>
	public static string BookRootPath
	{
		get { return m_sPaths != null
				? GetPath("Apps")
				: null; }
		set { m_sPaths["Apps"] = value; }
	}

	public static string BundleRootPath
	{
		get { return m_sPaths != null
				? GetPath("Bundles")
				: null; }
		set { m_sPaths["Bundles"] = value; }
	}

	public static string BuildRootPath
	{
		get { return m_sPaths != null
				? GetPath("Build")
				: null; }
		set { m_sPaths["Build"] = value; }
	}

	public static string IconsRootPath
	{
		get { return m_sPaths != null
				? GetPath("Icons")
				: null; }
		set { m_sPaths["Icons"] = value; }
	}
	#endregion

	#region Test Settings
	/// <summary>
	/// Filled from Path elements, keyed by their name attribute; the value is the element text.
	/// </summary>
	private static Dictionary<string, string> m_sPaths;
	/// <summary>
	/// Maps each Settings child element name to its inner text. Every typed property below reads
	/// and writes through this map.
	/// </summary>
	private static Dictionary<string, string> m_sSettings;
	#endregion

	#region Settings

	public static string TemplateSceneName
	{
		get { return m_sSettings != null
				? GetSetting("TemplateSceneName")
				: null; }
		set { m_sSettings["TemplateSceneName"] = value; }
	}

	public static string LoginFeedbackMail
	{
		get { return m_sSettings != null
				? GetSetting("LoginFeedbackMail")
				: null; }
		set { m_sSettings["LoginFeedbackMail"] = value; }
	}

	public static string RuntimeSceneName
	{
		get { return m_sSettings != null 
				? GetSetting("RuntimeSceneName")
				: null; }
		set { m_sSettings["RuntimeSceneName"] = value; }
	}
	
	/// <summary>
	/// A missing or unreadable width or height gives 0 for that component. The setter truncates, so
	/// 1024.9 is stored as "1024".
	/// </summary>
	public static Vector2 PageDimensions
	{
		get
		{
			Vector2 dims = new Vector2();
			TryParseSetting("PageSizeW", out dims.x);
			TryParseSetting("PageSizeH", out dims.y);
			return dims;
		}
		set
		{
			m_sSettings["PageSizeW"] = ((int)value.x).ToString();
			m_sSettings["PageSizeH"] = ((int)value.y).ToString();
		}
	}

	public static Vector2 SidePageDimensions
	{
		get
		{
			Vector2 dims = new Vector2();
			TryParseSetting("SidePageSizeW", out dims.x);
			TryParseSetting("SidePageSizeH", out dims.y);
			return dims;
		}
		set
		{
			m_sSettings["SidePageSizeW"] = ((int)value.x).ToString();
			m_sSettings["SidePageSizeH"] = ((int)value.y).ToString();
		}
	}

	/// <summary>
	/// bool.TryParse ignores case, so "true" and "TRUE" both enable this. Missing or other text
	/// gives false. The setter writes "True" or "False", which read back the same.
	/// </summary>
	public static bool SidePageEnabled
	{
		get
		{
			bool enabled;
			bool.TryParse(GetSetting("SidePageEnabled"), out enabled);
			return enabled;
		}
		set { m_sSettings["SidePageEnabled"] = value.ToString(); }
	}
	
	/// <summary>
	/// The pattern finds the first four comma-separated digit runs, with or without parentheses.
	/// For example, "(000, 064, 128, 255)" becomes RGBA 0, 64, 128, 255. The byte casts are
	/// unchecked, so 300 wraps to 44. With no match, the result is opaque black.
	/// </summary>
	public static Color BackgroundColor
	{
		get
		{
			var regex = @"(\d+)\s*,\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)";
			Match m = Regex.Match(GetSetting("BackgroundColor"), regex);
			int r, g, b, a;

			if (m.Success &&
				int.TryParse(m.Groups[1].Value, out r) &&
				int.TryParse(m.Groups[2].Value, out g) &&
				int.TryParse(m.Groups[3].Value, out b) &&
				int.TryParse(m.Groups[4].Value, out a))
			{
				return new Color32((byte)r, (byte)g, (byte)b, (byte)a);
			}

			return Color.black;
		}
		set
		{
			// The Color32 conversion maps each channel to 0–255, and "d3" pads it to three digits.
			// A channel of 0 becomes "000" and 1 becomes "255", a form the getter's pattern reads
			// back.
			m_sSettings["BackgroundColor"] = String.Format("({0}, {1}, {2}, {3})", ((Color32)value).r.ToString("d3"),
				((Color32)value).g.ToString("d3"),
				((Color32)value).b.ToString("d3"),
				((Color32)value).a.ToString("d3"));
		}
	}

	public static bool LetterBox
	{
		get
		{
			bool enabled;
			bool.TryParse(GetSetting("LetterBox"), out enabled);
			return enabled;
		}
		set { m_sSettings["LetterBox"] = value.ToString(); }
	}

	/// <summary>
	/// Only the exact text "Landscape" after trimming gives Landscape. Anything else, including the
	/// empty string returned before parsing, gives Portrait.
	/// </summary>
	public static PageOrientation ScreenOrientation
	{
		get
		{
			MasterData.PageOrientation orientation = MasterData.PageOrientation.Landscape;
			if (GetSetting("ScreenOrientation").Trim() == MasterData.PageOrientation.Landscape.ToString())
			{
				orientation = MasterData.PageOrientation.Landscape;
			}
			else
			{
				orientation = MasterData.PageOrientation.Portrait;
			}
			return orientation;
		}
		set { m_sSettings["ScreenOrientation"] = value.ToString(); }
	}

	public static bool ScreenshotsEnabled
	{
		get
		{
			bool enabled;
			bool.TryParse(GetSetting("ScreenshotsEnabled"), out enabled);
			return enabled;
		}
		set { m_sSettings["ScreenshotsEnabled"] = value.ToString(); }
	}

	/// <summary>
	/// Unparseable or missing text gives 0. The setter only overwrites an existing entry, so it
	/// cannot add this key.
	/// </summary>
	public static int ScreenshotCacheSize
	{
		get
		{
			int size;
			int.TryParse(GetSetting("ScreenshotCacheSize"), out size);
			return size;
		}
		set
		{
			if (m_sSettings.ContainsKey("ScreenshotCacheSize"))
			{
				m_sSettings["ScreenshotCacheSize"] = value.ToString();
			}
		}
	}
	
	/// <summary>
	/// The same rules apply as for ScreenshotCacheSize: missing text gives 0, and writes are
	/// ignored unless the key already exists.
	/// </summary>
	public static int PageCacheSize
	{
		get
		{
			int size;
			int.TryParse(GetSetting("PageCacheSize"), out size);
			return size;
		}
		set
		{
			if (m_sSettings.ContainsKey("PageCacheSize"))
			{
				m_sSettings["PageCacheSize"] = value.ToString();
			}
		}
	}

	/// <summary>
	/// A floor of 0.6 is applied on read and on write. A missing value parses to 0 and is returned
	/// as 0.6; assigning 0.2 stores 0.6.
	/// </summary>
	public static float ScreenshotDuration
	{
		get
		{
			float duration;
			TryParseSetting("ScreenshotDuration", out duration);
			if (duration < 0.6f) duration = 0.6f;
			return duration;
		}
		set
		{
			// ToString uses the current culture and may write a comma decimal mark;
			// TryParseSetting turns it back into a dot when reading.
			m_sSettings["ScreenshotDuration"] = Mathf.Max(0.6f, value).ToString();
		}
	}

	/// <summary>
	/// Part of the text hashed by CalculateMasterKey, so changing it changes the expected Key.
	/// </summary>
	public static string BundleId
	{
		get { return GetSetting("BundleId"); }
		set { m_sSettings["BundleId"] = value; }
	}

	public static string ProductName
	{
		get { return GetSetting("ProductName"); }
		set { m_sSettings["ProductName"] = value; }
	}

	public static bool Login
	{
		get
		{
			bool login;
			bool.TryParse(GetSetting("Login"), out login);
			return login;
		}
		set { m_sSettings["Login"] = value.ToString(); }
	}

	/// <summary>
	/// The stored hash that IsMasterKeyValid compares with CalculateMasterKey's result.
	/// </summary>
	public static string Key
	{
		get { return GetSetting("Key"); }
		set { m_sSettings["Key"] = value; }
	}

	/// <summary>
	/// Backed by the "SleepTimeout" entry. The setter only overwrites an existing entry;
	/// UpdateMasterXml is where a missing entry gets created.
	/// </summary>
	public static int DeviceSleepTimeout
	{
		get
		{
			int sleepTimeout;
			int.TryParse(GetSetting("SleepTimeout"), out sleepTimeout);
			return sleepTimeout;
		}
		set
		{
			if (m_sSettings.ContainsKey("SleepTimeout"))
			{
				m_sSettings["SleepTimeout"] = value.ToString();
			}
		}
	}

	public static bool IsScormActive
	{
		get
		{
			bool isScorm;
			bool.TryParse(GetSetting("IsScormActive"), out isScorm);
			return isScorm;
		}
		set { m_sSettings["IsScormActive"] = value.ToString(); }
	}

	public static bool UsesZoom
	{
		get
		{
			bool usesZoom;
			bool.TryParse(GetSetting("UsesZoom"), out usesZoom);
			return usesZoom;
		}
		set { m_sSettings["UsesZoom"] = value.ToString(); }
	}

	public static float ZoomPinchThreshold
	{
		get
		{
			float pinchThreshold;
			TryParseSetting("ZoomPinchThreshold", out pinchThreshold);
			return pinchThreshold;
		}
		set { m_sSettings["ZoomPinchThreshold"] = value.ToString(); }
	}

	public static float MaxZoom
	{
		get
		{
			float maxZoom;
			TryParseSetting("MaxZoom", out maxZoom);
			return maxZoom;
		}
		set { m_sSettings["MaxZoom"] = value.ToString(); }
	}
	public static bool DoubleTapZoomIn
	{
		get
		{
			bool doubleTapZoomIn;
			bool.TryParse(GetSetting("DoubleTapZoomIn"), out doubleTapZoomIn);
			return doubleTapZoomIn;
		}
		set { m_sSettings["DoubleTapZoomIn"] = value.ToString(); }
	}
	public static float DoubleTapZoomMultiplier
	{
		get
		{
			float doubleTapZoomMult;
			TryParseSetting("DoubleTapZoomMultiplier", out doubleTapZoomMult);
			return doubleTapZoomMult;
		}
		set { m_sSettings["DoubleTapZoomMultiplier"] = value.ToString(); }
	}

	public static float DoubleTapZoomRadius
	{
		get
		{
			float doubleTapZoomRadius;
			TryParseSetting("DoubleTapZoomRadius", out doubleTapZoomRadius);
			return doubleTapZoomRadius;
		}
		set { m_sSettings["DoubleTapZoomRadius"] = value.ToString(); }
	}
	/// <summary>
	/// Matching is case-sensitive after trimming, so "sides" logs an error and returns None. The
	/// empty string returned before parsing also takes that path.
	/// </summary>
	public static BorderTapModeEnum BorderTapMode
	{
		get
		{
			switch (GetSetting("BorderTapMode").Trim())
			{
				case "None":
					return BorderTapModeEnum.None;
				case "Sides":
					return BorderTapModeEnum.Sides;
				case "TopCorner":
					return BorderTapModeEnum.TopCorner;
				case "BottomCorner":
					return BorderTapModeEnum.BottomCorner;
			}
			UnifyDebugger.LogError("BorderTapMode in Master.XML has unrecognized value!!");
			return BorderTapModeEnum.None;
		}
		set { m_sSettings["BorderTapMode"] = value.ToString(); }
	}

	/// <summary>
	/// The text is lower-cased before matching, so "FADE" gives Fade. Unknown or empty text logs an
	/// error and falls back to Move.
	/// </summary>
	public static PageChangeModeEnum PageChangeMode
	{
		get
		{
			switch (GetSetting("PageChangeMode").Trim().ToLower())
			{
				case "move":
					return PageChangeModeEnum.Move;
				case "jump":
					return PageChangeModeEnum.Jump;
				case "fade":
					return PageChangeModeEnum.Fade;
			}
			UnifyDebugger.LogError("PageChangeMode in Master.XML has unrecognized value!!");
			return PageChangeModeEnum.Move;
		}
		set { m_sSettings["PageChangeMode"] = value.ToString(); }
	}

	public static Color PageChangeFadeColor
	{
		get
		{
			var regex = @"(\d+)\s*,\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)";
			var m = Regex.Match(GetSetting("PageChangeFadeColor"), regex);
			int r, g, b, a;

			if (m.Success &&
				int.TryParse(m.Groups[1].Value, out r) &&
				int.TryParse(m.Groups[2].Value, out g) &&
				int.TryParse(m.Groups[3].Value, out b) &&
				int.TryParse(m.Groups[4].Value, out a))
			{
				return new Color32((byte)r, (byte)g, (byte)b, (byte)a);
			}

			return Color.black;
		}
		set
		{
			m_sSettings["PageChangeFadeColor"] = String.Format("({0}, {1}, {2}, {3})", ((Color32)value).r.ToString("d3"),
				((Color32)value).g.ToString("d3"),
				((Color32)value).b.ToString("d3"),
				((Color32)value).a.ToString("d3"));
		}
	}
	public static float PageChangeFadeTime
	{
		get
		{
			float time;
			TryParseSetting("PageChangeFadeTime", out time);
			return time;
		}
		set { m_sSettings["PageChangeFadeTime"] = value.ToString(); }
	}
	public static float PageChangeFadeSpinnerDelay
	{
		get
		{
			float time;
			TryParseSetting("PageChangeFadeSpinnerDelay", out time);
			return time;
		}
		set { m_sSettings["PageChangeFadeSpinnerDelay"] = value.ToString(); }
	}
	public static float PageChangeFadeSpinnerAngle
	{
		get
		{
			float angle;
			TryParseSetting("PageChangeFadeSpinnerAngle", out angle);
			return angle;
		}
		set { m_sSettings["PageChangeFadeSpinnerAngle"] = value.ToString(); }
	}

	/// <summary>
	/// Matching ignores case. Unknown or empty text logs an error and gives Dark.
	/// </summary>
	public static UISplashScreen.ForegroundColor SplashscreenForeground
	{
		get
		{
			switch (GetSetting("SplashscreenForeground").Trim().ToLower())
			{
			case "light":
				return UISplashScreen.ForegroundColor.Light;
			case "dark":
				return UISplashScreen.ForegroundColor.Dark;
			}
			UnifyDebugger.LogError("SplashscreenForeground in Master.XML has unrecognized value!!");
			return UISplashScreen.ForegroundColor.Dark;
		}
		set { m_sSettings["SplashscreenForeground"] = value.ToString(); }
	}	
	
	/// <summary>
	/// bool.TryParse sets its out value to false on failure, so missing or unreadable text yields
	/// false despite the initial true.
	/// </summary>
	public static bool PoweredByAnimated
	{
		get
		{
			bool animated = true;
			bool.TryParse(GetSetting("PoweredByAnimated"), out animated);
			return animated;
		}
		set { m_sSettings["PoweredByAnimated"] = value.ToString(); }
	}

	/// <summary>
	/// Matching ignores case. Unknown text logs an error and falls back to Bottom.
	/// </summary>
	public static UISplashScreen.PoweredByPosition PoweredByPosition 
	{
		get
		{
			switch (GetSetting("PoweredByPosition").Trim().ToLower())
			{
			case "bottom":
				return UISplashScreen.PoweredByPosition.Bottom;
			case "right":
				return UISplashScreen.PoweredByPosition.Right;
			case "free":
				return UISplashScreen.PoweredByPosition.Free;
			}
			UnifyDebugger.LogError("PoweredByPosition in Master.XML has unrecognized value!!");
			return UISplashScreen.PoweredByPosition.Bottom;
		}
		set { m_sSettings["PoweredByPosition"] = value.ToString(); }
	}

	/// <summary>
	/// Matching ignores case and accepts none, ios, android or both. Any other text logs an error
	/// and gives None.
	/// </summary>
	public static AppController.OSStatusBar OSStatusBar 
	{
		get
		{
			switch (GetSetting("OSStatusBar").Trim().ToLower())
			{
			case "none":
				return AppController.OSStatusBar.None;
			case "ios":
				return AppController.OSStatusBar.iOS;
			case "android":
				return AppController.OSStatusBar.Android;
			case "both":
				return AppController.OSStatusBar.Both;				
			}
			UnifyDebugger.LogError("OSStatusBar in Master.XML has unrecognized value!!");
			return AppController.OSStatusBar.None;
		}
		set { m_sSettings["OSStatusBar"] = value.ToString(); }
	}	

	/// <summary>
	/// Matching ignores case. Unknown text logs an error and falls back to Default.
	/// </summary>
	public static AppController.IOSStatusBarStyle IOSStatusBarStyle 
	{
		get
		{
			switch (GetSetting("IOSStatusBarStyle").Trim().ToLower())
			{
			case "default":
				return AppController.IOSStatusBarStyle.Default;
			case "translucent":
				return AppController.IOSStatusBarStyle.Translucent;
			case "opaque":
				return AppController.IOSStatusBarStyle.Opaque;
			}
			UnifyDebugger.LogError("IOSStatusBarStyle in Master.XML has unrecognized value!!");
			return AppController.IOSStatusBarStyle.Default;
		}
		set { m_sSettings["IOSStatusBarStyle"] = value.ToString(); }
	}	

	/// <summary>
	/// The pattern allows an optional minus sign and an optional fractional part, and parsing uses
	/// the invariant culture. For example, "(-12, 3.5)" gives (-12, 3.5). Text without two numbers
	/// gives zero.
	/// </summary>
	public static Vector2 PoweredByOffset
	{
		get
		{
			var regex = @"(\-?\d+\.?\d*)\s*,\s*(\-?\d+\.?\d*)";
			Match m = Regex.Match(GetSetting("PoweredByOffset"), regex);
				
			float x, y;
			if (m.Success &&
			    float.TryParse(m.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out x) &&
				float.TryParse(m.Groups[2].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out y))
			{
				return new Vector2(x, y);
			}
			
			return Vector2.zero;
		}
		set
		{
			// F2 always writes two decimals, for example (1, -2) becomes "(1.00, -2.00)".
			m_sSettings["PoweredByOffset"] = String.Format("({0}, {1})",value.x.ToString("F2"), value.y.ToString("F2"));
		}
	}

	/// <summary>
	/// Capped at 0.5 on read and on write, so a stored 0.8 reads as 0.5 and assigning 0.8 stores
	/// "0.5". Smaller values, including negatives, pass through.
	/// </summary>
	public static float BorderTapScreenPercentage
	{
		get
		{
			float screenPercentage;
			TryParseSetting("BorderTapScreenPercentage", out screenPercentage);
			return !(screenPercentage > 0.5f) ? screenPercentage : 0.5f; // 0.5 is half the screen width which is max
		}
		set { m_sSettings["BorderTapScreenPercentage"] = !(value > 0.5f) ? value.ToString() : "0.5"; }
	}

	public static float MinDistanceToNextPage
	{
		get
		{
			float pageDistance;
			TryParseSetting("MinDistanceToNextPage", out pageDistance);
			return pageDistance;
		}
		set { m_sSettings["MinDistanceToNextPage"] = value.ToString(); }
	}

	public static float FlickMinDistance
	{
		get
		{
			float flickDistance;
			TryParseSetting("FlickMinDistance", out flickDistance);
			return flickDistance;
		}
		set { m_sSettings["FlickMinDistance"] = value.ToString(); }
	}

	public static float FlickMaxTime
	{
		get
		{
			float flickTime;
			TryParseSetting("FlickMaxTime", out flickTime);
			return flickTime;
		}
		set { m_sSettings["FlickMaxTime"] = value.ToString(); }
	}

	/// <summary>
	/// Splits the colon-joined list that ParseMasterXml builds from the MachineIds node, so "A:B"
	/// gives ["A", "B"]. A missing or empty entry returns null rather than an empty array. There is
	/// no setter.
	/// </summary>
	public static string[] MachineIds
	{
		get
		{
			var idStr = GetSetting("MachineIds");
			if (String.IsNullOrEmpty(idStr))
			{
				return null;
			}
			return idStr.Split(':');
		}
	}

	public static string AnalyticsPropertyID
	{
		get
		{
			return GetSetting("AnalyticsPropertyID");
		}
		set
		{
			m_sSettings["AnalyticsPropertyID"] = value.Trim();
		}
	}

	public static string AnalyticsDevPropertyID
	{
		get
		{
			return GetSetting("AnalyticsDevPropertyID");
		}
		set
		{
			m_sSettings["AnalyticsDevPropertyID"] = value.Trim();
		}
	}

	public static bool SendAnalyticsData
	{
		get
		{
			bool sendAnalytics;
			bool.TryParse(GetSetting("SendAnalyticsData"), out sendAnalytics);
			return sendAnalytics;
		}
		set
		{
			m_sSettings["SendAnalyticsData"] = value.ToString();
		}
	}

	/// <summary>
	/// Matching is exact and case-sensitive. Unmatched or empty text silently gives Often, with no
	/// error logged, unlike the switch-based getters.
	/// </summary>
	public static AnalyticsManager.DispathFrequency AnalyticsDispathFrequency
	{
		get
		{
			AnalyticsManager.DispathFrequency freq = AnalyticsManager.DispathFrequency.Often;
			var freqStr = GetSetting("AnalyticsDispathFrequency").Trim();
			if (freqStr == AnalyticsManager.DispathFrequency.Immediately.ToString())
			{
				freq = AnalyticsManager.DispathFrequency.Immediately;
			}
			else if (freqStr == AnalyticsManager.DispathFrequency.Often.ToString())
			{
				freq = AnalyticsManager.DispathFrequency.Often;
			}
			else if (freqStr == AnalyticsManager.DispathFrequency.Hourly.ToString())
			{
				freq = AnalyticsManager.DispathFrequency.Hourly;
			}
			else if (freqStr == AnalyticsManager.DispathFrequency.Sparse.ToString())
			{
				freq = AnalyticsManager.DispathFrequency.Sparse;
			}
			return freq;
		}
		set
		{
			m_sSettings["AnalyticsDispathFrequency"] = value.ToString();
		}
	}

	public static string QRCodeURL
	{
		get
		{
			return GetSetting("QRCodeURL");
		}
		set
		{
			m_sSettings["QRCodeURL"] = value.Trim();
		}
	}

	/// <summary>
	/// Only the exact text "HTTP" after trimming gives HTTP. Anything else, including empty text,
	/// gives HTTPS.
	/// </summary>
	public static QRCodeURLFormat QRCodeFormat
	{
		get
		{
			MasterData.QRCodeURLFormat orientation = MasterData.QRCodeURLFormat.HTTP;
			if (GetSetting("QRCodeURLFormat").Trim() == MasterData.QRCodeURLFormat.HTTP.ToString())
			{
				orientation = MasterData.QRCodeURLFormat.HTTP;
			}
			else
			{
				orientation = MasterData.QRCodeURLFormat.HTTPS;
			}
			return orientation;
		}
		set { m_sSettings["QRCodeURLFormat"] = value.ToString(); }
	}



	public static bool ShowSummaryPage
	{
		get
		{
			bool startExercise;
			bool.TryParse(GetSetting("ShowSummaryPage"), out startExercise);
			return startExercise;
		}
		set { m_sSettings["ShowSummaryPage"] = value.ToString(); }
	}

	public static bool UseTuio
	{
		get
		{
			bool tuio;
			bool.TryParse(GetSetting("UseTuio"), out tuio);
			return tuio;
		}
		set { m_sSettings["UseTuio"] = value.ToString(); }
	}

	public static string VuforiaKey
	{
		get { return GetSetting("VuforiaKey"); }
		set { m_sSettings["VuforiaKey"] = value; }
	}

	public static bool ScreenSaverEnabled
	{
		get
		{
			bool sssEnabled;
			bool.TryParse(GetSetting("ScreenSaverEnabled"), out sssEnabled);
			return sssEnabled;
		}
		set { m_sSettings["ScreenSaverEnabled"] = value.ToString(); }
	}

	public static bool AutoOpen
	{
		get
		{
			bool autoOpen;
			bool.TryParse(GetSetting("AutoOpen"), out autoOpen);
			return autoOpen;
		}
		set { m_sSettings["AutoOpen"] = value.ToString(); }
	}

	/// <summary>
	/// Matching is exact and case-sensitive against the member names. Unmatched text silently gives
	/// HIDE.
	/// </summary>
	public static CoverBackButton.Behaviour CoverBackBehaviour
	{
		get
		{
			CoverBackButton.Behaviour behaviour = CoverBackButton.Behaviour.HIDE;
			var value = GetSetting("CoverBackBehaviour").Trim();
			if (value == CoverBackButton.Behaviour.HIDE.ToString())
			{
				behaviour = CoverBackButton.Behaviour.HIDE;
			}
			else if (value == CoverBackButton.Behaviour.SHOW.ToString())
			{
				behaviour = CoverBackButton.Behaviour.SHOW;
			}
			else if (value == CoverBackButton.Behaviour.IOS_ONLY.ToString())
			{
				behaviour = CoverBackButton.Behaviour.IOS_ONLY;
			}
			return behaviour;
		}
		set { m_sSettings["CoverBackBehaviour"] = value.ToString(); }
	}

	/// <summary>
	/// Compares against each of the nine member names in turn, case-sensitively. Unmatched text
	/// gives TOP_LEFT without logging.
	/// </summary>
	public static CoverBackButton.Position CoverBackPosition
	{
		get
		{
			CoverBackButton.Position position = CoverBackButton.Position.TOP_LEFT;
			var value = GetSetting("CoverBackPosition").Trim();
			if (value == CoverBackButton.Position.TOP_LEFT.ToString())
			{
				position = CoverBackButton.Position.TOP_LEFT;
			}
			else if (value == CoverBackButton.Position.TOP_CENTER.ToString())
			{
				position = CoverBackButton.Position.TOP_CENTER;
			}
			else if (value == CoverBackButton.Position.TOP_RIGHT.ToString())
			{
				position = CoverBackButton.Position.TOP_RIGHT;
			}
			else if (value == CoverBackButton.Position.CENTER_LEFT.ToString())
			{
				position = CoverBackButton.Position.CENTER_LEFT;
			}
			else if (value == CoverBackButton.Position.CENTER.ToString())
			{
				position = CoverBackButton.Position.CENTER;
			}
			else if (value == CoverBackButton.Position.CENTER_RIGHT.ToString())
			{
				position = CoverBackButton.Position.CENTER_RIGHT;
			}
			else if (value == CoverBackButton.Position.BOTTOM_LEFT.ToString())
			{
				position = CoverBackButton.Position.BOTTOM_LEFT;
			}
			else if (value == CoverBackButton.Position.BOTTOM_CENTER.ToString())
			{
				position = CoverBackButton.Position.BOTTOM_CENTER;
			}
			else if (value == CoverBackButton.Position.BOTTOM_RIGHT.ToString())
			{
				position = CoverBackButton.Position.BOTTOM_RIGHT;
			}
			return position;
		}
		set { m_sSettings["CoverBackPosition"] = value.ToString(); }
	}

	/// <summary>
	/// Unlike PoweredByOffset, this pattern requires a decimal point in both numbers. "(1.5, -2.0)"
	/// gives (1.5, -2), but "(1, 2)" doesn't match and gives zero. The F2 setter always writes a
	/// fractional part.
	/// </summary>
	public static Vector2 CoverBackOffset
	{
		get
		{
			var regex = @"(\-?\d+\.\d+)\s*,\s*(\-?\d+\.\d+)";
			Match m = Regex.Match(GetSetting("CoverBackOffset"), regex);
				
			float x, y;
			if (m.Success &&
			    float.TryParse(m.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out x) &&
				float.TryParse(m.Groups[2].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out y))
			{
				return new Vector2(x, y);
			}
			
			return Vector2.zero;
		}
		set
		{
			m_sSettings["CoverBackOffset"] = String.Format("({0}, {1})",value.x.ToString("F2"), value.y.ToString("F2"));
		}
	}

	/// <summary>
	/// Missing or unreadable text gives 0.
	/// </summary>
	public static int AutoOpenMaxDepth
	{
		get
		{
			int depth;
			int.TryParse(GetSetting("AutoOpenMaxDepth"), out depth);
			return depth;
		}
		set { m_sSettings["AutoOpenMaxDepth"] = value.ToString(); }
	}

	public static bool ShowMasterPageOnCover
	{
		get
		{
			bool showOnCover;
			bool.TryParse(GetSetting("ShowMasterPageOnCover"), out showOnCover);
			return showOnCover;
		}
		set { m_sSettings["ShowMasterPageOnCover"] = value.ToString(); }
	}

	public static bool BackNavigationActive
	{
		get
		{
			bool backNavigation;
			bool.TryParse(GetSetting("BackNavigationActive"), out backNavigation);
			return backNavigation;
		}
		set { m_sSettings["BackNavigationActive"] = value.ToString(); }
	}

	public static bool KeyboardNavigationActive
	{
		get
		{
			bool keyboardSwitch;
			bool.TryParse(GetSetting("KeyboardNavigationActive"), out keyboardSwitch);
			return keyboardSwitch;
		}
		set { m_sSettings["KeyboardNavigationActive"] = value.ToString(); }
	}

	public static bool PushNotificationEnabled
	{
		get
		{
			bool pushEnabled;
			bool.TryParse(GetSetting("PushNotificationEnabled"), out pushEnabled);
			return pushEnabled;
		}
		set { m_sSettings["PushNotificationEnabled"] = value.ToString(); }
	}

	public static string PushNotificationURL
	{
		get { return GetSetting("PushNotificationURL"); }
		set { m_sSettings["PushNotificationURL"] = value; }
	}

    public static string UploadServerURL
    {
        get { return GetSetting("UploadServerURL"); }
        set { m_sSettings["UploadServerURL"] = value; }
    }

	public static string UploadDelegateServerURL	{
		get { return GetSetting("UploadDelegateServerURL"); }
		set { m_sSettings["UploadDelegateServerURL"] = value; }
	}
	
	public static string UploadBucket
	{
		get { return GetSetting("UploadBucket"); }
		set { m_sSettings["UploadBucket"] = value; }
	}
    
	public static string ExternalUploadURL
	{
		get { return GetSetting("ExternalUploadURL"); }
		set { m_sSettings["ExternalUploadURL"] = value; }
	}

    public static string UploadViewURL
	{
	    get { return GetSetting("UploadViewURL"); }
	    set { m_sSettings["UploadViewURL"] = value; }
	}
    
	
	public static int TargetFrameRate
	{
		get
		{
			int targetFrameRate;
			int.TryParse(GetSetting("TargetFrameRate"), out targetFrameRate);
			return targetFrameRate;
		}
		set { m_sSettings["TargetFrameRate"] = value.ToString(); }
	}

	/// <summary>
	/// Read through TryParseSetting, so a missing or unreadable value becomes 0.
	/// </summary>
	public static float MasterDownloadTimeout
	{
		get
		{
			float timeout;
			TryParseSetting("MasterDownloadTimeout", out timeout);
			return timeout;
		}
		set { m_sSettings["MasterDownloadTimeout"] = value.ToString(); }
	}

	public static float MasterDownloadRetryInterval
	{
		get
		{
			float retryInterval;
			TryParseSetting("MasterDownloadRetryInterval", out retryInterval);
			return retryInterval;
		}
		set { m_sSettings["MasterDownloadRetryInterval"] = value.ToString(); }
	}

	#region Connection related
	
	/// <summary>
	/// Missing or unreadable text gives 0, as with the other float settings.
	/// </summary>
	public static float DownloadTimeout
	{
		get
		{
			float timeout;
			TryParseSetting("DownloadTimeout", out timeout);
			return timeout;
		}
		set { m_sSettings["DownloadTimeout"] = value.ToString(); }
	}

	public static float MaxTimeBeforeDownloadAbort
	{
		get
		{
			float timeout;
			TryParseSetting("MaxTimeBeforeDownloadAbort", out timeout);
			return timeout;
		}
		set { m_sSettings["MaxTimeBeforeDownloadAbort"] = value.ToString(); }
	}

	public static string MinimumVersionRequired
	{
		get { return GetSetting("MinimumVersionRequired"); }
		set { m_sSettings["MinimumVersionRequired"] = value; }
	}

	public static string ApplicationDownloadURL
	{
		get { return GetSetting("ApplicationDownloadURL"); }
		set { m_sSettings["ApplicationDownloadURL"] = value; }
	}

	public static string ApplicationDownloadMessageTitle
	{
		get { return GetSetting("ApplicationDownloadMessageTitle"); }
		set { m_sSettings["ApplicationDownloadMessageTitle"] = value; }
	}

	public static string ApplicationDownloadMessageBody
	{
		get { return GetSetting("ApplicationDownloadMessageBody"); }
		set { m_sSettings["ApplicationDownloadMessageBody"] = value; }
	}

	public static string ApplicationDownloadMessageButtonDownload
	{
		get { return GetSetting("ApplicationDownloadMessageButtonDownload"); }
		set { m_sSettings["ApplicationDownloadMessageButtonDownload"] = value; }
	}

	public static string ApplicationDownloadMessageButtonLater
	{
		get { return GetSetting("ApplicationDownloadMessageButtonLater"); }
		set { m_sSettings["ApplicationDownloadMessageButtonLater"] = value; }
	}

	public static bool UpdateRequired
	{
		get
		{
			bool isUpdateRequired;
			bool.TryParse(GetSetting("UpdateRequired"), out isUpdateRequired);
			return isUpdateRequired;
		}
		set { m_sSettings["UpdateRequired"] = value.ToString(); }
	}

	public static float DownloadTimeoutByteThreshold
	{
		get
		{
			float timeout;
			TryParseSetting("DownloadTimeoutByteThreshold", out timeout);
			return timeout;
		}
		set { m_sSettings["DownloadTimeoutByteThreshold"] = value.ToString(); }
	}

	/// <summary>
	/// Read-only. Missing or unreadable text gives 0, and CalculateMasterKey appends this value as
	/// decimal text.
	/// </summary>
	public static int LicenseStatus
	{
		get
		{
			int licenseStatus;
			int.TryParse(GetSetting("LicenseStatus"), out licenseStatus);
			return licenseStatus;
		}

	}

	/// <summary>
	/// The license and bundle message properties below are read-only views of their settings;
	/// missing entries give an empty string.
	/// </summary>
	public static string LicenseStatusMessageTitle
	{
		get { return GetSetting("LicenseStatusMessageTitle"); }
	}

	public static string LicenseStatusMessageBody
	{
		get { return GetSetting("LicenseStatusMessageBody"); }
	}

	public static string InvalidBundleIDMessageTitle
	{
		get { return GetSetting("InvalidBundleIDMessageTitle"); }
	}

	public static string InvalidBundleIDMessageBody
	{
		get { return GetSetting("InvalidBundleIDMessageBody"); }
	}

	public static string InvalidMasterKeyMessageTitle
	{
		get { return GetSetting("InvalidMasterKeyMessageTitle"); }
	}

	public static string InvalidMasterKeyMessageBody
	{
		get { return GetSetting("InvalidMasterKeyMessageBody"); }
	}
	#endregion
	#endregion
	
    /// <summary>
    /// When true, ParseMasterXml skips the editor branch that picks a platform folder from
    /// AppController.m_sBundleBasePath.
    /// </summary>
    public static bool calledFromEditor = false;
	/// <summary>
	/// Parses the given Master.xml content.
	/// </summary>
	/// <param name='xmlContent'>
	/// Xml content.
	/// </param>
	public static void LoadMasterXml(string xmlContent)
	{
		// In the editor, any parse exception reaches the caller. On devices it is caught,
		// runtimeExceptionFound is set, and a one-button alert is shown whose button quits the
		// application. After a failure, collections may be partly filled.
		if(Application.isEditor)
			ParseMasterXml(xmlContent);
		else
		{
			try
			{
				ParseMasterXml(xmlContent);
			}
			catch(Exception)
			{
				runtimeExceptionFound = true;
				PIDialogBox box = PlatformManagerFactory.GetDialogBox();
				box.ShowAlertDialogWithSingleButton(TextManager.GetText("Warning")+"!", TextManager.GetText("Could not load internal files. Please contact Alnebex Digital for support."), TextManager.GetText("OK"), (string obj) => { 
					Application.Quit();
					
				} );
			}	
		}
	}

	/// <summary>
	/// The Server URL text exactly as read, before the slash and platform folder are added to
	/// m_sRemoteUrl.
	/// </summary>
	private static string _RemoteUrl;
    public static string RemoteUrl {
        get {
            return _RemoteUrl;
        }
    }

    /// <summary>
    /// Set to true only at the end of a parse that completes; nothing here sets it back to false.
    /// </summary>
    public static bool isXMLParsed = false;
	/// <summary>
	/// Steps run in this order: reset the collections, then read Server, KeyServer, Subjects,
	/// Paths, Settings, the navigation enums, SleepTimeout, MachineIds and finally the App
	/// elements. Any missing required node or attribute throws, which LoadMasterXml handles on
	/// devices.
	/// </summary>
	private static void ParseMasterXml(string xmlContent)
	{			
		if (String.IsNullOrEmpty(xmlContent))
		{
			// Thrown before anything is reset, so data from an earlier parse stays in place.
			throw new Exception("MasterData: FATAL ERROR: Master.xml content null or empty");
		}

		// Each parse replaces every collection with a new instance. Callers still holding an old
		// list or dictionary keep seeing the earlier data.
		m_sBooks = new List<Book>();
        m_sNotebooks = new Dictionary<string, List<Notebook>>();
		m_sSubjects = new List<Subject>();
		m_sPaths = new Dictionary<string, string>();
		m_sSettings = new Dictionary<string, string>();
		
		//Read master.xml file
		XmlDocument xmlDoc = new XmlDocument();
		// A null resolver stops LoadXml from fetching any external DTD or entity the text refers
		// to.
		xmlDoc.XmlResolver = null;
		xmlDoc.LoadXml(xmlContent);
		// When /Master/Config is absent, XmlConfig is null, and the next SelectSingleNode call
		// throws.
		XmlNode XmlConfig = xmlDoc.SelectSingleNode("/Master/Config");
		
		//Remote url
		XmlNode serverNode = XmlConfig.SelectSingleNode("./Server");
		if (serverNode != null)
		{
            // When a Server element exists, its URL and Auth children are required; a missing one
            // makes InnerText throw.
            m_sRemoteUrl = serverNode.SelectSingleNode("URL").InnerText;
			m_sServerAuth = serverNode.SelectSingleNode("Auth").InnerText;
            _RemoteUrl = m_sRemoteUrl;

			// The slash is added first, so a base ending in "books" becomes "books/Android/" on
			// Android.
			if (!m_sRemoteUrl.EndsWith("/"))
			{
				m_sRemoteUrl += "/";
			}

            //append platform folder to the remote url
            if (Application.platform == RuntimePlatform.Android)
            {
				m_sRemoteUrl += "Android/";
			}
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
				m_sRemoteUrl += "iOS/";
			}
			else if(Application.isEditor && !calledFromEditor) {
				string basePath = AppController.m_sBundleBasePath;
				if (basePath.EndsWith("Android/"))
					m_sRemoteUrl += "Android/";
				else if (basePath.EndsWith("iOS/"))
					m_sRemoteUrl += "iOS/";
				else
					m_sRemoteUrl += "Android/";

				UnifyDebugger.Log("RemoteURL (RunFromLoader) = " + m_sRemoteUrl);
			}
        }
		
		XmlNode keyServerNode = XmlConfig.SelectSingleNode("./KeyServer"); 
		if (keyServerNode != null)
		{
			// As with Server, URL and Auth must both be present once KeyServer exists.
			m_sRemoteKeyUrl = keyServerNode.SelectSingleNode("URL").InnerText;
			m_sKeyServerAuth = keyServerNode.SelectSingleNode("Auth").InnerText;
            if (!m_sRemoteKeyUrl.EndsWith("/"))
            {
                m_sRemoteKeyUrl += "/";
            }
		}
	
		XmlNodeList subjects = XmlConfig.SelectNodes("Subject");
		foreach (XmlNode subject in subjects)
		{
            // Every Subject element needs a prefix attribute; the element text becomes the name.
            string subjectPrefix = subject.Attributes["prefix"].Value;
			string subjectName = subject.InnerText;
            Subject newSubject =  new Subject(
                subjectName, 
                subjectPrefix, 
                null
            );
			m_sSubjects.Add(newSubject);
		}
		
		XmlNodeList pathNodes = XmlConfig.SelectNodes("./Path");
		foreach (XmlNode pathNode in pathNodes)
		{
			// Dictionary.Add throws on a repeated name, which aborts the whole parse.
			m_sPaths.Add(pathNode.Attributes["name"].Value, pathNode.InnerText);
		}
		
		XmlNode settingNodes = XmlConfig.SelectSingleNode("./Settings");
		// Comment nodes are skipped. A repeated element name fails Add inside the try, is logged,
		// and the first value is kept.
		foreach (XmlNode settingNode in 
			settingNodes.ChildNodes.Cast<XmlNode>().Where(s => s.NodeType != XmlNodeType.Comment))
		{
            try
            {
                m_sSettings.Add(settingNode.Name, settingNode.InnerText);
            }
            catch (Exception e)
            {
                UnifyDebugger.LogError("Exception in Master xml 'Settings' parsing, when adding element '"+settingNode.Name+"': "+e.Message);
            }

		}

		// The indexer throws KeyNotFoundException when this setting is absent. Matching is
		// case-sensitive, and an unknown value only logs, leaving the field unchanged.
		switch (m_sSettings["AutoLoadSidePage"])
		{
			case "None":
				AutoLoadSidePage = AutoLoadSidePageEnum.None;
				break;
			case "Orientation":
				AutoLoadSidePage = AutoLoadSidePageEnum.Orientation;
				break;
			default:
				UnifyDebugger.LogError("AutoLoadSidePage in Master.XML has unrecognized value!!");
				break;
		}

		// These switches follow the same rules: the key must exist, matching is exact, and unknown
		// values log and keep the old field value.
		switch (m_sSettings["FlickOneFinger"])
		{
			case "None":
				FlickOneFinger = NavigationFlickEnum.None;
				break;
			case "Page":
				FlickOneFinger = NavigationFlickEnum.Page;
				break;
			case "Chapter":
				FlickOneFinger = NavigationFlickEnum.Chapter;
				break;
			case "Both":
				FlickOneFinger = NavigationFlickEnum.Both;
				break;
			default:
				UnifyDebugger.LogError("FlickOneFinger in Master.XML has unrecognized value!!");
				break;
		}
		
		switch (m_sSettings["FlickTwoFinger"])
		{
			case "None":
				FlickTwoFinger = NavigationFlickEnum.None;
				break;
			case "Page":
				FlickTwoFinger = NavigationFlickEnum.Page;
				break;
			case "Chapter":
				FlickTwoFinger = NavigationFlickEnum.Chapter;
				break;
			case "Both":
				FlickTwoFinger = NavigationFlickEnum.Both;
				break;
			default:
				UnifyDebugger.LogError("FlickTwoFinger in Master.XML has unrecognized value!!");
				break;
		}

		switch (m_sSettings["SwipeMode"])
		{
			case "None":
				SwipeMode = NavigationSwipeEnum.None;	
				break;
			case "OneFinger":
				SwipeMode = NavigationSwipeEnum.OneFinger;
				break;
			case "TwoFinger":
				SwipeMode = NavigationSwipeEnum.TwoFinger;
				break;
			case "Hybrid":
				SwipeMode = NavigationSwipeEnum.Hybrid;
				break;
			default:
				UnifyDebugger.LogError("SwipeMode in Master.XML has unrecognized value!!");
				break;
		}

		switch (m_sSettings["MainNavigationDirection"])
		{
			case "Horizontal":
				MainNavigationDirection = MainNavigationDirectionEnum.Horizontal;
				break;
			case "Vertical":
				MainNavigationDirection = MainNavigationDirectionEnum.Vertical;
				break;
			default:
				UnifyDebugger.LogError("MainNavigationDirection in Master.XML has unrecognized value!!");
				break;
		}
		
		// Nav_2D is the only accepted value.
		switch (m_sSettings["NavigationStyle"])
		{
			case "Nav_2D":
				NavigationStyle = NavigationStyleEnum.Nav_2D;
				break;
			default:
				UnifyDebugger.LogError("NavigationStyle in Master.XML has unrecognized value!!");
				break;
			}

		// With no SleepTimeout entry, the setter call leaves the dictionary unchanged, because it
		// only overwrites existing keys; UpdateMasterXml later adds the element and entry.
		if (!m_sSettings.ContainsKey("SleepTimeout"))
		{
			DeviceSleepTimeout = -1;
		}
		else
		{
			// int.TryParse accepts surrounding whitespace, so " 30 " is stored back as "30".
			// Unreadable text becomes 0.
			int.TryParse(m_sSettings["SleepTimeout"], out sleepTimeout);
			DeviceSleepTimeout = sleepTimeout;
		}
		
		// MachineId texts are joined with colons, so ids A, B, C become "A:B:C", and zero ids give
		// an empty string that MachineIds reads as null. Add throws if Settings already had a
		// MachineIds child.
		XmlNode machineIdsNode = XmlConfig.SelectSingleNode("./MachineIds");
		if (machineIdsNode != null)
		{
			XmlNodeList ids = machineIdsNode.SelectNodes("./MachineId");
			var idList = String.Empty;
			for (int i = 0; i < ids.Count; i++)
			{
				idList += (ids[i].InnerText + (i < ids.Count - 1 ? ":" : String.Empty));
			}
			m_sSettings.Add("MachineIds", idList);
		}
		
		// App elements sit directly under /Master, not under Config. Each one needs name and
		// prefix attributes.
		XmlNodeList bookNodes = xmlDoc.SelectNodes("/Master/App");
		foreach (XmlNode bookNode in bookNodes)
		{
			string bookName = bookNode.Attributes["name"].Value;
			string bookPrefix = bookNode.Attributes["prefix"].Value;
			Book newBook = new Book(bookName,
            bookPrefix,
            null,
            null
			);
			
			m_sBooks.Add(newBook);

			List<Notebook> notebooks = new List<Notebook>();
			foreach (XmlNode nbNode in bookNode.SelectNodes("./Notebook"))
			{
				// The prefix attribute is required. The name falls back to the prefix, and the
				// version is 0 when missing or not an integer.
				string nbPrefix = nbNode.Attributes["prefix"].Value;
				XmlAttribute nameAttr = nbNode.Attributes["name"];
				XmlAttribute versionAttr = nbNode.Attributes["version"];
				int nbVersion = 0;
				if (versionAttr != null)
				{
					int.TryParse(versionAttr.Value, out nbVersion);
				}
				Notebook nb = new Notebook(nameAttr != null ? nameAttr.Value : nbPrefix, nbPrefix, newBook, nbVersion);

				XmlAttribute statusAttr = nbNode.Attributes["status"];
				// A missing status is treated as "Built-in". That value, like any unlisted one,
				// leaves m_BuildState as the Notebook constructor set it.
				switch (statusAttr != null ? statusAttr.Value : "Built-in")
				{
					case "Available":
						nb.m_BuildState = Notebook.NotebookBuildState.Download;
						break;
					case "Unavailable":
						nb.m_BuildState = Notebook.NotebookBuildState.Unavailable;
						break;
					case "Hidden":
						nb.m_BuildState = Notebook.NotebookBuildState.Hidden;
						break;
				}
				XmlAttribute inAppIDAttr = nbNode.Attributes["inAppID"];
				if (inAppIDAttr != null)
				{
					nb.m_inAppID = inAppIDAttr.Value;
				}
				notebooks.Add(nb);
			}
			// This is indexer assignment, so a repeated book prefix replaces the earlier notebook
			// list while m_sBooks keeps both books.
			m_sNotebooks[bookPrefix] = notebooks;
		}
		
		isXMLParsed = true;
		UnifyDebugger.Log("Apps carregados");
 
	}
	
	/// <summary>
	/// Requires a completed parse. It reloads the Master file from disk, overwrites notebook
	/// attributes, setting texts and enum elements from the static state, then saves to the same
	/// path.
	/// </summary>
	public static void UpdateMasterXml()
	{
		string filePath;
		
		if (Application.isEditor)
		{
			filePath = "Assets/Master.xml";
		}		
		else
		{
			filePath = AppController.instance.downloadManager.GetMasterFilePath();
		}
		XmlTextReader reader = new XmlTextReader(filePath);		
		// A null resolver keeps Load from fetching external DTDs or entities.
		reader.XmlResolver = null;
		XmlDocument xmlDoc = new XmlDocument();
		xmlDoc.Load(reader);
		// The reader is closed before XmlWriter.Create reopens the same path for writing, so the
		// file is no longer held open.
		reader.Close();
		
		XmlNodeList bookNodes = xmlDoc.SelectNodes("/Master/App");
		foreach (XmlNode bookNode in bookNodes)
		{
			XmlNodeList notebookNodes = bookNode.SelectNodes("./Notebook");
			// Each App prefix in the file must match a parsed Book that has a notebook list;
			// otherwise the lookups below yield null and the loop throws.
			var notebooks = GetNotebooks(GetBookByPrefix(bookNode.Attributes["prefix"].Value));
			foreach (Notebook nb in notebooks)
            {
                //get the correct notebook node
				XmlNode nbNode = bookNode.SelectSingleNode("./Notebook[@prefix = \""+nb.Prefix+"\"]");

                //set the correct status
				XmlAttribute statusAttr=nbNode.Attributes["status"];
				if(statusAttr==null)
				{
					// A missing status attribute is created empty and then filled from the build
					// state by the switch.
					nbNode.Attributes.Append(statusAttr = xmlDoc.CreateAttribute("status"));
				}
				switch(nb.m_BuildState)
				{
					case Notebook.NotebookBuildState.Intern:
						statusAttr.Value = "Built-in";
						break;
					case Notebook.NotebookBuildState.Download:
						statusAttr.Value = "Available";
						break;
					case Notebook.NotebookBuildState.Unavailable:
						statusAttr.Value = "Unavailable";
						break;
					case Notebook.NotebookBuildState.Hidden:
						statusAttr.Value = "Hidden";
						break;
				}
				
				//set the inApp ID if needed
				XmlAttribute inAppIDAttr=nbNode.Attributes["inAppID"];
				// Mirrors the in-memory value: a non-empty id is written, creating the attribute
				// if needed, and an empty or null id removes any existing attribute.
				if(!String.IsNullOrEmpty(nb.m_inAppID))
				{
					if(inAppIDAttr==null)
					{
						nbNode.Attributes.Append(inAppIDAttr = xmlDoc.CreateAttribute("inAppID"));
					}
					inAppIDAttr.Value = nb.m_inAppID;
				}
				else
				{
					if(inAppIDAttr!=null)
						nbNode.Attributes.Remove(inAppIDAttr);
				}
			}
		}
		
		XmlNode settingNodes = xmlDoc.SelectSingleNode("/Master/Config/Settings");
		// Each dictionary entry overwrites the text of the Settings child with the same name.
		// MachineIds, built from its own node, has no such child, so it is logged and skipped on
		// every save.
		foreach (KeyValuePair<string,string> setting in m_sSettings)
		{
			XmlNode keyNode = settingNodes.SelectSingleNode("./"+setting.Key);
			
			if(keyNode==null)
			{
				UnifyDebugger.LogError("MasterData: Master setting key does not exist: "+setting.Key);
				continue;
			}
			keyNode.InnerText = setting.Value;
		}
		
		// Written after the loop so the enum fields, not the dictionary strings, decide these
		// elements; each element must already exist.
		settingNodes.SelectSingleNode("./AutoLoadSidePage").InnerText = AutoLoadSidePage.ToString();
		settingNodes.SelectSingleNode("./FlickOneFinger").InnerText = FlickOneFinger.ToString();
		settingNodes.SelectSingleNode("./FlickTwoFinger").InnerText = FlickTwoFinger.ToString();
		settingNodes.SelectSingleNode("./NavigationStyle").InnerText = NavigationStyle.ToString();
		settingNodes.SelectSingleNode("./SwipeMode").InnerText = SwipeMode.ToString();
		settingNodes.SelectSingleNode("./MainNavigationDirection").InnerText = MainNavigationDirection.ToString();	
		
		
		//Nodes that was not previously in the Master, have to be created
		XmlNode intNode = settingNodes.SelectSingleNode("./SleepTimeout");
		if (intNode == null)
		{
			XmlElement timeout = xmlDoc.CreateElement("SleepTimeout");
			timeout.InnerText = DeviceSleepTimeout.ToString();
			settingNodes.AppendChild(timeout);
			m_sSettings.Add("SleepTimeout", DeviceSleepTimeout.ToString());
		}
		
		// Uses the shared writer settings: tab indentation, UTF-8 without byte-order mark, CRLF
		// and entitized newlines.
		using(XmlWriter writer = XmlWriter.Create(filePath, m_sXMLSettings))
		{
			xmlDoc.Save(writer);
		}
		
		if (AppController.instance != null)
		{
			// Keeps the download manager's cached Master text equal to the file just written.
			AppController.instance.downloadManager.MasterXmlContents = File.ReadAllText(filePath);
		}
	}
	
	/// <summary>
	/// Concatenates each Book.Folder in list order, then BundleId, LicenseStatus as decimal text (0
	/// when missing), each machine id in order and a fixed suffix, and hashes the result with
	/// HashUtil.CalculateMD5Hash. Changing any part or its order changes the result.
	/// </summary>
	public static string CalculateMasterKey()
	{
		var key = String.Empty;
		foreach (Book b in m_sBooks)
		{
			key += b.Folder;
		}
		key += BundleId;
		key += LicenseStatus.ToString();

		if (MachineIds != null)
		{
			foreach (string m in MachineIds)
			{
				key += m;
			}
		}

		// This suffix must be the same one used when the stored Key was produced, or
		// IsMasterKeyValid returns false.
		key += "MASTER_KEY_SALT_PLACEHOLDER";

		return HashUtil.CalculateMD5Hash(key);
	}

	/// <summary>
	/// Both sides are lower-cased before comparing, so hex case differences don't matter. A missing
	/// Key is the empty string and fails the comparison.
	/// </summary>
	public static bool IsMasterKeyValid()
	{
		string checkKey = CalculateMasterKey();
		return checkKey.ToLower() == Key.ToLower();
	}	
	
	/// <summary>
	/// Returns an empty string, with a logged error, when nothing has been parsed. It returns null
	/// when the name is simply absent, because TryGetValue leaves the default.
	/// </summary>
	public static string GetPath(string name)
	{
		if (m_sPaths == null)
		{
			UnifyDebugger.LogError("MasterData: Master not parsed while getting: " + name);
			return String.Empty;
		}

		string value;
		m_sPaths.TryGetValue(name, out value);
		return value;
	}

	/// <summary>
	/// Reads a number setting with a comma or a dot as the decimal mark, whatever the device
	/// culture; a missing or unreadable setting gives 0.
	/// </summary>
	private static bool TryParseSetting(string name, out float value)
	{
		return float.TryParse(GetSetting(name).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
	}

	/// <summary>
	/// Never returns null: an empty string means either that nothing has been parsed (logged) or
	/// that the key is absent (silent). That is why callers can call Trim directly on the result.
	/// </summary>
	public static string GetSetting(string name)
	{
		if (m_sSettings == null)
		{
			UnifyDebugger.LogError("MasterData: Master not parsed while getting: " + name);
			return String.Empty;
		}

		string value;
		if (!m_sSettings.TryGetValue(name, out value))
		{
			return String.Empty;
		}
		return value;
	}

	/// <summary>
	/// Requires an exact, case-sensitive match between the device identifier and one listed id. No
	/// list at all gives false.
	/// </summary>
	public static bool CheckIfValidMachineId()
	{
		var machineId = SystemInfo.deviceUniqueIdentifier;
		
		if (MachineIds == null)
		{
			return false;
		}
		
		foreach (string mid in MachineIds)
		{
			if (mid == machineId)
			{
				return true;
			}
		}
		
		return false;
	}
	
	public static Subject GetSubjectByPrefix(string prefix)
	{
		UnifyDebugger.LogError("Returning null because work is in progress");
		return null;
	}
	
	/// <summary>
	/// Returns the first book in list order with this prefix, or null when none matches.
	/// </summary>
	public static Book GetBookByPrefix(string prefix)
	{
		return m_sBooks.Where(b => b.Prefix == prefix).FirstOrDefault();
	}
	
	/// <summary>
	/// Returns a new array copied from the stored list, so resizing it doesn't change m_sNotebooks.
	/// An unknown prefix gives null.
	/// </summary>
	public static Notebook[] GetNotebooks(Book book)
	{
		List<Notebook> notebooks = null;
		if (m_sNotebooks.TryGetValue(book.Prefix, out notebooks))
			return notebooks.ToArray();
		return null;
	}
	
	/// <summary>
	/// The book must have a notebook list, since a null array from GetNotebooks makes Where throw.
	/// Otherwise, returns the first notebook with the prefix, or null.
	/// </summary>
	public static Notebook GetNotebookByPrefix(Book book, string nbPrefix)
	{
		var notebooks = GetNotebooks(book);
		return notebooks.Where(n => n.Prefix == nbPrefix).FirstOrDefault();
	}
}
