// Stand-in for UnityEngine's ScriptableObject (engine stand-in; see README).
using System;

namespace UnityEngine
{
    /// <summary>A data object that lives outside scenes.</summary>
    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract) return null;
            return (ScriptableObject)ObjectCloner.CreateInstance(type);
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }
    }
}
