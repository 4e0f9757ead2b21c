/*
 * Marks an event with an optional SuperTrigger name and description; SystemActions tags its
 * page-change and pause events with it.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Event)]
public class SuperTriggerEventAttribute : Attribute
{
	public SuperTriggerEventAttribute(string name = null, string description = null)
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
