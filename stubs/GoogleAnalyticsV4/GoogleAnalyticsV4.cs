// Stand-in for the Google Analytics v4 plug-in's GoogleAnalyticsV4 component (plain; see README).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The analytics tracker. It sends nothing: every hit it is given is kept in <see cref="hits"/>
/// (type, its parameters and the tracker fields at that moment) so a run or a test can read
/// them. DispatchHits marks the hits kept so far as dispatched.
/// </summary>
public class GoogleAnalyticsV4 : MonoBehaviour
{
    /// <summary>One logged hit.</summary>
    public class Hit
    {
        /// <summary>Measurement Protocol hit type: screenview, event, exception, timing, social, transaction, item.</summary>
        public string hitType;

        /// <summary>Tracker fields and hit values by Measurement Protocol parameter name (tid, uid, cd, ec, cd4...).</summary>
        public Dictionary<string, string> parameters;

        /// <summary>True once DispatchHits ran after the hit was logged.</summary>
        public bool dispatched;

        /// <summary>True when the hit was logged while a session was running.</summary>
        public bool inSession;
    }

    public string androidTrackingCode;
    public string IOSTrackingCode;
    public string otherTrackingCode;
    public string productName;
    public string bundleIdentifier;
    public string bundleVersion;
    public int dispatchPeriod = 5;

    /// <summary>Every hit logged, oldest first.</summary>
    public List<Hit> hits = new List<Hit>();

    /// <summary>True between StartSession and StopSession.</summary>
    public bool sessionStarted;

    private Dictionary<string, string> trackerFields = new Dictionary<string, string>();

    /// <summary>Sets up the tracker from the public fields (tracking code, app name, id and version).</summary>
    public void Init()
    {
        trackerFields["tid"] = otherTrackingCode ?? string.Empty;
        trackerFields["an"] = productName ?? string.Empty;
        trackerFields["aid"] = bundleIdentifier ?? string.Empty;
        trackerFields["av"] = bundleVersion ?? string.Empty;
    }

    /// <summary>Sets a tracker field sent with every later hit.</summary>
    public void SetOnTracker(Field fieldName, object value)
    {
        trackerFields[fieldName.Parameter] = value == null ? string.Empty : value.ToString();
    }

    public void StartSession()
    {
        sessionStarted = true;
    }

    public void StopSession()
    {
        sessionStarted = false;
    }

    public void DispatchHits()
    {
        foreach (Hit hit in hits)
        {
            hit.dispatched = true;
        }
    }

    public void LogScreen(AppViewHitBuilder builder) { Keep(builder.HitType, builder.Parameters); }

    public void LogEvent(EventHitBuilder builder) { Keep(builder.HitType, builder.Parameters); }

    public void LogException(ExceptionHitBuilder builder) { Keep(builder.HitType, builder.Parameters); }

    public void LogTiming(TimingHitBuilder builder) { Keep(builder.HitType, builder.Parameters); }

    public void LogSocial(SocialHitBuilder builder) { Keep(builder.HitType, builder.Parameters); }

    public void LogTransaction(TransactionHitBuilder builder) { Keep(builder.HitType, builder.Parameters); }

    public void LogItem(ItemHitBuilder builder) { Keep(builder.HitType, builder.Parameters); }

    private void Keep(string hitType, Dictionary<string, string> values)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>(trackerFields);
        foreach (KeyValuePair<string, string> pair in values)
        {
            parameters[pair.Key] = pair.Value;
        }
        hits.Add(new Hit { hitType = hitType, parameters = parameters, dispatched = false, inSession = sessionStarted });
    }
}
