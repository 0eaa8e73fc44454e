/*
 * Holds the login session and game-wide actions. A token response creates and logs in the
 * AccountManager, and on success moves the state machine to WORLD. The logout event clears the
 * stored token, stops the heartbeat and returns to LOGIN. The local-storage helpers scope
 * PlayerPrefs keys by the logged-in user's uid. Reward ads and update checks send HttpManager
 * POSTs whose callbacks open alerts or UI and report back through the caller's callback.
 */
using System;
using System.Collections.Generic;
using Mosframe;
using UnityEngine;

/// 游戏主管理 包含所有全局数据 配置 以及游戏控制
public class GameManager : ManagerTemplateBase<GameManager> {
	public bool hasNewVersion = false;
	public AccountManager accountManager = null;
	protected override void InitManager() {

		GameEventManager.RegisterEvent(GameEventTypes.EVENT_USER_LOGOUT, onUserLogout);
	}

	private void onUserLogout(GameEventTypes eventType, params object[] args)
	{
		// 游戏已退出,处理用户退出后相关逻辑
		LocalDataManager.Instance.AccessToken = string.Empty;
		MonoBehaviourSingleton<HttpManager>.Instance.HeartBeat(false);
		accountManager.onUserLogout();
		// Returning to LOGIN comes last, after the token, heartbeat and account state have been
		// cleared.
		GameStateManager.ChangeState(StateEnum.LOGIN, null);
	}
     
	/// <summary>
	/// Before login the key is used as given. Afterwards it is prefixed with the uid, so uid 42 and
	/// key HAS_LOGIN become 42_HAS_LOGIN, and a value written under one form is not found under the
	/// other. getLocalStorage and findLocalStorage apply the same rule so reads match writes.
	/// </summary>
	public void setLocalStorage(string key,string value) {
        if (accountManager != null)
        {
            key = accountManager.userInfoData.uid+"_" + key;
        } 
		PlayerPrefs.SetString(key, value);
	}

	public string getLocalStorage(string key) {
        if (accountManager != null)
        {
            key = accountManager.userInfoData.uid + "_" + key;
        }
		// PlayerPrefs.GetString returns an empty string for a missing key; findLocalStorage tells
		// an absent key from an empty value.
		return PlayerPrefs.GetString (key);
	}

	public bool findLocalStorage(string key) {
        if (accountManager != null)
        {
            key = accountManager.userInfoData.uid + "_" + key;
        }
		return PlayerPrefs.HasKey (key);
	}
    public void OnGetToken(Dictionary<string, object> data)
    {
      
		// A null or empty response leaves userid, token and login state untouched.
		if (data == null || data.Count <= 0) {
			return;
		}
		// On a first login accountManager is still null here, so this flag is stored under the
		// unprefixed key HAS_LOGIN.
		MonoBehaviourSingleton<GameManager>.Instance.setLocalStorage ("HAS_LOGIN", "true");
        // Both userId and accessToken must be present, because the Dictionary indexer throws on a
        // missing key.
        GameLauncher.Instance.userid = GameConvert.IntConvert(data["userId"]);
        GameLauncher.Instance.token = data["accessToken"] as string;
        // The id and token are stored even when the token is empty; only the account setup below
        // is skipped.
        if (string.IsNullOrEmpty(data["accessToken"] as string))
        {
            return;
        }
        
        // 请求登录成功，初始化个人信息相关管理器
        // 有可能会请求多次token,在这里做一次判定
        if (accountManager != null )
        {
            // A repeated token response while an account already exists returns here, so onLogin
            // runs once per AccountManager.
            return;
        }

		accountManager = new AccountManager();
		accountManager.onLogin(data, (res, error) =>
		{
			if (res)
			{
				// 游戏进入
				GameStateManager.ChangeState(StateEnum.WORLD);
			}
			else
			{
				// 合成状态错误 清除掉
				accountManager = null;
				// Because accountManager was cleared just above, a later token response can retry
				// the login; the error text appears as a floating alert.
				AlertUtils.Instance.OpenFloatAlert(error);
			}
		});
	}

    /// <summary>
    /// 观看激励广告
    /// </summary>
    public void ShowRewardAd(int id,Callback<int, int> callback)
    {
        // Requires a logged-in account: accountManager and its userInfoData are dereferenced
        // without a check.
        var userInfo = MonoBehaviourSingleton<GameManager>.Instance.accountManager.userInfoData;
        string deviceId = LocalDataManager.Instance.appInfo.deviceId;
        // The query carries the device id, the ad config id and a timestamp multiplied by 1000.
        // EncyrptUtils.encodeQuery turns it into the sign sent with the account's kv token.
        var query = new { deviceId = deviceId, adConfigId = id, timeStamp = TimerTool.GetUnixTime(DateTime.Now)*1000 };
        var body = new { token = userInfo.kv, sign = EncyrptUtils.encodeQuery(query) };
        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<AdInfoData>>(NetUrls.GetAdInfos, Method.POST,body, (model) =>
        {
            if (model.IsSuccess)
            {
                AdInfoData adInfo = model.Content;
                MonoBehaviourSingleton<ProxyManager>.Instance.Call(ProxyDefine.SHOW_REWARD_AD, (code, param) =>
                {
                    // The caller gets the proxy's result code together with the server's ad id,
                    // and any code other than 1 also shows param as an alert.
                    callback(code, adInfo.adid);

                    if (code != 1)
                    {
                        AlertUtils.Instance.OpenFloatAlert(param);
                    }
                }, adInfo.adid, adInfo.pos, adInfo.scode, userInfo.uid);
            }
            else
            {
              
                // A failed ad-info request shows the server message and never invokes the
                // callback.
                AlertUtils.Instance.OpenFloatAlert(model.message);
            }
        });
        
     

    }

    /// <summary>
    /// 检查有没有新版本
    /// </summary>
    public void CheckUpdate(Callback<bool> cbk = null) {
        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<UpdateData>>(NetUrls.CheckUpdate, Method.POST, new { }, (model) =>
        {
            if (model.IsSuccess)
            {
                // A force value of 9 reports false without showing a dialog; any other value opens
                // UpdateTips with the update data.
                if (model.Content.force == 9)
                {

                    cbk?.Invoke(false);
                    return;
                }
                //弹窗界面
                GUIManager.Open<UpdateTips>("UpdateTips", "UpdateTips", model.Content, (obj) =>
                {
                    // True is reported only from the dialog's open callback; request failures
                    // report false.
                    cbk?.Invoke(true);
                });
            }
            else {
                cbk?.Invoke(false);
            }
            
            
        });
	}
}
