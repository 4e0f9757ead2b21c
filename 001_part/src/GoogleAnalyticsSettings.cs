/*
 * Serializable set of Google Analytics configuration values, all stored as public fields.
 */
using UnityEngine;

[System.Serializable]
public struct GoogleAnalyticsSettings
{
		public string deviceID;
		public string company;
		public string productName;
		public string propertyID;
		public string bundleIdentifier;
		public string bundleVersion;
		public int dispatchPeriod;
}
