/*
 * Forwards native requests on Android to static methods of one Java bridge class. Each ProxyDefine
 * code maps to a fixed method name and a fixed number of arguments taken from the caller's array.
 */
using UnityEngine;

class AndroidProxy
{
    /// <summary>
    /// Static, so the Java class handle is created once when this type first initializes, and every
    /// instance shares it.
    /// </summary>
    private static AndroidJavaClass javaClass = new AndroidJavaClass("com.zaldeno.lib.CSharpJavaBridge");

    public void Call(ProxyDefine proxyCode, params object[] args)
    {
        switch (proxyCode)
        {
            case ProxyDefine.GET_DEVICE_INFO:
                javaClass.CallStatic("GetDeviceInfo");
                break;
            case ProxyDefine.CHECK_PERMISSION:
                javaClass.CallStatic("CheckPermission");
                break;
            case ProxyDefine.SHARE:
                javaClass.CallStatic("Share", args[0]);
                break;
            case ProxyDefine.SHOW_REWARD_AD:
                // The caller must pass at least four arguments, or indexing args throws.
                javaClass.CallStatic("ShowRewardAd", args[0], args[1], args[2],args[3]);
                break;
            case ProxyDefine.ON_LOGIN:
                javaClass.CallStatic("OnLogin", args[0]);
                break;
            case ProxyDefine.UPDATE:
                javaClass.CallStatic("Update", args[0]);
                break;
            case ProxyDefine.BIND_WECHAT:
                javaClass.CallStatic("BindWechat");
                break;
            // Codes without a case, such as KICKOUT, send nothing to Java.
            default:
                break;
        }
    }
}
