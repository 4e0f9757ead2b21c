using System;

/// <summary>
/// APPLY TO UnityEngine.MonoBehavior
/// </summary>
[AttributeUsage(AttributeTargets.All)]
public class HierarchyDataAttribute : Attribute
{
}
