// Stand-in for the Unity engine's AndroidJavaClass: static calls to the native bridge class reach AndroidBridge.
using System;

namespace UnityEngine
{
    public class AndroidJavaClass : IDisposable
    {
        private readonly string className;

        public AndroidJavaClass(string className)
        {
            this.className = className;
        }

        /// <summary>Calls to com.zaldeno.lib.CSharpJavaBridge go to the bridge stand-in; other classes do nothing.</summary>
        public void CallStatic(string methodName, params object[] args)
        {
            if (className == AndroidBridge.JavaClassName)
            {
                AndroidBridge.Call(methodName, args ?? new object[0]);
            }
        }

        public void Dispose()
        {
        }
    }
}
