// Stand-in for XLua's code-generation attributes (they mark types for Lua bindings; nothing reads them here).
using System;

namespace XLua
{
    public enum GenFlag
    {
        No = 0
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Delegate | AttributeTargets.Interface)]
    public class LuaCallCSharpAttribute : Attribute
    {
        public GenFlag Flag { get; private set; }

        public LuaCallCSharpAttribute(GenFlag flag = GenFlag.No)
        {
            Flag = flag;
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Delegate | AttributeTargets.Interface)]
    public class CSharpCallLuaAttribute : Attribute
    {
    }
}
