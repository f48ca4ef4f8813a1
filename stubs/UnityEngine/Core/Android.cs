// Stand-in for the Unity engine: the Android bridge (AndroidJavaObject, AndroidJavaClass, AndroidJNI) and
// Android permissions. This host is not Android: Java objects cannot be made and permissions are refused.
using System;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public class AndroidJavaObject : IDisposable
    {
        protected static Exception NotAndroid() => new UnityException("Java objects are only available on Android; this host is " + Application.platform + ".");

        public AndroidJavaObject(string className, params object[] args) { throw NotAndroid(); }

        protected AndroidJavaObject() { }

        public void Call(string methodName, params object[] args) => throw NotAndroid();
        public ReturnType Call<ReturnType>(string methodName, params object[] args) => throw NotAndroid();
        public void CallStatic(string methodName, params object[] args) => throw NotAndroid();
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) => throw NotAndroid();
        public FieldType Get<FieldType>(string fieldName) => throw NotAndroid();
        public void Set<FieldType>(string fieldName, FieldType val) => throw NotAndroid();
        public FieldType GetStatic<FieldType>(string fieldName) => throw NotAndroid();
        public void SetStatic<FieldType>(string fieldName, FieldType val) => throw NotAndroid();
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { throw NotAndroid(); }
    }

    public static class AndroidJNI
    {
        // There is no Java VM to attach to: the JNI result code for an error.
        public static int AttachCurrentThread() => -1;
        public static int DetachCurrentThread() => -1;
    }
}

namespace UnityEngine.Android
{
    public class PermissionCallbacks
    {
        public event Action<string> PermissionDenied;
        public event Action<string> PermissionDeniedAndDontAskAgain;

        internal void Deny(string permission) => PermissionDenied?.Invoke(permission);
    }

    public struct Permission
    {
        public static bool HasUserAuthorizedPermission(string permission) => false;

        public static void RequestUserPermission(string permission, PermissionCallbacks callbacks) => callbacks?.Deny(permission);

        public static void RequestUserPermissions(string[] permissions, PermissionCallbacks callbacks)
        {
            foreach (string p in permissions) callbacks?.Deny(p);
        }
    }
}
