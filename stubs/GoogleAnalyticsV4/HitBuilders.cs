// Stand-in for the Google Analytics v4 plug-in's hit builders (plain; see README).
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Collects the values of one hit, keyed by their Measurement Protocol parameter names
/// ("cd" screen name, "ec"/"ea"/"el"/"ev" event, "cd4" custom dimension 4, "cm1" metric 1...).
/// Each setter returns the builder for chaining.
/// </summary>
public abstract class HitBuilder<T> where T : HitBuilder<T>
{
    private readonly Dictionary<string, string> parameters = new Dictionary<string, string>();

    /// <summary>The Measurement Protocol hit type ("screenview", "event"...).</summary>
    internal abstract string HitType { get; }

    internal Dictionary<string, string> Parameters
    {
        get { return parameters; }
    }

    public T SetCustomDimension(int index, string value)
    {
        return Put("cd" + index.ToString(CultureInfo.InvariantCulture), value);
    }

    public T SetCustomMetric(int index, string value)
    {
        return Put("cm" + index.ToString(CultureInfo.InvariantCulture), value);
    }

    protected T Put(string parameter, string value)
    {
        parameters[parameter] = value;
        return (T)this;
    }

    protected T Put(string parameter, long value)
    {
        return Put(parameter, value.ToString(CultureInfo.InvariantCulture));
    }

    protected T Put(string parameter, double value)
    {
        return Put(parameter, value.ToString(CultureInfo.InvariantCulture));
    }
}

public class AppViewHitBuilder : HitBuilder<AppViewHitBuilder>
{
    internal override string HitType { get { return "screenview"; } }

    public AppViewHitBuilder SetScreenName(string screenName) { return Put("cd", screenName); }
}

public class EventHitBuilder : HitBuilder<EventHitBuilder>
{
    internal override string HitType { get { return "event"; } }

    public EventHitBuilder SetEventCategory(string eventCategory) { return Put("ec", eventCategory); }

    public EventHitBuilder SetEventAction(string eventAction) { return Put("ea", eventAction); }

    public EventHitBuilder SetEventLabel(string eventLabel) { return Put("el", eventLabel); }

    public EventHitBuilder SetEventValue(long eventValue) { return Put("ev", eventValue); }
}

public class ExceptionHitBuilder : HitBuilder<ExceptionHitBuilder>
{
    internal override string HitType { get { return "exception"; } }

    public ExceptionHitBuilder SetExceptionDescription(string exceptionDescription) { return Put("exd", exceptionDescription); }

    public ExceptionHitBuilder SetFatal(bool fatal) { return Put("exf", fatal ? "1" : "0"); }
}

public class TimingHitBuilder : HitBuilder<TimingHitBuilder>
{
    internal override string HitType { get { return "timing"; } }

    public TimingHitBuilder SetTimingCategory(string timingCategory) { return Put("utc", timingCategory); }

    public TimingHitBuilder SetTimingName(string timingName) { return Put("utv", timingName); }

    public TimingHitBuilder SetTimingLabel(string timingLabel) { return Put("utl", timingLabel); }

    public TimingHitBuilder SetTimingInterval(long timingInterval) { return Put("utt", timingInterval); }
}

public class SocialHitBuilder : HitBuilder<SocialHitBuilder>
{
    internal override string HitType { get { return "social"; } }

    public SocialHitBuilder SetSocialNetwork(string socialNetwork) { return Put("sn", socialNetwork); }

    public SocialHitBuilder SetSocialAction(string socialAction) { return Put("sa", socialAction); }

    public SocialHitBuilder SetSocialTarget(string socialTarget) { return Put("st", socialTarget); }
}

public class TransactionHitBuilder : HitBuilder<TransactionHitBuilder>
{
    internal override string HitType { get { return "transaction"; } }

    public TransactionHitBuilder SetTransactionID(string transactionID) { return Put("ti", transactionID); }

    public TransactionHitBuilder SetAffiliation(string affiliation) { return Put("ta", affiliation); }

    public TransactionHitBuilder SetRevenue(double revenue) { return Put("tr", revenue); }

    public TransactionHitBuilder SetTax(double tax) { return Put("tt", tax); }

    public TransactionHitBuilder SetShipping(double shipping) { return Put("ts", shipping); }

    public TransactionHitBuilder SetCurrencyCode(string currencyCode) { return Put("cu", currencyCode); }
}

public class ItemHitBuilder : HitBuilder<ItemHitBuilder>
{
    internal override string HitType { get { return "item"; } }

    public ItemHitBuilder SetTransactionID(string transactionID) { return Put("ti", transactionID); }

    public ItemHitBuilder SetName(string name) { return Put("in", name); }

    public ItemHitBuilder SetSKU(string sku) { return Put("ic", sku); }

    public ItemHitBuilder SetPrice(double price) { return Put("ip", price); }

    public ItemHitBuilder SetQuantity(long quantity) { return Put("iq", quantity); }

    public ItemHitBuilder SetCategory(string category) { return Put("iv", category); }

    public ItemHitBuilder SetCurrencyCode(string currencyCode) { return Put("cu", currencyCode); }
}
