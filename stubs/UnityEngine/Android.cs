// Stand-in for the Unity engine (UnityEngine core): AndroidJavaObject/AndroidJavaClass stand for the device; calls are recorded and answered like the Android classes the game names.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class AndroidJNIHelper
    {
        public static bool debug { get; set; }
    }

    public class AndroidJavaObject : IDisposable
    {
        // Host-facing: every call made (class name, method, arguments).
        public static readonly List<(string className, string method, object[] args)> calls = new List<(string, string, object[])>();

        readonly string className;
        readonly object[] ctorArgs;
        int nextId, nextStream;
        string assetPath;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            ctorArgs = args ?? new object[0];
            Record("<init>", ctorArgs);
        }

        void Record(string method, object[] args) { lock (calls) calls.Add((className, method, args ?? new object[0])); }

        public void Call(string methodName, params object[] args) => Call<object>(methodName, args);
        public void CallStatic(string methodName, params object[] args) => Call<object>(methodName, args);
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) => Call<ReturnType>(methodName, args);

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            Record(fieldName, null);
            if (className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
                return (FieldType)(object)new AndroidJavaObject("android.app.Activity");
            // Every static field except UnityPlayer.currentActivity answers the type's default
            // here, while Unity reads the real Java field.
            return default;
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            Record(methodName, args);
            object r = null;
            switch (methodName)
            {
                case "getAssets": r = new AndroidJavaObject("android.content.res.AssetManager"); break;
                case "openFd" when args.Length > 0:
                    var fd = new AndroidJavaObject("android.content.res.AssetFileDescriptor") { assetPath = Path.Combine(Application.streamingAssetsPath, args[0]?.ToString() ?? "") };
                    r = fd;
                    break;
                // The offset is always 0 because the asset is a plain file under
                // streamingAssetsPath, not a region inside the app package as on a device.
                case "getStartOffset": r = 0L; break;
                case "getLength": r = assetPath != null && File.Exists(assetPath) ? new FileInfo(assetPath).Length : 0L; break;
                case "getFileDescriptor": r = new AndroidJavaObject("java.io.FileDescriptor") { assetPath = assetPath }; break;
                case "setDataSource" when args.Length > 0 && args[0] is AndroidJavaObject src: assetPath = src.assetPath; break;
                case "load" when className == "android.media.SoundPool": r = ++nextId; break;
                case "play" when className == "android.media.SoundPool": r = ++nextStream; break;
                case "getDuration":
                    r = assetPath != null && File.Exists(assetPath) ? (int)((AudioClip.Mp3Seconds(File.ReadAllBytes(assetPath)) ?? 0) * 1000) : 0;
                    break;
            }
            // Methods not listed above return the type's default (null, 0, false) here instead of
            // calling into Java.
            return r is ReturnType t ? t : default;
        }

        public void Dispose() => Record("dispose", null);
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
