/*
 * Converts a boxed value of one of a fixed set of primitive and Unity types into another type from
 * that same set, and returns the result boxed as object. TryConvertProperty reads the value's
 * runtime type and wraps the value in the matching private converter subclass. That converter's
 * ConvertValue then dispatches on the destination type to one of its To methods. Every converter
 * implements the full set of To methods, so each supported source and destination pair has a fixed
 * rule: a cast, a System.Convert call, a copy of components by position, or a zero, false or null
 * default. Unrecognised sources come back unchanged, while unrecognised destinations yield null.
 */
using System;
using UnityEngine;

/// <summary>
/// Converts types inline at runtime by converting the incoming type to a destination type using <seealso cref="GenericConverter"/>.
/// </summary>
public static class GenericPropertyConverter
{
    /// <summary>
    /// Convert property
    /// </summary>
    /// <param name="destinationType">The type to convert the object to.</param>
    /// <param name="obj">The object to convert.</param>
    /// <returns>A converted value.</returns>
    public static object TryConvertProperty(Type destinationType, object obj)
    {
        // Grab the source type
        Type sourceType = obj.GetType();

        // The converter that will be used to convert the value
        GenericConverter converter = null;


        // The source type comes from obj.GetType(), so a null obj has already thrown
        // NullReferenceException by this point. The checks are separate ifs rather than else-ifs,
        // so a later match would overwrite an earlier converter. The non-Unity checks compare
        // exact types, so an enum, a short, a byte or a decimal matches none of them.
        if (sourceType == typeof(int))
        {
            // Convert from int
            converter = new FromInt32Converter(obj);
        }

        // A long keeps its full 64-bit value until a To method narrows it; ToInt32 on 5000000000
        // throws OverflowException.
        if (sourceType == typeof(long))
        {
            // Convert from long
            converter = new FromInt64Converter(obj);
        }

        if (sourceType == typeof(float))
        {
            // Convert from float
            converter = new FromSingleConverter(obj);
        }

        if (sourceType == typeof(double))
        {
            // Convert from double
            converter = new FromDoubleConverter(obj);
        }

        if (sourceType == typeof(bool))
        {
            // Convert from bool
            converter = new FromBooleanConverter(obj);
        }

        // FromStringConverter parses the text with the current culture, so text that isn't a valid
        // number or boolean makes the conversion throw rather than return a default.
        if (sourceType == typeof(string))
        {
            // Convert from string
            converter = new FromStringConverter(obj);
        }
        
        // IsSubclassOf is false for the type itself, so only instances of types derived from
        // UnityEngine.Object take this branch; a value whose runtime type is exactly
        // UnityEngine.Object is returned unchanged.
        if (sourceType != null && sourceType.IsSubclassOf(typeof(UnityEngine.Object)))
        {
            // Convert from Unity Object
            converter = new FromUnityObjectConverter(obj);
        }

        // Vector sources convert to numbers through their length and to the other structs by
        // copying components in order, padding missing slots with zero.
        if (sourceType == typeof(Vector2))
        {
            // Convert from vector2
            converter = new FromVector2Converter(obj);
        }

        if (sourceType == typeof(Vector3))
        {
            // Convert from Vector3
            converter = new FromVector3Converter(obj);
        }

        if (sourceType == typeof(Vector4))
        {
            // Convert from Vector4
            converter = new FromVector4Converter(obj);
        }

        // Rect, Bounds and Color sources copy their fields into the other structs by position, but
        // convert to every numeric type as zero and to bool as false.
        if (sourceType == typeof(Rect))
        {
            // Convert from Rect
            converter = new FromRectConverter(obj);
        }

        if (sourceType == typeof(Bounds))
        {
            // Convert from Bounds
            converter = new FromBoundsConverter(obj);
        }

        if (sourceType == typeof(Color))
        {
            // Convert from Color
            converter = new FromColorConverter(obj);
        }

        // A curve converts only to itself or to a string; every other destination gets a zero,
        // false or null default.
        if (sourceType == typeof(AnimationCurve))
        {
            // Convert from AnimationCurve
            converter = new FromAnimationCurveConverter(obj);
        }

        // A null converter means the source type was none of those above. When a converter exists
        // but the destination isn't one it handles, ConvertValue returns null, and that null is
        // returned here instead of the original obj.
        if (converter != null)
        {
            // Convert the value!
            return converter.ConvertValue(destinationType);
        }

        // The result alone doesn't show whether a conversion happened: a Quaternion with
        // destination float comes back as the same Quaternion.
        return obj;
    }

    /// <summary>
    /// A generic converter for converting sources into destinations.
    /// </summary>
    private abstract class GenericConverter
    {
        // The object value to be converted
        protected object obj;

        // Abstract base but compiled bindings for conversions
        #region Abstract Members

        public abstract int ToInt32();
        /// <summary>
        /// Each To method serves one destination branch of ConvertValue, and every concrete
        /// converter must implement all fourteen declared here, which gives a result for any pair
        /// of supported types.
        /// </summary>
        public abstract long ToInt64();
        public abstract float ToSingle();
        public abstract double ToDouble();
        public abstract bool ToBoolean();
        /// <summary>
        /// The new modifier hides object.ToString with an abstract member, forcing each subclass to
        /// supply its own string conversion; the subclasses' overrides bind to this declaration,
        /// and ConvertValue reaches them through virtual dispatch.
        /// </summary>
        public abstract new string ToString();
        /// <summary>
        /// The return type is the base UnityEngine.Object, so converters hand back the source
        /// reference as is; nothing here casts it to the subclass the caller asked for.
        /// </summary>
        public abstract UnityEngine.Object ToUnityObject();
        public abstract Vector2 ToVector2();
        public abstract Vector3 ToVector3();
        public abstract Vector4 ToVector4();
        public abstract Rect ToRect();
        public abstract Bounds ToBounds();
        public abstract Color ToColor();
        public abstract AnimationCurve ToAnimationCurve();

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="obj">The object to convert.</param>
        public GenericConverter(object obj)
        {
            // Stores the reference without checking it. The subclasses unbox it with a cast to
            // their own source type on every To call, so the value must be exactly that type or
            // the cast throws InvalidCastException; TryConvertProperty ensures this by choosing
            // the converter from obj.GetType().
            this.obj = obj;
        }

        /// <summary>
        /// Determines the destination type and will perform the appropriate conversion that was defined at use (based on the abstract functions & their implementations).
        /// </summary>
        /// <param name="destinationType">The destination type.</param>
        /// <returns>Converted value; otherwise <c>null</c>.</returns>
        public virtual object ConvertValue(Type destinationType)
        {
            // Destination checks run in order and the first match returns. A null destinationType
            // fails every equality test and the null guard before IsSubclassOf, so it falls
            // through to the null result.
            if (destinationType == typeof(int))
            {
                // The int result is boxed into object here, as are the struct results below.
                return ToInt32();
            }

            if (destinationType == typeof(long))
            {
                return ToInt64();
            }

            if (destinationType == typeof(float))
            {
                return ToSingle();
            }

            if (destinationType == typeof(double))
            {
                return ToDouble();
            }

            if (destinationType == typeof(bool))
            {
                return ToBoolean();
            }

            // Calls the abstract ToString declared above, so the text follows each converter's
            // rule; a float 1.5 goes through Convert.ToString under the current culture.
            if (destinationType == typeof(string))
            {
                return ToString();
            }

            // Any destination derived from UnityEngine.Object routes to the single ToUnityObject
            // method; typeof(UnityEngine.Object) itself fails IsSubclassOf and gets null.
            if (destinationType != null && destinationType.IsSubclassOf(typeof(UnityEngine.Object)))
            {
                return ToUnityObject();
            }

            if (destinationType == typeof(Vector2))
            {
                return ToVector2();
            }

            if (destinationType == typeof(Vector3))
            {
                return ToVector3();
            }

            if (destinationType == typeof(Vector4))
            {
                return ToVector4();
            }

            if (destinationType == typeof(Rect))
            {
                return ToRect();
            }

            if (destinationType == typeof(Bounds))
            {
                return ToBounds();
            }

            if (destinationType == typeof(Color))
            {
                return ToColor();
            }

            if (destinationType == typeof(AnimationCurve))
            {
                return ToAnimationCurve();
            }

            // Reached for any destination outside the supported set, such as typeof(object), short
            // or int?, so those requests return null.
            return null;
        }
    }

    /// <summary>
    /// Converts int sources through System.Convert; every Unity struct destination gets its
    /// all-zero default, and the reference-type destinations get null.
    /// </summary>
    private class FromInt32Converter : GenericConverter
    {
        public FromInt32Converter(object obj) : base(obj) { }
        /// <summary>
        /// A plain unbox, because obj was boxed as exactly int.
        /// </summary>
        public override int ToInt32() { return (int)obj; }
        public override long ToInt64() { return Convert.ToInt64((int)obj); }
        /// <summary>
        /// float can't represent every int exactly: 16777217 becomes 16777216.
        /// </summary>
        public override float ToSingle() { return Convert.ToSingle((int)obj); }
        public override double ToDouble() { return Convert.ToDouble((int)obj); }
        /// <summary>
        /// Any nonzero value gives true: 0 gives false, while 1 and -3 both give true.
        /// </summary>
        public override bool ToBoolean() { return Convert.ToBoolean((int)obj); }
        public override string ToString() { return Convert.ToString((int)obj); }
        public override UnityEngine.Object ToUnityObject() { return null; }
        public override Vector2 ToVector2() { return new Vector2(); }
        public override Vector3 ToVector3() { return new Vector3(); }
        public override Vector4 ToVector4() { return new Vector4(); }
        public override Rect ToRect() { return new Rect(); }
        public override Bounds ToBounds() { return new Bounds(); }
        /// <summary>
        /// new Color() is (0, 0, 0, 0), transparent black, while the Vector2 and Vector3 converters
        /// set alpha to 1.
        /// </summary>
        public override Color ToColor() { return new Color(); }
        public override AnimationCurve ToAnimationCurve() { return null; }
    }

    /// <summary>
    /// Follows the same rules as the int converter, except that narrowing to int can overflow.
    /// </summary>
    private class FromInt64Converter : GenericConverter
    {
        public FromInt64Converter(object obj) : base(obj) { }
        /// <summary>
        /// Convert.ToInt32 checks the range and throws OverflowException outside int, for example
        /// on 3000000000.
        /// </summary>
        public override int ToInt32() { return Convert.ToInt32((long)obj); }
        public override long ToInt64() { return (long)obj; }
        /// <summary>
        /// float keeps about seven significant digits, so 123456789 becomes 123456792.
        /// </summary>
        public override float ToSingle() { return Convert.ToSingle((long)obj); }
        public override double ToDouble() { return Convert.ToDouble((long)obj); }
        public override bool ToBoolean() { return Convert.ToBoolean((long)obj); }
        public override string ToString() { return Convert.ToString((long)obj); }
        public override UnityEngine.Object ToUnityObject() { return null; }
        public override Vector2 ToVector2() { return new Vector2(); }
        public override Vector3 ToVector3() { return new Vector3(); }
        public override Vector4 ToVector4() { return new Vector4(); }
        public override Rect ToRect() { return new Rect(); }
        public override Bounds ToBounds() { return new Bounds(); }
        public override Color ToColor() { return new Color(); }
        public override AnimationCurve ToAnimationCurve() { return null; }
    }

    /// <summary>
    /// Converts float sources; conversions to integer types round rather than truncate.
    /// </summary>
    private class FromSingleConverter : GenericConverter
    {
        public FromSingleConverter(object obj) : base(obj) { }
        /// <summary>
        /// Rounds to the nearest integer, with ties going to the even one: 2.5 gives 2, 3.5 gives 4
        /// and 2.7 gives 3. NaN or values outside the int range throw OverflowException.
        /// </summary>
        public override int ToInt32() { return Convert.ToInt32((float)obj); }
        public override long ToInt64() { return Convert.ToInt64((float)obj); }
        public override float ToSingle() { return (float)obj; }
        /// <summary>
        /// Widening is exact but exposes the float's binary value, so 0.1f becomes about
        /// 0.100000001490116.
        /// </summary>
        public override double ToDouble() { return Convert.ToDouble((float)obj); }
        public override bool ToBoolean() { return Convert.ToBoolean((float)obj); }
        /// <summary>
        /// Formats with the current culture, so 1.5f can come out as "1,5" where the decimal
        /// separator is a comma.
        /// </summary>
        public override string ToString() { return Convert.ToString((float)obj); }
        public override UnityEngine.Object ToUnityObject() { return null; }
        public override Vector2 ToVector2() { return new Vector2(); }
        public override Vector3 ToVector3() { return new Vector3(); }
        public override Vector4 ToVector4() { return new Vector4(); }
        public override Rect ToRect() { return new Rect(); }
        public override Bounds ToBounds() { return new Bounds(); }
        public override Color ToColor() { return new Color(); }
        public override AnimationCurve ToAnimationCurve() { return null; }
    }

    /// <summary>
    /// Converts double sources with the same rounding rules as the float converter.
    /// </summary>
    private class FromDoubleConverter : GenericConverter
    {
        public FromDoubleConverter(object obj) : base(obj) { }
        /// <summary>
        /// Ties round to even here too: 0.5 gives 0 and 1.5 gives 2.
        /// </summary>
        public override int ToInt32() { return Convert.ToInt32((double)obj); }
        public override long ToInt64() { return Convert.ToInt64((double)obj); }
        /// <summary>
        /// Narrowing doesn't throw: values beyond the float range become infinity, and extra
        /// precision is rounded away.
        /// </summary>
        public override float ToSingle() { return Convert.ToSingle((double)obj); }
        public override double ToDouble() { return (double)obj; }
        public override bool ToBoolean() { return Convert.ToBoolean((double)obj); }
        public override string ToString() { return Convert.ToString((double)obj); }
        public override UnityEngine.Object ToUnityObject() { return null; }
        public override Vector2 ToVector2() { return new Vector2(); }
        public override Vector3 ToVector3() { return new Vector3(); }
        public override Vector4 ToVector4() { return new Vector4(); }
        public override Rect ToRect() { return new Rect();  }
        public override Bounds ToBounds() { return new Bounds(); }
        public override Color ToColor() { return new Color(); }
        public override AnimationCurve ToAnimationCurve() { return null; }
    }

    /// <summary>
    /// true maps to 1 and false maps to 0 for every numeric destination.
    /// </summary>
    private class FromBooleanConverter : GenericConverter
    {
        public FromBooleanConverter(object obj) : base(obj) { }
        public override int ToInt32() { return Convert.ToInt32((bool)obj); }
        public override long ToInt64() { return Convert.ToInt64((bool)obj); }
        public override float ToSingle() { return Convert.ToSingle((bool)obj); }
        public override double ToDouble() { return Convert.ToDouble((bool)obj); }
        public override bool ToBoolean() { return (bool)obj; }
        /// <summary>
        /// Produces "True" or "False", with a capital first letter.
        /// </summary>
        public override string ToString() { return Convert.ToString((bool)obj); }
        public override UnityEngine.Object ToUnityObject() { return null; }
        public override Vector2 ToVector2() { return new Vector2(); }
        public override Vector3 ToVector3() { return new Vector3(); }
        public override Vector4 ToVector4() { return new Vector4(); }
        public override Rect ToRect() { return new Rect(); }
        public override Bounds ToBounds() { return new Bounds(); }
        public override Color ToColor() { return new Color();  }
        public override AnimationCurve ToAnimationCurve() { return null; }
    }

    /// <summary>
    /// Converts string sources; the numeric To methods parse the text with the current culture and
    /// throw FormatException on text such as "abc".
    /// </summary>
    private class FromStringConverter : GenericConverter
    {
        public FromStringConverter(object obj) : base(obj) { }
        public override int ToInt32() { return Convert.ToInt32((string)obj); }
        public override long ToInt64() { return Convert.ToInt64((string)obj); }
        public override float ToSingle() { return Convert.ToSingle((string)obj); }
        public override double ToDouble() { return Convert.ToDouble((string)obj); }
 
        /// <summary>
        /// Numeric text is tried first, with the current culture, so "0" or "0.0" maps to false and
        /// any other number, such as "2.5" or "-1", maps to true; Convert.ToBoolean on the string
        /// alone would reject all of these.
        /// </summary>
        public override bool ToBoolean()
        {
            double val = 0.0;
            if (double.TryParse((string)obj, out val))
                return Convert.ToBoolean(val);
            // Non-numeric text falls back to boolean parsing, which accepts "true" or "false" in
            // any letter case, with surrounding whitespace allowed; other text, such as "yes",
            // throws FormatException.
            return Convert.ToBoolean((string)obj); 
        }

        public override string ToString() { return (string)obj; }
        public override UnityEngine.Object ToUnityObject() { return null; }
        public override Vector2 ToVector2() { return new Vector2(); }
        public override Vector3 ToVector3() { return new Vector3(); }
        public override Vector4 ToVector4() { return new Vector4(); }
        public override Rect ToRect() { return new Rect(); }
        public override Bounds ToBounds() { return new Bounds(); }
        public override Color ToColor() { return new Color(); }
        public override AnimationCurve ToAnimationCurve() { return null; }
    }

    /// <summary>
    /// Only the string and UnityEngine.Object destinations use the object itself; numbers give zero
    /// and bool gives false, even for a live object.
    /// </summary>
    private class FromUnityObjectConverter : GenericConverter
    {
        public FromUnityObjectConverter(object obj) : base(obj) { }
        public override int ToInt32() { return 0; }
        public override long ToInt64() { return 0; }
        public override float ToSingle() { return 0.0f; }
        public override double ToDouble() { return 0.0; }
        public override bool ToBoolean() { return false; }
        public override string ToString() { return ((UnityEngine.Object)obj).ToString(); }
        /// <summary>
        /// Returns the same reference, so the caller shares the live object.
        /// </summary>
        public override UnityEngine.Object ToUnityObject() { return (UnityEngine.Object)obj; }
        /// <summary>
        /// A scene object has no struct equivalent, so these return the all-zero default.
        /// </summary>
        public override Vector2 ToVector2() { return new Vector2(); }
        public override Vector3 ToVector3() { return new Vector3(); }
        public override Vector4 ToVector4() { return new Vector4(); }
        public override Rect ToRect() { return new Rect(); }
        public override Bounds ToBounds() { return new Bounds(); }
        public override Color ToColor() { return new Color(); }
        public override AnimationCurve ToAnimationCurve() { return null; }
    }

    /// <summary>
    /// Numeric destinations use the vector's length; struct destinations take x and y in the first
    /// two slots, with the remaining slots set to zero.
    /// </summary>
    private class FromVector2Converter : GenericConverter
    {
        public FromVector2Converter(object obj) : base(obj) { }
        /// <summary>
        /// Always false, even for a nonzero vector.
        /// </summary>
        public override bool ToBoolean() { return false; }
        /// <summary>
        /// FloorToInt rounds the length down instead of to nearest: (3, 4) gives 5, and (1, 1),
        /// with length about 1.414, gives 1.
        /// </summary>
        public override int ToInt32() { return Mathf.FloorToInt(((Vector2)obj).magnitude); }
        /// <summary>
        /// FloorToInt computes an int that is then widened, so the result stays within the int
        /// range.
        /// </summary>
        public override long ToInt64() { return Mathf.FloorToInt(((Vector2)obj).magnitude); }
        public override float ToSingle() { return ((Vector2)obj).magnitude; }
        /// <summary>
        /// The float length is widened, so the value carries float precision only.
        /// </summary>
        public override double ToDouble() { return ((Vector2)obj).magnitude; }
        /// <summary>
        /// The "G" format is applied to each component, giving the general numeric form of x and y.
        /// </summary>
        public override string ToString() { return ((Vector2)obj).ToString("G"); }
        /// <summary>
        /// Boxed struct sources have no UnityEngine.Object equivalent, so this returns null.
        /// </summary>
        public override UnityEngine.Object ToUnityObject() { return null; }
        public override Vector2 ToVector2() { return (Vector2)obj; }
        public override Vector3 ToVector3() { return new Vector3( ((Vector2)obj).x, ((Vector2)obj).y, 0); }
        public override Vector4 ToVector4() { return new Vector4( ((Vector2)obj).x, ((Vector2)obj).y, 0, 0); }
        /// <summary>
        /// x and y become the position and the size stays zero, so the result is an empty rectangle
        /// at that point.
        /// </summary>
        public override Rect ToRect() { return new Rect( ((Vector2)obj).x, ((Vector2)obj).y, 0, 0); }
        /// <summary>
        /// The vector becomes the center in the z = 0 plane, with zero size.
        /// </summary>
        public override Bounds ToBounds() { return new Bounds( new Vector3(((Vector2)obj).x, ((Vector2)obj).y, 0), new Vector3(0, 0, 0)); }
        /// <summary>
        /// Color components aren't clamped: (0.5, 1) gives an opaque Color(0.5, 1, 0, 1).
        /// </summary>
        public override Color ToColor() { return new Color( ((Vector2)obj).x, ((Vector2)obj).y, 0.0f, 1.0f); }
        public override AnimationCurve ToAnimationCurve() { return null; }
    }

    private class FromVector3Converter : GenericConverter
    {
        public FromVector3Converter(object obj) : base(obj) { }
        public override bool ToBoolean() { return false; }
        /// <summary>
        /// (1, 2, 2) has length 3 and so gives 3.
        /// </summary>
        public override int ToInt32() { return Mathf.FloorToInt(((Vector3)obj).magnitude); }
        public override long ToInt64() { return Mathf.FloorToInt(((Vector3)obj).magnitude); }
        public override float ToSingle() { return ((Vector3)obj).magnitude; }
        public override double ToDouble() { return ((Vector3)obj).magnitude; }
        public override string ToString() { return ((Vector3)obj).ToString("G"); }
        public override UnityEngine.Object ToUnityObject() { return null; }
        public override Vector2 ToVector2() { return new Vector2(((Vector3)obj).x, ((Vector3)obj).y); }
        public override Vector3 ToVector3() { return (Vector3)obj; }
        public override Vector4 ToVector4() { return new Vector4(((Vector3)obj).x, ((Vector3)obj).y, ((Vector3)obj).z, 0); }
        /// <summary>
        /// z becomes the width and the height stays zero; components are placed by position, not by
        /// geometric meaning.
        /// </summary>
        public override Rect ToRect() { return new Rect( ((Vector3)obj).x, ((Vector3)obj).y, ((Vector3)obj).z, 0); }
        public override Bounds ToBounds() { return new Bounds( new Vector3( ((Vector3)obj).x, ((Vector3)obj).y, ((Vector3)obj).z), new Vector3(0,0,0)); }
        /// <summary>
        /// x, y and z fill red, green and blue, and alpha is fixed at 1.
        /// </summary>
        public override Color ToColor() { return new Color( ((Vector3)obj).x, ((Vector3)obj).y, ((Vector3)obj).z, 1); }
        public override AnimationCurve ToAnimationCurve() { return null; }
    }

    /// <summary>
    /// Copies all four components in order into Rect, Color and Vector4, and drops the trailing
    /// ones for Vector2 and Vector3.
    /// </summary>
    private class FromVector4Converter : GenericConverter
    {
        public FromVector4Converter(object obj) : base(obj) { }
        public override bool ToBoolean() { return false; }
        public override int ToInt32() { return Mathf.FloorToInt(((Vector4)obj).magnitude); }
        public override long ToInt64() { return Mathf.FloorToInt(((Vector4)obj).magnitude); }
        public override float ToSingle() { return ((Vector4)obj).magnitude; }
        public override double ToDouble() { return ((Vector4)obj).magnitude; }
        public override string ToString() { return ((Vector4)obj).ToString("G"); }
        public override UnityEngine.Object ToUnityObject() { return null; }
        public override Vector2 ToVector2() { return new Vector2( ((Vector4)obj).x, ((Vector4)obj).y); }
        public override Vector3 ToVector3() { return new Vector3( ((Vector4)obj).x, ((Vector4)obj).y, ((Vector4)obj).z); }
        public override Vector4 ToVector4() { return (Vector4)obj; }
        /// <summary>
        /// (1, 2, 3, 4) gives a rectangle at (1, 2) that is 3 wide and 4 high.
        /// </summary>
        public override Rect ToRect() { return new Rect( ((Vector4)obj).x, ((Vector4)obj).y, ((Vector4)obj).z, ((Vector4)obj).w); }
        /// <summary>
        /// x and y form the center and z and w the size, both in the z = 0 plane: (1, 2, 3, 4)
        /// gives center (1, 2, 0) and size (3, 4, 0).
        /// </summary>
        public override Bounds ToBounds() { return new Bounds(new Vector3(((Vector4)obj).x, ((Vector4)obj).y, 0), new Vector3(((Vector4)obj).z, ((Vector4)obj).w, 0)); }
        /// <summary>
        /// w becomes alpha, unlike the Vector2 and Vector3 converters, which force alpha to 1.
        /// </summary>
        public override Color ToColor() { return new Color( ((Vector4)obj).x, ((Vector4)obj).y, ((Vector4)obj).z, ((Vector4)obj).w); }
        public override AnimationCurve ToAnimationCurve() { return null; }
    }

    /// <summary>
    /// Struct destinations receive x, y, width and height in that order, and numeric and bool
    /// destinations get zero or false.
    /// </summary>
    private class FromRectConverter : GenericConverter
    {
        public FromRectConverter(object obj) : base(obj) { }
        public override int ToInt32() { return 0; }
        public override long ToInt64() { return 0; }
        public override float ToSingle() { return 0.0f; }
        public override double ToDouble() { return 0.0; }
        public override bool ToBoolean() { return false; }
        public override string ToString() { return ((Rect)obj).ToString(); }
        public override UnityEngine.Object ToUnityObject() { return null; }
        public override Vector2 ToVector2() { return new Vector2( ((Rect)obj).x, ((Rect)obj).y); }
        /// <summary>
        /// The third slot holds the width, so the height is lost.
        /// </summary>
        public override Vector3 ToVector3() { return new Vector3( ((Rect)obj).x, ((Rect)obj).y, ((Rect)obj).width); }
        public override Vector4 ToVector4() { return new Vector4( ((Rect)obj).x, ((Rect)obj).y, ((Rect)obj).width, ((Rect)obj).height); }
        public override Rect ToRect() { return (Rect)obj; }
        /// <summary>
        /// The corner x and y become the Bounds center. Rect(10, 20, 4, 6) gives center (10, 20, 0)
        /// and size (4, 6, 0), and FromBoundsConverter.ToRect turns that back into Rect(10, 20, 4,
        /// 6).
        /// </summary>
        public override Bounds ToBounds() { return new Bounds( new Vector3( ((Rect)obj).x, ((Rect)obj).y, 0), new Vector3( ((Rect)obj).width, ((Rect)obj).height, 0)); }
        /// <summary>
        /// A Rect measured in pixels gives color components well above 1.
        /// </summary>
        public override Color ToColor() { return new Color( ((Rect)obj).x, ((Rect)obj).y, ((Rect)obj).width, ((Rect)obj).height); }
        public override AnimationCurve ToAnimationCurve() { return null; }
    }

    /// <summary>
    /// Struct destinations read the center and size, ignoring size.z throughout and center.z
    /// everywhere except ToVector3.
    /// </summary>
    private class FromBoundsConverter : GenericConverter
    {
        public FromBoundsConverter(object obj) : base(obj) { }
        public override int ToInt32() { return 0; }
        public override long ToInt64() { return 0; }
        public override float ToSingle() { return 0.0f; }
        public override double ToDouble() { return 0.0; }
        public override bool ToBoolean() { return false; }
        public override string ToString() { return ((Bounds)obj).ToString(); }
        public override UnityEngine.Object ToUnityObject() { return null; }
        public override Vector2 ToVector2() { return new Vector2( ((Bounds)obj).center.x, ((Bounds)obj).center.y); }
        /// <summary>
        /// Only the center is kept; the size is dropped.
        /// </summary>
        public override Vector3 ToVector3() { return new Vector3( ((Bounds)obj).center.x, ((Bounds)obj).center.y, ((Bounds)obj).center.z); }
        public override Vector4 ToVector4() { return new Vector4( ((Bounds)obj).center.x, ((Bounds)obj).center.y, ((Bounds)obj).size.x, ((Bounds)obj).size.y); }
        /// <summary>
        /// The center becomes the Rect corner, so a box with center (0, 0, 0) and size (2, 2, 2)
        /// gives Rect(0, 0, 2, 2), not its footprint.
        /// </summary>
        public override Rect ToRect() { return new Rect( ((Bounds)obj).center.x, ((Bounds)obj).center.y, ((Bounds)obj).size.x, ((Bounds)obj).size.y); }
        public override Bounds ToBounds() { return (Bounds)obj; }
        public override Color ToColor() { return new Color( ((Bounds)obj).center.x, ((Bounds)obj).center.y, ((Bounds)obj).size.x, ((Bounds)obj).size.y); }
        public override AnimationCurve ToAnimationCurve() { return null; }
    }

    /// <summary>
    /// Channels map in r, g, b, a order into the vector, Rect and Bounds slots.
    /// </summary>
    private class FromColorConverter : GenericConverter
    {
        public FromColorConverter(object obj) : base(obj) { }
        public override int ToInt32() { return 0; }
        public override long ToInt64() { return 0; }
        public override float ToSingle() { return 0.0f; }
        public override double ToDouble() { return 0.0; }
        public override bool ToBoolean() { return false; }
        public override string ToString() { return ((Color)obj).ToString(); }
        public override UnityEngine.Object ToUnityObject() { return null; }
        /// <summary>
        /// Blue and alpha are dropped.
        /// </summary>
        public override Vector2 ToVector2() { return new Vector2( ((Color)obj).r, ((Color)obj).g); }
        public override Vector3 ToVector3() { return new Vector3( ((Color)obj).r, ((Color)obj).g, ((Color)obj).b); }
        public override Vector4 ToVector4() { return new Vector4( ((Color)obj).r, ((Color)obj).g, ((Color)obj).b, ((Color)obj).a); }
        public override Rect ToRect() { return new Rect( ((Color)obj).r, ((Color)obj).g, ((Color)obj).b, ((Color)obj).a); }
        /// <summary>
        /// Red and green become the center and blue and alpha the size, in the z = 0 plane.
        /// </summary>
        public override Bounds ToBounds() { return new Bounds(new Vector3( ((Color)obj).r, ((Color)obj).g, 0), new Vector3( ((Color)obj).b, ((Color)obj).a, 0)); }
        public override Color ToColor() { return (Color)obj; }
        public override AnimationCurve ToAnimationCurve() { return null; }
    }

    /// <summary>
    /// Only ToString and ToAnimationCurve use the curve itself.
    /// </summary>
    private class FromAnimationCurveConverter : GenericConverter
    {
        public FromAnimationCurveConverter(object obj) : base(obj) { }
        public override int ToInt32() { return 0; }
        public override long ToInt64() { return 0; }
        public override float ToSingle() { return 0.0f; }
        public override double ToDouble() { return 0.0; }
        public override bool ToBoolean() { return false; }
        public override string ToString() { return ((AnimationCurve)obj).ToString(); }
        public override UnityEngine.Object ToUnityObject() { return null; }
        /// <summary>
        /// A curve has no struct equivalent, so these return the all-zero default.
        /// </summary>
        public override Vector2 ToVector2() { return new Vector2(); }
        public override Vector3 ToVector3() { return new Vector3(); }
        public override Vector4 ToVector4() { return new Vector4(); }
        public override Rect ToRect() { return new Rect(); }
        public override Bounds ToBounds() { return new Bounds(); }
        public override Color ToColor() { return new Color(); }
        /// <summary>
        /// Returns the same instance, so key edits made through the result also change the source
        /// curve.
        /// </summary>
        public override AnimationCurve ToAnimationCurve() { return (AnimationCurve)obj; }
    }
}
