/*
 * Callback taking an int code and string, bindable from Lua via XLua.
 */
using XLua;

[CSharpCallLua]
public delegate void ProxyCallBack(int code, string param);
