/*
 * Process-wide holder for app and device information and the access token, created by the static
 * constructor. Init asks ProxyManager for device info; when the callback reports code 1, it
 * replaces appInfo with the parsed JSON and sets isDone. HttpManager reads these values for its
 * request headers.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

public class LocalDataManager
{
    private static LocalDataManager _Instance;
    public static LocalDataManager Instance { get { return _Instance; } }

    /// <summary>
    /// 应用内部信息
    /// </summary>
    public AppInfo appInfo = new AppInfo();
    /// <summary>
    /// 用户认证
    /// </summary>
    public string AccessToken = "";
    public bool isDone = false;
    public string websocketUrl = "";

    public string platform
    {
        get
        {
            return "Windows";
        }
    }

    public void Init()
    {
        MonoBehaviourSingleton<ProxyManager>.Instance.Call(ProxyDefine.GET_DEVICE_INFO, CallBack);
    }

    private void CallBack(int code, string result)
    {
        if (code == 1)
        {
            isDone = true;
            appInfo = JsonConvert.DeserializeObject<AppInfo>(result);
        }
    }
    static LocalDataManager()
    {
        if (_Instance == null)
            _Instance = new LocalDataManager();
    }
}
