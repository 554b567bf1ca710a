// Stand-in for the Unity engine's Android bridge: there is no Java VM, so each object only logs what it was asked.
using System;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        readonly string className;
        internal AndroidJavaObject(string className, bool quiet) { this.className = className; }
        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            Debug.Log("Android: new " + className + "(" + Describe(args) + ")");
        }
        static string Describe(object[] args) { return string.Join(", ", (args ?? new object[0]).Select(a => a is AndroidJavaObject j ? j.className : a?.ToString() ?? "null")); }
        public void Call(string methodName, params object[] args) { Debug.Log("Android: " + className + "." + methodName + "(" + Describe(args) + ")"); }
        public T Call<T>(string methodName, params object[] args)
        {
            Call(methodName, args);
            // Unity returns the Java method's result, but here a T of AndroidJavaObject gives this
            // same object back and any other T gives its default.
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)this : default(T);
        }
        public T GetStatic<T>(string fieldName)
        {
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(className + "." + fieldName, true) : default(T);
        }
        public void CallStatic(string methodName, params object[] args) { Call(methodName, args); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, true) { }
    }
}
