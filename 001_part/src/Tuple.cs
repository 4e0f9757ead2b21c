using System;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class Tuple<T1, T2>
{
    public T1 first;
    public T2 second;

    public Tuple(T1 first, T2 second)
    {
        this.first = first;
        this.second = second;
    }

    private static readonly IEqualityComparer Item1Comparer = EqualityComparer<T1>.Default;
    private static readonly IEqualityComparer Item2Comparer = EqualityComparer<T2>.Default;

    public override string ToString()
    {
        return string.Format("<{0}, {1}>", first, second);
    }
    /// <summary>
    /// Null fields hash as zero; with 17 and 23 the hash depends on field order.
    /// </summary>
    public override int GetHashCode()
    {
        int hash = 17;  // we might as well start at a prime number. It's as good a start as any.
        hash = hash * 23 + Item1Comparer.GetHashCode(first);    // again, prime numbers FTW!
        hash = hash * 23 + Item2Comparer.GetHashCode(second);
        return hash;
    }
    /// <summary>
    /// Uses the default equality comparers, so null fields compare equal here.
    /// </summary>
    public override bool Equals(object obj)
    {
        var other = obj as Tuple<T1, T2>;
        if (ReferenceEquals(other, null))
            return false;
        return Item1Comparer.Equals(first, other.first)
            && Item2Comparer.Equals(second, other.second);
    }

    private static bool IsNull(object obj)
    {
        return object.ReferenceEquals(obj, null);
    }
    /// <summary>
    /// Like Equals, this uses the default equality comparers, so null fields compare equal.
    /// </summary>
    public static bool operator ==(Tuple<T1, T2> a, Tuple<T1, T2> b)
    {
        if (IsNull(a) && !IsNull(b))
            return false;
        if (!IsNull(a) && IsNull(b))
            return false;
        if (IsNull(a) && IsNull(b))
            return true;
        return Item1Comparer.Equals(a.first, b.first) && Item2Comparer.Equals(a.second, b.second);
    }
    public static bool operator !=(Tuple<T1, T2> a, Tuple<T1, T2> b)
    {
        return !(a == b);
    }
}
