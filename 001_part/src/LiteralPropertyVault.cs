/*
 * Keeps one value of a fixed set of literal and Unity types in a serializable object. StoreValue
 * records the type's name in propertyType and writes the value into the field for that type.
 * RestoreValue turns the name back into a Type through TryGetType and returns that same field
 * boxed. The stored name is the only link between the two calls, so a value can be read back only
 * while its recorded name still resolves.
 */
using System;
using UnityEngine;
/// <summary>
/// Class that saves/restore literal object data.
/// </summary>
[Serializable]
public class LiteralPropertyVault
{
    public int intValue;
    public long longValue;
    public float floatValue;
    public double doubleValue;
    public bool boolValue;
    public string stringValue;
    public UnityEngine.Object genericUnityObject;
    public Vector2 vector2Value;
    public Vector3 vector3Value;
    public Vector4 vector4Value;
    public Rect rectValue;
    public Bounds boundsValue;
    public Color colorValue;
    public AnimationCurve animationCurveValue;
    public string propertyType = string.Empty;

    /// <summary>
    /// Type.ToString() gives a namespace-qualified name with no assembly part, which Type.GetType
    /// resolves only in the calling assembly or mscorlib. The fallbacks retry with an assembly name
    /// appended, for example "UnityEngine.Vector3" becomes "UnityEngine.Vector3, UnityEngine".
    /// Returns null if every attempt fails.
    /// </summary>
    public Type TryGetType()
    {
        Type type = Type.GetType(propertyType);
        if (type == null)
        {
            // Looks like Unity corelib?
            type = Type.GetType(propertyType + ", UnityEngine");
        }
        if (type == null)
        {
            // Looks like Unity UILib?
            type = Type.GetType(propertyType + ", UnityEngine.UI");
        }
        return type;
    }

    /// <summary>
    /// Returns true only when type matches one of the cases below. Each case uses an exact unboxing
    /// cast, so a value whose runtime type differs from type throws InvalidCastException. A null
    /// type leaves propertyType unchanged and returns false. An unsupported non-null type still
    /// overwrites propertyType, so a later RestoreValue returns null.
    /// </summary>
    public bool StoreValue(object value, Type type)
    {
        if (type != null)
        {
            propertyType = type.ToString();
        }
        if (type == typeof(int))
        {
            intValue = (int)value;
            return true;
        }
        if (type == typeof(long))
        {
            longValue = (long)value;
            return true;
        }
        if (type == typeof(float))
        {
            floatValue = (float)value;
            return true;
        }
        if (type == typeof(double))
        {
            doubleValue = (double)value;
            return true;
        }
        if (type == typeof(bool))
        {
            boolValue = (bool)value;
            return true;
        }
        if (type == typeof(string))
        {
            stringValue = (string)value;
            return true;
        }
        // IsSubclassOf excludes UnityEngine.Object itself, so that exact type falls through and
        // returns false. Any derived type, such as Texture or GameObject, shares the single
        // genericUnityObject slot.
        if (type != null && type.IsSubclassOf(typeof(UnityEngine.Object)))
        {
            genericUnityObject = (UnityEngine.Object)value;
            return true;
        }
        if (type == typeof(Vector2))
        {
            vector2Value = (Vector2)value;
            return true;
        }
        if (type == typeof(Vector3))
        {
            vector3Value = (Vector3)value;
            return true;
        }
        if (type == typeof(Vector4))
        {
            vector4Value = (Vector4)value;
            return true;
        }
        if (type == typeof(Rect))
        {
            rectValue = (Rect)value;
            return true;
        }
        if (type == typeof(Bounds))
        {
            boundsValue = (Bounds)value;
            return true;
        }
        if (type == typeof(Color))
        {
            colorValue = (Color)value;
            return true;
        }
        if (type == typeof(AnimationCurve))
        {
            animationCurveValue = (AnimationCurve)value;
            return true;
        }
        return false;
    }

    /// <summary>
    /// The checks follow the same order as StoreValue, so each type reads back the field it was
    /// written to. Returns null when the name does not resolve or names an unsupported type.
    /// </summary>
    public object RestoreValue()
    {
        Type type = TryGetType();
        if (type == typeof(int))
        {
            return intValue;
        }
        if (type == typeof(long))
        {
            return longValue;
        }
        if (type == typeof(float))
        {
            return floatValue;
        }
        if (type == typeof(double))
        {
            return doubleValue;
        }
        if (type == typeof(bool))
        {
            return boolValue;
        }
        if (type == typeof(string))
        {
            return stringValue;
        }
        // The reference comes back typed as UnityEngine.Object, and the caller must cast it to the
        // recorded derived type.
        if (type != null && type.IsSubclassOf(typeof(UnityEngine.Object)))
        {
            return genericUnityObject;
        }
        if (type == typeof(Vector2))
        {
            return vector2Value;
        }
        if (type == typeof(Vector3))
        {
            return vector3Value;
        }
        if (type == typeof(Vector4))
        {
            return vector4Value;
        }
        if (type == typeof(Rect))
        {
            return rectValue;
        }
        if (type == typeof(Bounds))
        {
            return boundsValue;
        }
        if (type == typeof(Color))
        {
            return colorValue;
        }
        if (type == typeof(AnimationCurve))
        {
            return animationCurveValue;
        }
        return null;
    }
}
