using System;
using UnityEngine;

/// <summary>
/// A cross-platform in-app product purchasing class
/// </summary>
public abstract class PIInApp
{
    /// <summary>
    ///  This is an encryption key for the keys of the purchased product.
    /// </summary>
    protected readonly string key = "IN_APP_KEY_PLACEHOLDER";

    /// <summary>
    /// E.g. save in preference
    /// </summary>
    /// <param name="itemID"></param>
    public virtual void RegisterItem(string itemID)
    {
        // The item is stored under an MD5 of the id plus key, so the raw id never appears as a
        // PlayerPrefs key.
        PlayerPrefs.SetInt(Encryption.MD5Sum(itemID + key), 1);
    }

    /// <summary>
    /// check in preference
    /// </summary>
    /// <param name="itemID"></param>
    /// <returns></returns>
    public virtual bool IsItemRegistered(string itemID)
    {
        // A missing key counts as not purchased.
        return PlayerPrefs.GetInt(Encryption.MD5Sum(itemID + key), 0) != 0;
    }

    /// <summary>
    /// Enable the purchased item
    /// </summary>
    /// <param name="itemID"></param>
    /// <param name="resultAction"></param>
    public abstract void BuyItem(string itemID, Action<InAppResultArgs> resultAction);

    /// <summary>
    /// Results are reported through the same InAppResultArgs callback as purchases.
    /// </summary>
    public abstract void RestorePurchases(Action<InAppResultArgs> resultAction);

    public enum InAppResult
    {
        PurchaseStarted,
        PurchaseFinished,
        PurchaseCancelled,

        ItemsRefreshStarted,
        ItemsRefreshFinished,
        ItemsRefreshFailed,

        UnexpectedStoreError,
        NotSupported
    }
}
