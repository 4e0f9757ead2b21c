/*
 * Decides whether one boxed value passes a chosen SuperTriggerBehaviour.ComparisonType test
 * against another, and reports which tests make sense for a given type. CompareProperties branches
 * on the System.Type it is given, not on the runtime type of the values. It unboxes both values to
 * that type, putting a default in place of null, and runs that type's switch. Any type and test
 * pair it does not handle drops through to a final false. GetComparisonOptions returns, as ints,
 * exactly the tests that have a matching case in CompareProperties, so a caller offering only
 * those options always reaches a real comparison.
 */
using UnityEngine;

/// <summary>
/// Generic class made to compare object properties based in its Type.
/// </summary>
public static class GenericPropertyComparer
{
	/// <summary>
	/// Return true if the object properties pass the comparison test, based in the selected ComparisonType, "obj1" being compared against "obj2".
	/// </summary>
	public static bool CompareProperties (System.Type type, object obj1, object obj2, SuperTriggerBehaviour.ComparisonType comparisonType)
	{
		// The branches are tested in order on the declared type; when a branch's switch has no
		// case for comparisonType, control leaves the if, no later branch matches the same type,
		// and the method ends at return false.
		if (type == typeof(int)) {
			// Unboxing requires the boxed value to be exactly an int, so a boxed long or short
			// throws InvalidCastException instead of converting; null counts as 0, so null EQUAL 0
			// is true.
			int iObject1 = obj1 != null ? (int)obj1 : 0;
			int iObject2 = obj2 != null ? (int)obj2 : 0;
			switch (comparisonType) {
				case SuperTriggerBehaviour.ComparisonType.EQUAL:
					return iObject1.CompareTo (iObject2) == 0;
				case SuperTriggerBehaviour.ComparisonType.NOT_EQUAL:
					return iObject1.CompareTo (iObject2) != 0;
				case SuperTriggerBehaviour.ComparisonType.GREATER:
					return iObject1.CompareTo (iObject2) > 0;
				case SuperTriggerBehaviour.ComparisonType.EQUAL_GREATER:
					return iObject1.CompareTo (iObject2) >= 0;
				case SuperTriggerBehaviour.ComparisonType.LESSER:
					return iObject1.CompareTo (iObject2) < 0;
				case SuperTriggerBehaviour.ComparisonType.EQUAL_LESSER:
					return iObject1.CompareTo (iObject2) <= 0;
			}
		}
		if (type == typeof(long)) {
			// Same rules as the int branch with long; for example 5L against null becomes 5
			// against 0, so GREATER is true.
			long iObject1 = obj1 != null ? (long)obj1 : 0;
			long iObject2 = obj2 != null ? (long)obj2 : 0;
			switch (comparisonType) {
				case SuperTriggerBehaviour.ComparisonType.EQUAL:
					return iObject1.CompareTo (iObject2) == 0;
				case SuperTriggerBehaviour.ComparisonType.NOT_EQUAL:
					return iObject1.CompareTo (iObject2) != 0;
				case SuperTriggerBehaviour.ComparisonType.GREATER:
					return iObject1.CompareTo (iObject2) > 0;
				case SuperTriggerBehaviour.ComparisonType.EQUAL_GREATER:
					return iObject1.CompareTo (iObject2) >= 0;
				case SuperTriggerBehaviour.ComparisonType.LESSER:
					return iObject1.CompareTo (iObject2) < 0;
				case SuperTriggerBehaviour.ComparisonType.EQUAL_LESSER:
					return iObject1.CompareTo (iObject2) <= 0;
			}
		}
		if (type == typeof(float)) {
			float iObject1 = obj1 != null ? (float)obj1 : 0f;
			float iObject2 = obj2 != null ? (float)obj2 : 0f;
			// There is no EQUAL or NOT_EQUAL case here, so those requests reach return false.
			// float.CompareTo orders NaN below every number, so NaN LESSER 1f is true.
			switch (comparisonType) {
				case SuperTriggerBehaviour.ComparisonType.GREATER:
					return iObject1.CompareTo (iObject2) > 0;
				case SuperTriggerBehaviour.ComparisonType.EQUAL_GREATER:
					return iObject1.CompareTo (iObject2) >= 0;
				case SuperTriggerBehaviour.ComparisonType.LESSER:
					return iObject1.CompareTo (iObject2) < 0;
				case SuperTriggerBehaviour.ComparisonType.EQUAL_LESSER:
					return iObject1.CompareTo (iObject2) <= 0;
			}
		}
		if (type == typeof(double)) {
			double iObject1 = obj1 != null ? (double)obj1 : 0d;
			double iObject2 = obj2 != null ? (double)obj2 : 0d;
			// Same ordering tests as float, with null read as 0d.
			switch (comparisonType) {
				case SuperTriggerBehaviour.ComparisonType.GREATER:
					return iObject1.CompareTo (iObject2) > 0;
				case SuperTriggerBehaviour.ComparisonType.EQUAL_GREATER:
					return iObject1.CompareTo (iObject2) >= 0;
				case SuperTriggerBehaviour.ComparisonType.LESSER:
					return iObject1.CompareTo (iObject2) < 0;
				case SuperTriggerBehaviour.ComparisonType.EQUAL_LESSER:
					return iObject1.CompareTo (iObject2) <= 0;
			}
		}
		if (type == typeof(bool)) {
			bool iObject1 = obj1 != null ? (bool)obj1 : false;
			bool iObject2 = obj2 != null ? (bool)obj2 : false;
			// Only equality is defined for bool; null counts as false, so null EQUAL false is
			// true.
			switch (comparisonType) {
				case SuperTriggerBehaviour.ComparisonType.EQUAL:
					return iObject1 == iObject2;
				case SuperTriggerBehaviour.ComparisonType.NOT_EQUAL:
					return iObject1 != iObject2;
			}
		}
		// I'm comparing "string" versions. The reason behind it is because many objects (2d meshes, turn based numbers...) when
		// entering in the compare method, the object conversion can confuse. Like updating the ".text" property from "1.1" to "2" can generate problems.
		// Another big reason, it will be so much more easy to compare string to string.
		// I did this more for communication reasons than code performance. 
		if (type == typeof(string)) {
			// This is a reference cast, so a non-string value passed with type string throws
			// InvalidCastException; null becomes an empty string.
			string iObject1 = obj1 != null ? (string)obj1 : string.Empty;
			string iObject2 = obj2 != null ? (string)obj2 : string.Empty;
			// I'm comparing everything in lower case
			iObject1 = iObject1.ToLowerInvariant ();
			// Lowering both sides with the invariant culture makes every test here
			// case-insensitive: "Score" EQUAL "SCORE" is true.
			iObject2 = iObject2.ToLowerInvariant ();
			switch (comparisonType) {
				case SuperTriggerBehaviour.ComparisonType.EQUAL:
					return iObject1.Equals (iObject2);
				case SuperTriggerBehaviour.ComparisonType.NOT_EQUAL:
					return !iObject1.Equals (iObject2);
				// Every string contains the empty string, so a null or empty obj2 makes CONTAIN
				// true and NOT_CONTAIN false.
				case SuperTriggerBehaviour.ComparisonType.CONTAIN:
					return iObject1.Contains (iObject2);
				case SuperTriggerBehaviour.ComparisonType.NOT_CONTAIN:
					return !iObject1.Contains (iObject2);

				case SuperTriggerBehaviour.ComparisonType.GREATER:
				case SuperTriggerBehaviour.ComparisonType.LESSER:
				case SuperTriggerBehaviour.ComparisonType.EQUAL_LESSER:
				// EQUAL_GREATER has no label of its own but reaches this block through default, as
				// does any value not matched above.
				default:
				{
						// For numeric comparison, first I try to convert the string object to double then I compare...
						// If fails, compare the string objects
						double stringToDoubleObject1 = 0;
						double stringToDoubleObject2 = 0;
						// Both strings must parse, and && skips the second parse when the first
						// fails. TryParse follows the current culture, so whether "1.5" parses
						// depends on the decimal separator. Example: "10" and "9" parse to 10 and
						// 9, so GREATER is true, although in text order "10" sorts before "9".
						if (double.TryParse (iObject1, out stringToDoubleObject1) && double.TryParse (iObject2, out stringToDoubleObject2)) {
							switch (comparisonType) {
								case SuperTriggerBehaviour.ComparisonType.GREATER:
									return stringToDoubleObject1.CompareTo (stringToDoubleObject2) > 0;
								case SuperTriggerBehaviour.ComparisonType.EQUAL_GREATER:
									return stringToDoubleObject1.CompareTo (stringToDoubleObject2) >= 0;
								case SuperTriggerBehaviour.ComparisonType.LESSER:
									return stringToDoubleObject1.CompareTo (stringToDoubleObject2) < 0;
								case SuperTriggerBehaviour.ComparisonType.EQUAL_LESSER:
									return stringToDoubleObject1.CompareTo (stringToDoubleObject2) <= 0;
							}
						}
						// "1".CompareTo("2") correctly
						else {
							// The fallback uses string.CompareTo, which is culture-sensitive;
							// "10a" against "9" gives a negative result, so GREATER is false and
							// LESSER is true.
							switch (comparisonType) {
								case SuperTriggerBehaviour.ComparisonType.GREATER:
									return iObject1.CompareTo (iObject2) > 0;
								case SuperTriggerBehaviour.ComparisonType.EQUAL_GREATER:
									return iObject1.CompareTo (iObject2) >= 0;
								case SuperTriggerBehaviour.ComparisonType.LESSER:
									return iObject1.CompareTo (iObject2) < 0;
								case SuperTriggerBehaviour.ComparisonType.EQUAL_LESSER:
									return iObject1.CompareTo (iObject2) <= 0;
							}
						}
						// Reached only when comparisonType matched none of the inner cases;
						// control then leaves the string branch and ends at return false.
						break;
				}
			}
		}
		// IsSubclassOf is strict, so a type of exactly UnityEngine.Object skips this branch; the
		// null check keeps IsSubclassOf from being called on a null type.
		if (type != null && type.IsSubclassOf (typeof(UnityEngine.Object))) {
			// Object resolves to UnityEngine.Object here; the reference cast keeps null as null
			// rather than substituting a default.
			Object iObject1 = (Object)obj1;
			Object iObject2 = (Object)obj2;
			// In case directly compare
			switch (comparisonType) {
				case SuperTriggerBehaviour.ComparisonType.EQUAL:
					// Unity's overloaded == treats a destroyed object as equal to null, so a
					// destroyed object compared EQUAL with null gives true.
					return iObject1 == iObject2;
				case SuperTriggerBehaviour.ComparisonType.NOT_EQUAL:
					return iObject1 != iObject2;
			}
		}
		if (type == typeof(Vector2)) {
			// Unity's vector == is approximate and treats very close values as equal, so tiny
			// float drift does not break EQUAL; null becomes the zero vector.
			Vector2 iObject1 = obj1 != null ? (Vector2)obj1 : Vector2.zero;
			Vector2 iObject2 = obj2 != null ? (Vector2)obj2 : Vector2.zero;
			switch (comparisonType) {
				case SuperTriggerBehaviour.ComparisonType.EQUAL:
					return iObject1 == iObject2;
				case SuperTriggerBehaviour.ComparisonType.NOT_EQUAL:
					return iObject1 != iObject2;
			}
		}
		if (type == typeof(Vector3)) {
			Vector3 iObject1 = obj1 != null ? (Vector3)obj1 : Vector3.zero;
			Vector3 iObject2 = obj2 != null ? (Vector3)obj2 : Vector3.zero;
			switch (comparisonType) {
				case SuperTriggerBehaviour.ComparisonType.EQUAL:
					return iObject1 == iObject2;
				case SuperTriggerBehaviour.ComparisonType.NOT_EQUAL:
					return iObject1 != iObject2;
			}
		}
		if (type == typeof(Vector4)) {
			Vector4 iObject1 = obj1 != null ? (Vector4)obj1 : Vector4.zero;
			Vector4 iObject2 = obj2 != null ? (Vector4)obj2 : Vector4.zero;
			switch (comparisonType) {
				case SuperTriggerBehaviour.ComparisonType.EQUAL:
					return iObject1 == iObject2;
				case SuperTriggerBehaviour.ComparisonType.NOT_EQUAL:
					return iObject1 != iObject2;
			}
		}
		if (type == typeof(Rect)) {
			// Rect == compares position and size; null becomes a zero rect at the origin.
			Rect iObject1 = obj1 != null ? (Rect)obj1 : new Rect (0, 0, 0, 0);
			Rect iObject2 = obj2 != null ? (Rect)obj2 : new Rect (0, 0, 0, 0);
			switch (comparisonType) {
				case SuperTriggerBehaviour.ComparisonType.EQUAL:
					return iObject1 == iObject2;
				case SuperTriggerBehaviour.ComparisonType.NOT_EQUAL:
					return iObject1 != iObject2;
			}
		}
		if (type == typeof(Bounds)) {
			// A default Bounds has zero center and zero extents.
			Bounds iObject1 = obj1 != null ? (Bounds)obj1 : new Bounds ();
			Bounds iObject2 = obj2 != null ? (Bounds)obj2 : new Bounds ();
			switch (comparisonType) {
				case SuperTriggerBehaviour.ComparisonType.EQUAL:
					return iObject1 == iObject2;
				case SuperTriggerBehaviour.ComparisonType.NOT_EQUAL:
					return iObject1 != iObject2;
			}
		}
		if (type == typeof(Color)) {
			// Null counts as black, so null EQUAL Color.black is true.
			Color iObject1 = obj1 != null ? (Color)obj1 : Color.black;
			Color iObject2 = obj2 != null ? (Color)obj2 : Color.black;
			switch (comparisonType) {
				case SuperTriggerBehaviour.ComparisonType.EQUAL:
					return iObject1 == iObject2;
				case SuperTriggerBehaviour.ComparisonType.NOT_EQUAL:
					return iObject1 != iObject2;
			}
		}
		if (type == typeof(AnimationCurve)) {
			// AnimationCurve is a plain class, and == here compares references. Two separate
			// curves with the same keys are therefore not EQUAL, and when both inputs are null the
			// two fresh curves also differ, so EQUAL is false.
			AnimationCurve iObject1 = obj1 != null ? (AnimationCurve)obj1 : new AnimationCurve ();
			AnimationCurve iObject2 = obj2 != null ? (AnimationCurve)obj2 : new AnimationCurve ();
			switch (comparisonType) {
				case SuperTriggerBehaviour.ComparisonType.EQUAL:
					return iObject1 == iObject2;
				case SuperTriggerBehaviour.ComparisonType.NOT_EQUAL:
					return iObject1 != iObject2;
			}
		}
		// Reached for unhandled types, a null type, or a test with no case for a handled type.
		return false;
	}

	/// <summary>
	/// Returns a array of integers ("values of ComparisonType").
	/// </summary>
	public static int[] GetComparisonOptions (System.Type type)
	{
		// The ints are ComparisonType values; a new array is built on every call, so a caller may
		// change it freely.
		if (type == typeof(int) || type == typeof(long)) {
			return new [] {
				((int)SuperTriggerBehaviour.ComparisonType.EQUAL),
				((int)SuperTriggerBehaviour.ComparisonType.NOT_EQUAL),
				((int)SuperTriggerBehaviour.ComparisonType.GREATER),
				((int)SuperTriggerBehaviour.ComparisonType.EQUAL_GREATER),
				((int)SuperTriggerBehaviour.ComparisonType.LESSER),
				((int)SuperTriggerBehaviour.ComparisonType.EQUAL_LESSER)
			};
		}
		// CompareProperties has no equality cases for float or double either, so this list and
		// that method agree.
		if (type == typeof(float) || type == typeof(double)) {
			// Because of the lack of precision for this type of object, nobody will want to compare equally an object, so I eliminate the
			// "equal" and "not equal" options.
			return new [] {
				((int)SuperTriggerBehaviour.ComparisonType.GREATER),
				((int)SuperTriggerBehaviour.ComparisonType.EQUAL_GREATER),
				((int)SuperTriggerBehaviour.ComparisonType.LESSER),
				((int)SuperTriggerBehaviour.ComparisonType.EQUAL_LESSER)
			};
		}
		if (type == typeof(bool)) {
			return new [] {
				((int)SuperTriggerBehaviour.ComparisonType.EQUAL),
				((int)SuperTriggerBehaviour.ComparisonType.NOT_EQUAL)
			};
		}
		if (type == typeof(string)) {
			// EQUAL_GREATER appears here even though CompareProperties reaches it only through the
			// default label of its string switch.
			return new [] {
				((int)SuperTriggerBehaviour.ComparisonType.EQUAL),
				((int)SuperTriggerBehaviour.ComparisonType.NOT_EQUAL),
				((int)SuperTriggerBehaviour.ComparisonType.GREATER),
				((int)SuperTriggerBehaviour.ComparisonType.EQUAL_GREATER),
				((int)SuperTriggerBehaviour.ComparisonType.LESSER),
				((int)SuperTriggerBehaviour.ComparisonType.EQUAL_LESSER),
				((int)SuperTriggerBehaviour.ComparisonType.CONTAIN),
				((int)SuperTriggerBehaviour.ComparisonType.NOT_CONTAIN)
			};
		}
		// Uses the same strict subclass check as CompareProperties, so UnityEngine.Object itself
		// falls through to the empty list.
		if (type != null && type.IsSubclassOf (typeof(UnityEngine.Object))) {
			return new [] {
				((int)SuperTriggerBehaviour.ComparisonType.EQUAL),
				((int)SuperTriggerBehaviour.ComparisonType.NOT_EQUAL)
			};
		}
		if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4)) {
			return new [] {
				((int)SuperTriggerBehaviour.ComparisonType.EQUAL),
				((int)SuperTriggerBehaviour.ComparisonType.NOT_EQUAL)
			};
		}
		if (type == typeof(Rect)) {
			return new [] {
				((int)SuperTriggerBehaviour.ComparisonType.EQUAL),
				((int)SuperTriggerBehaviour.ComparisonType.NOT_EQUAL)
			};
		}
		if (type == typeof(Bounds)) {
			return new [] {
				((int)SuperTriggerBehaviour.ComparisonType.EQUAL),
				((int)SuperTriggerBehaviour.ComparisonType.NOT_EQUAL)
			};
		}
		if (type == typeof(Color)) {
			return new [] {
				((int)SuperTriggerBehaviour.ComparisonType.EQUAL),
				((int)SuperTriggerBehaviour.ComparisonType.NOT_EQUAL)
			};
		}
		if (type == typeof(AnimationCurve)) {
			return new [] {
				((int)SuperTriggerBehaviour.ComparisonType.EQUAL),
				((int)SuperTriggerBehaviour.ComparisonType.NOT_EQUAL)
			};
		}
		// A null type or any type not listed above, for example Quaternion, gets no options,
		// matching CompareProperties returning false for every test on it.
		return new int[] {
		};
	}
}
