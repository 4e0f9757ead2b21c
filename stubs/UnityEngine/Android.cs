// Stand-in for UnityEngine's AndroidJavaClass (engine stand-in; see README).
namespace UnityEngine
{
    /// <summary>Plain: there is no Java VM here; static calls return the default value.</summary>
    public class AndroidJavaClass
    {
        readonly string className;

        public AndroidJavaClass(string className)
        {
            this.className = className;
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return default(T);
        }
    }
}
