// Stand-in for Unity's AOT.MonoPInvokeCallbackAttribute: marks a static method that native code
// calls back; it has no effect on .NET.
using System;

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type)
        {
        }
    }
}
