// Stand-in for UnityEngine's JsonUtility (engine stand-in; see README).
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    // Writes what Unity serializes: public fields and [SerializeField] private fields; nested objects
    // only when their type is [Serializable]; enums as numbers.
    public static class JsonUtility
    {
        public static string ToJson(object obj, bool prettyPrint = false)
        {
            StringBuilder sb = new StringBuilder();
            WriteObject(sb, obj, prettyPrint, 0);
            return sb.ToString();
        }

        private static void WriteObject(StringBuilder sb, object obj, bool pretty, int depth)
        {
            sb.Append('{');
            bool first = true;
            foreach (FieldInfo field in obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!Serialized(field))
                {
                    continue;
                }
                sb.Append(first ? "" : ",");
                first = false;
                NewLine(sb, pretty, depth + 1);
                sb.Append('"').Append(field.Name).Append("\":");
                if (pretty) sb.Append(' ');
                WriteValue(sb, field.GetValue(obj), pretty, depth + 1);
            }
            if (!first) NewLine(sb, pretty, depth);
            sb.Append('}');
        }

        private static bool Serialized(FieldInfo field)
        {
            if (field.IsNotSerialized || (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null))
            {
                return false;
            }
            Type type = field.FieldType;
            Type element = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : type;
            // Unlike Unity, this check lets through three things Unity skips: any struct, not only
            // [Serializable] or built-in ones; readonly fields; and any generic type, judged by
            // its first type argument, so a Dictionary<string, int> field passes and is written as
            // an array of its entries. Unity serializes only List<T> among generic types, and it
            // never serializes readonly fields.
            return element.IsPrimitive || element.IsEnum || element == typeof(string) || element.IsValueType
                || element.IsSerializable || typeof(Object).IsAssignableFrom(element);
        }

        private static void WriteValue(StringBuilder sb, object value, bool pretty, int depth)
        {
            switch (value)
            {
                case null:
                    sb.Append("null");
                    break;
                case string s:
                    sb.Append('"');
                    foreach (char c in s)
                    {
                        if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                        else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                    }
                    sb.Append('"');
                    break;
                case bool b:
                    sb.Append(b ? "true" : "false");
                    break;
                case Enum e:
                    sb.Append(Convert.ToInt64(e).ToString(CultureInfo.InvariantCulture));
                    break;
                case IFormattable f when value.GetType().IsPrimitive:
                    sb.Append(f.ToString(null, CultureInfo.InvariantCulture));
                    break;
                case IEnumerable list:
                    sb.Append('[');
                    bool first = true;
                    foreach (object item in list)
                    {
                        sb.Append(first ? "" : ",");
                        first = false;
                        NewLine(sb, pretty, depth + 1);
                        WriteValue(sb, item, pretty, depth + 1);
                    }
                    if (!first) NewLine(sb, pretty, depth);
                    sb.Append(']');
                    break;
                case Object unityObject:
                    sb.Append("{\"instanceID\":").Append(unityObject.GetInstanceID()).Append('}');
                    break;
                default:
                    WriteObject(sb, value, pretty, depth);
                    break;
            }
        }

        private static void NewLine(StringBuilder sb, bool pretty, int depth)
        {
            if (pretty)
            {
                sb.Append('\n').Append(' ', depth * 4);
            }
        }
    }
}
