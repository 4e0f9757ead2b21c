/*
 * Marks a property with an optional SuperTrigger name and description, both null when the
 * constructor is called without arguments.
 */
using UnityEngine;
using System;

[AttributeUsage(AttributeTargets.Property)]
public class SuperTriggerPropertyAttribute : Attribute
{
    public SuperTriggerPropertyAttribute(string name = null, string description = null)
    {
        this.name = name;
        this.description = description;
    }

    public string name
    {
        get;
        set;
    }

    public string description
    {
        get;
        set;
    }
}
