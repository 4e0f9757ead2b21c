/*
 * Event data for a location change: a stage, BEFOREOPEN or OPENED, plus the old and new location
 * strings, all set by the constructor and read-only afterwards.
 */
using UnityEngine;
using System;

public class LocationOpenEventArgs : EventArgs
{
    public enum LocationOpenState
    {
        BEFOREOPEN,
        OPENED
    };

    public LocationOpenEventArgs(LocationOpenState state, string oldLocation,string newLocation)
    {
        State = state;
        OldLocation = oldLocation;
        NewLocation = newLocation;
    }

    public LocationOpenState State { get; private set; }
    public string OldLocation { get; private set; }
    public string NewLocation { get; private set; }
}
