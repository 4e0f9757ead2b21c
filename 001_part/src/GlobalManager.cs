/*
 * Base for components exposing named float-to-float functions, cached in _callList for subclasses.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public abstract class GlobalManager : BaseComponent
{
    protected Dictionary<string, Func<float,float>> _callList;
    public abstract Dictionary<string, Func<float,float>> callList { get; }
}
