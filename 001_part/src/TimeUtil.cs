/*
 * Converts DateTimes to and from a fixed day-first, 24-hour format in the invariant culture; parse
 * failures are logged and give null.
 */
using UnityEngine;
using System;
using System.Globalization;

public class TimeUtil {
	
	static readonly string Format = "dd.MM.yyyy HH:mm:ss";

	public static string GetUtcNowTimestamp() {
		return GetTimestamp(System.DateTime.UtcNow);
	}
	public static string GetTimestamp(System.DateTime dateTime) {
		return dateTime.ToString(Format, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// The parsed value has Kind Unspecified, even when GetUtcNowTimestamp produced the text.
	/// </summary>
	public static DateTime? FromTimestamp(string timestamp) {
		DateTime? utcTimestamp = null;
		try {
			utcTimestamp = DateTime.ParseExact(timestamp, Format, CultureInfo.InvariantCulture);
		} catch (Exception e) {
			UnifyDebugger.LogError("Failed to convert FromTimestamp: " + e.Message);
		}
		return utcTimestamp;
	}
}
