using System;

/// <summary>
/// Gives an argument of a script action a display label.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter)]
public class SuperTriggerActionArgumentAttribute : Attribute
{
    public string name
    {
        get;
        set;
    }
}
