using System;
using System.Xml;

/// <summary>
/// Xml parser- utilities- read also in ActivityXML. just change this class
/// </summary>
public static class Parser
{
	/// <summary>
	/// Matching is case-insensitive. On failure it returns default(T), the enum value that equals
	/// zero.
	/// </summary>
	public static T ParseEnum<T>(string value)
	{
		try { return (T)Enum.Parse(typeof(T), value, true); }
		catch (Exception error)
		{
			UnifyDebugger.Log("Parser:failed to parse " + value + "\n\n" + error.Message);
		}
		return default(T);
	}

	/// <summary>
	/// An unparsable value gives false.
	/// </summary>
	public static bool ParseBool(string value)
	{
		bool auxBool;
		if (!bool.TryParse(value, out auxBool))
			UnifyDebugger.Log("Parser: error on parse bool element =" + value);
		return auxBool;
	}

	public static int ParseInt(string value)
	{
		int result = 0;
		if (int.TryParse(value, out result))
			return result;
		UnifyDebugger.Log("Parser: failed to parse int=" + value);
		return 0;
	}

	/// <summary>
	/// A comma or a dot is read as the decimal mark, as book data writes a dot and the app's own
	/// saves write the current culture's mark; on failure the result is 0.
	/// </summary>
	public static float ParseFloat(string value)
	{
		float result = 0;
		try { result = float.Parse(value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture); }
		catch (Exception error)
		{
			UnifyDebugger.Log("Parser:failed to parse float= " + value + "\n\n" + error.Message);
		}

		return result;
	}

	/// <summary>
	/// Parses with formatDate first, else with the invariant culture; on failure it returns
	/// DateTime.MinValue.
	/// </summary>
	public static DateTime ParseDate(string value, string formatDate)
	{
		try
		{
			DateTime exact;
			if (DateTime.TryParseExact(value, formatDate, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out exact))
				return exact;
			return DateTime.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
		}

		catch (Exception error)
		{
			UnifyDebugger.Log("Parser:failed to parse date " + value + "\n\n" + error.Message);
		}
		return default(DateTime);
	}

	/// <summary>
	/// An invalid format string gives an empty string.
	/// </summary>
	public static string ParseDate(DateTime date, string formatDate)
	{
		string result;
		try { result = date.ToString(formatDate, System.Globalization.CultureInfo.InvariantCulture); }
		catch (Exception error)
		{
			UnifyDebugger.Log("failed to parse Date " + date + "\n\n" + error.Message);
			result = string.Empty;
		}
		return result;
	}
}
