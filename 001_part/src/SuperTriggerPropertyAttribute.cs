using UnityEngine;
using System;

/// <summary>
/// Marks a property that a script can use, with a display name and description.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class SuperTriggerPropertyAttribute : Attribute
{
    public SuperTriggerPropertyAttribute(string name, string description)
    {
        this.name = name;
        this.description = description;
    }

    public string name
    {
        get;
        private set;
    }

    public string description
    {
        get;
        private set;
    }
}
