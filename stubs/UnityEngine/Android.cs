// Stand-in for Unity's AndroidJavaObject / AndroidJavaClass. There is no Java VM off Android, so creating one
// fails as it does in a Unity player on another platform; the callers reach them only on Android.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) =>
            throw new PlatformNotSupportedException("AndroidJavaObject is only supported on Android (" + className + ")");
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) => default;
        public T GetStatic<T>(string fieldName) => default;
        public void CallStatic(string methodName, params object[] args) { }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
