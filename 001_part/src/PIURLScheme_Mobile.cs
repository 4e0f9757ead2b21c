using UnityEngine;
using System;

/// <summary>
/// The implementation of the PIUrlScheme's methods to process URL-Scheme requests on a mobile platform (iOS). 
/// Invokes Platform specific functions within the native iOS source.
/// </summary>
public class PIURLScheme_Mobile : PIURLScheme
{
    public static event EventHandler<URLSchemeRequestArgs> GetURLSchemeRequest
    {
        add { GetURLSchemeInvoker += value; }
        remove { GetURLSchemeInvoker -= value; }
    }
    static EventHandler<URLSchemeRequestArgs> GetURLSchemeInvoker;

    public override string GetURLSchemeParameters()
    {
        // obj starts null, and a subscribed handler writes the parameters into it.
        URLSchemeRequestArgs parametersRequest = new URLSchemeRequestArgs(null);

        if (GetURLSchemeInvoker != null)
            GetURLSchemeInvoker(this, parametersRequest);

        // With no handler or no answer this returns empty; a non-string answer throws
        // InvalidCastException.
        return parametersRequest.obj == null ?
            string.Empty : (string)parametersRequest.obj;
    }
}

/// <summary>
/// The UrlSchemeRequestArgs is used to trigger url scheme operations. The return type is via
/// reference of the passed instance value.
/// </summary>
public class URLSchemeRequestArgs : EventArgs
{
    /// <summary>
    /// The setter is public so the handler can return its result through this instance.
    /// </summary>
    public object obj { get; set; }

    public URLSchemeRequestArgs(object obj)
    {
        this.obj = obj;
    }
}
