/*
 * Routes game requests to the native bridge and sends the native JSON replies back to the waiting
 * callback. Call stores one callback per ProxyDefine code and forwards the request through
 * AndroidProxy. The native side later calls CallBack with JSON holding code, success and params,
 * which runs that code's callback and drops it. GUIOpen and OnUpdateProgress take other native
 * strings to switch UI tabs and report update progress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using XLua;
using Game;
using UnityEngine.Networking;

[LuaCallCSharp(GenFlag.No)]
public class ProxyManager : ManagerTemplateBase<ProxyManager>
{
    private AndroidProxy androidInstance;
    private IOSProxy iosInstance;

    protected override void InitManager()
    {
        // Only the Android proxy is created here, so iosInstance stays null.
        androidInstance = new AndroidProxy();
    }


    /// <summary>
    /// 打开原生界面
    /// </summary>
    public void Call(ProxyDefine proxyCode, ProxyCallBack callback, params object[] args)
    {
        // The indexer overwrites, so a second Call with the same code replaces the pending
        // callback. The callback is stored even when nothing is forwarded.
        callbackdic[proxyCode] = callback;
        if (androidInstance != null)
        {
            androidInstance.Call(proxyCode, args);
        }
    }

    private Dictionary<ProxyDefine, ProxyCallBack> callbackdic = new Dictionary<ProxyDefine, ProxyCallBack>();
    public void CallBack(string s)
    {
        Dictionary<string, object> data = ParseJavaParam(s);
        // A reply without a "code" key throws KeyNotFoundException.
        ProxyDefine proxyCode = (ProxyDefine)GameConvert.IntConvert(data["code"]);
        if (callbackdic.ContainsKey(proxyCode))
        {
            // With null values ignored during parsing, a null "params" leaves no key, and this
            // lookup throws.
            callbackdic[proxyCode].Invoke(GameConvert.IntConvert(data["success"]), data["params"].ToString());
            // Removing after the invoke makes each registered callback fire at most once.
            callbackdic.Remove(proxyCode);
        }
    }

    public void load()
    {
        // AndroidProxy has no case for KICKOUT, so this only registers a callback that waits for
        // the native side to report that code. It logs out only while an access token is stored.
        Call(ProxyDefine.KICKOUT, delegate (int code, string result)
        {
            if (!string.IsNullOrEmpty(LocalDataManager.Instance.AccessToken))
            {
                GameEventManager.RaiseEvent(GameEventTypes.EVENT_USER_LOGOUT);
                AlertUtils.Instance.OpenFloatAlert("游戏提示：\n用户信息失效，请重新登录！");
            }
        }, null);
    }

    private Dictionary<string, object> ParseJavaParam(string s)
    {
        // Keys whose JSON value is null are left out of the dictionary.
        var jsettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
        return JsonConvert.DeserializeObject<Dictionary<string, object>>(s, jsettings);
    }


    public void GUIOpen(string s)
    {
        // No navigation happens while either award popup is showing.
        if (GUIManager.GetView("AwardTipsPop") != null || GUIManager.GetView("SimpleAwardTipsPop") != null)
        {
            return;
        }
        GUIManager.DestroyAllExcept(new List<string>() { "HomeLayer", "AccountInfo" });
        // The string s must look like "first/second", or names[1] throws. The second part picks the
        // AccountInfo tab: TaskPop, My, or guaguaka for anything else.
        string[] names = s.Split('/');
        AccountInfo account = GUIManager.GetView<AccountInfo>("AccountInfo");
        if (account != null)
        {
            if (names[1] == "TaskPop")
            {
                account.task.FireClick(true);
            }
            else if (names[1] == "My")
            {
                account.my.FireClick(true);

            }
            else
            {
                account.guaguaka.FireClick(true);
            }
        }
        // Opens the view named by the first part, with the second part as the second argument.
        GUIManager.Open(names[0], names[1]);
    }


    public void OnUpdateProgress(string s)
    {
        Dictionary<string, object> data = ParseJavaParam(s);
        // Progress is dropped when no UpdateTips view is open.
        UpdateTips updateTips = GUIManager.GetView<UpdateTips>("UpdateTips");
        if (updateTips != null)
        {
            updateTips.OnProgress(data);
        }
    }
}
