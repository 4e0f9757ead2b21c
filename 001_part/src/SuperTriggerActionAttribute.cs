/*
 * Marks a method as a SuperTrigger action with an optional name, description and parameter
 * strings; with no parameter arguments, parameters is an empty array, not null.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Method)]
public class SuperTriggerActionAttribute : Attribute
{
    public SuperTriggerActionAttribute(string name = null, string description = null, params string[] parameters)
    {
        this.name = name;
        this.description = description;
        this.parameters = parameters;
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

    public string[] parameters
    {
        get;
        private set;
    }
}
