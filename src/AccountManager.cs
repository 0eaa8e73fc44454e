/*
 * Holds the logged-in player's account state, plus the plain data shapes that server replies are
 * deserialized into. AccountManager registers for logout and heartbeat events when it is
 * constructed. Heartbeats set the timestamp that serverTimestamp reports. Login stores the access
 * token and fetches user info. It copies the balances into accountData through the goldCoin and
 * coinRmb properties, which raise change events, and then fetches the account balance again.
 * ReplaceAccount trades a WeChat code for a request token, refreshes the access token and runs the
 * login flow again.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Balance snapshot owned by AccountManager. goldCoin and coinRmb are written through
/// AccountManager's properties so that change events fire. coin is not touched by RefreshAccount or
/// by login.
/// </summary>
public class AccountData
{
    public int coin;//游戏币
    /// <summary>
    /// Starts as an empty string rather than null, so the first comparison in the coinRmb setter is
    /// against a defined value.
    /// </summary>
    public string coinRmb = "";//现金=冰墩墩
    public int goldCoin;//金币
}

/// <summary>
/// Exchange list entry. extParam carries extra requirements such as needCardCount.
/// </summary>
public class convertListData
{
    public float rmbAmount;
    public string awardsName;
    public string cornerDesc;
    public extParam extParam;
    public int repoNum;
    public int todayUserExchangeMax;
    public int awardsId;
    public int fragmentId;
}

public class extParam
{
    public int needCardCount;
}

public class recordListData
{
    public string awardsName;
    public int awardsType;
    public string createTime;
    public string receiveRemark;
    public int receiveStatus;
}

/// <summary>
/// Task group holding its tasks. Each taskInfoData wraps a taskConfigData that carries the award,
/// status and progress fields.
/// </summary>
public class groupInfoData
{
    public string name;
    public int id;
    public List<taskInfoData> taskInfo;

    public extraData extra;
    public string icon;
}
public class taskInfoData
{
    public int id;
    public string goUrl;
    public string remark;
    public taskConfigData taskConfig;
}

public class taskConfigData
{
    public int id;
    public string awardName;
    public int awardNum;
    public int awardType;
    public int finish;
    public int status;
    public string taskName;
    public string btnName;
    public int progress;
}

/// <summary>
/// taskStep reuses taskConfigData, so each step has the same award and progress fields as a grouped
/// task.
/// </summary>
public class newUserTaskData
{
    public bool newUserTask;
    public int progress;
    public int timer;
    public List<taskConfigData> taskStep;
}
public class taskAwardData
{
    public string awardName;
    public int awardNum;
    public string img;
}

public class RankMeData
{
    public string awardName;
    public int awardNum;
    public string area;
    public int index;
    public string nk;
    public string img;
    public int holder;
    public int awardType;
    public int score;
    public int time;
}

public class PeriodInfoData
{
    public int period;
    public int awNum;
    public int awType;
    public int countDown;
    public int haveFree;
    public int kind;
    public int num;
    public int status;
    public int totalNum;
}
public class PeriodResultData
{
    public string area;
    public int awNum;
    public string awName;
    public int countDown;
    public string headImg;
    public string nk;
    public int userId;
    public int period;
    public int status;
    public int currNum;
    public int useCoin;
}
public class FreeLotteryRspData
{
    public int awNum;
    public int countdown;
    public int kind;
}

public class CardTypes
{
    public int cardType;
    public int consume;
    public List<Awards> maxAwards;
    public string defaultThemeCode;//主题
    public List<string> themeCodes;
    public CardInfoData cardInfo;
}

public class ReceiveCardData
{
    public int openDiff;
    public CardInfoData cardInfo;
    public bool hitEggCard;
    public EggAwardData eggAward;
}

public class EggAwardData
{
    public int awardNum;
    public bool free;
    public int logId;
    public int[] remainingAwards;
    public int timeline;
}

public class EggInfoData
{
    public int countdown;
    public int remainingAwardNum;
    public int remainingSize;
    public int totalAwardNum;
    public int totalSize;
}

/// <summary>
/// Award entry. propId is typed object so it can hold whatever JSON value the reply carries.
/// </summary>
public class awardsList
{
    public string awardsImage;
    public string awardsName;
    public int awardsNum;
    public int awardsType;
    public string remark;
    public int sendType;
    // JToken
    public object propId;

    /// <summary>
    /// Nests one more entry of this same type, so an award can carry a second award of identical
    /// shape.
    /// </summary>
    public awardsList awardsReplace;
}

public class curNewUserTask
{
    public string awardIcon;
    public int progress;
    public List<PropInfos> propInfos;
    public string taskAwardDesc;
    public int taskCompletedCondition;
    public string taskDesc;
    public int taskId;
    public int taskStatus;
    public string taskicon;
}

/// <summary>
/// Arrives as the first argument of ON_BEAT_HTTP_RECEIVED. In this code AccountManager reads only
/// timestamp from it.
/// </summary>
public class HttpHeartBeatData
{
    public curNewUserTask curNewUserTask;
    public List<int> newMailTypes;
    public int sysMailRed;
    public long timestamp;
}

public class AdInfoData
{
    public int adid;
    public int agid;
    public int pos;
    public string scode;
    public int status;
}

public class FreeCoinsData
{
    public int countdown;
    public int state;
}

public class CommonConfigData
{
    public string serviceQq;
    public string serviceTel;
    public string shareCodeImg;
}

public class WechatAccount
{
    public int coin;
    public int gold;
    public string headImg;
    public string nickName;
}

public class EggListData
{
    public int countdown;
    public List<EggDetail> details;
    public int endHour;
    public bool finish;
    public int startHour;
    public bool today;
}

public class EggDetail
{
    public int awardNum;
    public string headImg;
    public string hitTime;
    public string nickname;
    public bool opened;
}

/// <summary>
/// Session-scoped account state, created per login and cleared by the parameterless onUserLogout.
/// </summary>
public class AccountManager
{
    /// <summary>
    /// Set from the server reply by queryWechatBindStatus, and set true by bindWechat on proxy code
    /// 1. A failed query leaves it unchanged.
    /// </summary>
    public bool hasBindWechat;
    public AccountData accountData = new AccountData();
    public UserInfoData userInfoData = new UserInfoData();

    /// <summary>
    /// Zero until the first heartbeat arrives. serverTimestamp treats zero as unset.
    /// </summary>
    private long _serverTimestamp;
    /// <summary>
    /// These two registrations are undone together in the parameterless onUserLogout.
    /// </summary>
    public AccountManager()
    {
        GameEventManager.RegisterEvent(GameEventTypes.EVENT_USER_LOGOUT, onUserLogout);
        GameEventManager.RegisterEvent(GameEventTypes.ON_BEAT_HTTP_RECEIVED, onHeartBeat);
    }

    private void onHeartBeat(GameEventTypes eventType, params object[] args)
    {
        HttpHeartBeatData heartBeat = args[0] as HttpHeartBeatData;
        // A zero timestamp from the heartbeat falls back to the local clock in Unix milliseconds, so
        // the value is never left at zero after a heartbeat.
        _serverTimestamp = heartBeat.timestamp == 0 ? TimerTool.GetUnixTime(DateTime.Now) * 1000 : heartBeat.timestamp;
    }

    /// <summary>
    /// Before any heartbeat, or if the stored value is zero, the getter returns the local clock
    /// value from TimerTool scaled by 1000, so callers get a nonzero reading.
    /// </summary>
    public long serverTimestamp
    {
        get
        {
            if (_serverTimestamp != 0)
                return _serverTimestamp;

            return TimerTool.GetUnixTime(DateTime.Now) * 1000;
        }
    }

    /// <summary>
    /// Fetches the balance and copies goldCoin and coinRmb through the properties, so each changed
    /// value raises its event before cbk runs with 1. On failure only a float alert is shown and
    /// cbk is never called. Every successful user-info load also ends up here through
    /// onRefreshAccount.
    /// </summary>
    public void RefreshAccount(Action<int> cbk = null)
    {
        MonoBehaviourSingleton<HttpManager>.Instance
                .GetDataFromRomate<RomateData<AccountData>>(
                    NetUrls.account,
                   Method.GET,
                    new { },
                    model =>
                    {
                        if (model.IsSuccess)
                        {
                            AccountData data = model.Content;
                            goldCoin = data.goldCoin;
                            coinRmb = data.coinRmb;
                            cbk?.Invoke(1);
                        }
                        else
                        {
                            AlertUtils.Instance.OpenFloatAlert(model.message);
                        }
                    }
                    );
    }

    /// <summary>
    /// The setter raises EVENT_COINS_CHANGE only on an actual change. Setting 100 over 100 is
    /// silent, while setting 120 over 100 writes the value and fires once.
    /// </summary>
    public int goldCoin
    {
        get
        {
            return accountData.goldCoin;
        }
        set
        {
            if (accountData.goldCoin != value)
            {
                accountData.goldCoin = value;
                GameEventManager.RaiseEvent(GameEventTypes.EVENT_COINS_CHANGE);
            }
        }
    }

    /// <summary>
    /// Uses string equality, so the event fires only when the text differs. For example, "1.50"
    /// over "1.5" still counts as a change.
    /// </summary>
    public string coinRmb
    {
        get { return accountData.coinRmb; }
        set
        {
            if (value != accountData.coinRmb)
            {
                accountData.coinRmb = value;
                GameEventManager.RaiseEvent(GameEventTypes.EVENT_JEWELS_CHANGE);
            }
        }
    }
    void onUserLogout(GameEventTypes eventType, params object[] args)
    {

    }

    /// <summary>
    /// 是否可以购买
    /// </summary>
    public bool onIsCanBuy(int nextTime, int buyFlag, string text = "您已购买过该礼包,请不要重复购买!")
    {
        // Either condition blocks the purchase with the same alert text: a positive nextTime or a
        // zero buyFlag. For example, nextTime 0 with buyFlag 1 returns true with no alert, while
        // nextTime 30 returns false before buyFlag is even checked.
        if (nextTime > 0)
        {
            AlertUtils.Instance.OpenFloatAlert(text);
            return false;
        }

        if (buyFlag == 0)
        {
            AlertUtils.Instance.OpenFloatAlert(text);
            return false;
        }
        return true;
    }

    /// <summary>
    /// token must hold an accessToken entry that is a string; the as-cast yields null for any other
    /// type. The token is stored before the user-info request goes out. The bind-status query is
    /// sent right after, without waiting for the login reply, so the two replies may arrive in
    /// either order.
    /// </summary>
    public void onLogin(Dictionary<string, object> token, Action<bool, string> callBack)
    {
        LocalDataManager.Instance.AccessToken = token["accessToken"] as string;
        MonoBehaviourSingleton<HttpManager>.Instance
        .GetDataFromRomate<RomateData<UserInfoData>>(
            NetUrls.GetUserInfo,
           Method.GET,
            new { },
            model =>
            {
                if (model.IsSuccess)
                {
                    //本来就是主线程
                    UserInfoData data = model.Content;
                    // Balances are copied first, so change events fire from the login data.
                    // onRefreshAccount then replaces userInfoData and refetches the account, which
                    // may update the balances again.
                    goldCoin = data.goldCoin;
                    coinRmb = data.coinRmb;
                    onRefreshAccount(model.Content);
                    // The proxy ON_LOGIN call comes before callBack, so the caller hears of
                    // success only after the proxy has been called with the token.
                    MonoBehaviourSingleton<ProxyManager>.Instance.Call(ProxyDefine.ON_LOGIN, null, LocalDataManager.Instance.AccessToken);
                    callBack.Invoke(true, "");
                }
                else
                    callBack.Invoke(false, model.message);
            });
        queryWechatBindStatus();
    }

    public void queryWechatBindStatus()
    {
        MonoBehaviourSingleton<HttpManager>.Instance
                .GetDataFromRomate<RomateData<object>>(
                    NetUrls.QueryUserBindStatus,
                   Method.POST,
                    new { },
                    model =>
                    {
                        if (model.IsSuccess)
                        {
                            // On a failed reply the previous flag value is kept.
                            hasBindWechat = GameConvert.BoolConvert(model.Content);
                        }
                    }
                    );
    }

    /// <summary>
    /// Replaces userInfoData outright rather than merging fields, then starts a balance refresh
    /// with no callback.
    /// </summary>
    private void onRefreshAccount(UserInfoData user)
    {
        userInfoData = user;
        RefreshAccount(null);
    }

    /// <summary>
    /// Removes both handlers added by the constructor; overload resolution picks the
    /// event-signature onUserLogout for the delegate. It also destroys the AccountInfo UI and
    /// clears GameManager's reference to this manager.
    /// </summary>
    public void onUserLogout()
    {
        GameEventManager.UnregisterEvent(GameEventTypes.EVENT_USER_LOGOUT, onUserLogout);
        GameEventManager.UnregisterEvent(GameEventTypes.ON_BEAT_HTTP_RECEIVED, onHeartBeat);

        GUIManager.Destroy("AccountInfo");
        GameManager.Instance.accountManager = null;
    }

    public void bindWechat()
    {
        // On proxy code 1 the flag is set and user info is refetched. EVENT_BIND_WECHAT is then
        // raised whether or not that fetch succeeded.
        MonoBehaviourSingleton<ProxyManager>.Instance.Call(ProxyDefine.BIND_WECHAT, (int code, string param) =>
        {
            if (code == 1)
            {
                hasBindWechat = true;
                AlertUtils.Instance.OpenFloatAlert("微信绑定成功！");
                MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<UserInfoData>>(
                NetUrls.GetUserInfo,
               Method.GET,
                new { },
                model =>
                {
                    if (model.IsSuccess)
                    {
                        onRefreshAccount(model.Content);
                    }
                    GameEventManager.RaiseEvent(GameEventTypes.EVENT_BIND_WECHAT);
                });
            }
            else
            {
                // Any other code expects param to be a JSON object of strings with code and
                // message keys. Entries whose value is null are skipped while deserializing.
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore // 忽略 null 值的属性
                };

                Dictionary<string, string> data = JsonConvert.DeserializeObject<Dictionary<string, string>>(param, settings);
                // Code 104 opens the ChooseAccount panel with the server message, and the
                // null-conditional guards against Open returning null. Every other code shows the
                // message as a float alert.
                if (GameConvert.IntConvert(data["code"]) == 104)
                {
                    ChooseAccount chooseAccount = GUIManager.Open<ChooseAccount>("BindWechat", "ChooseAccount");
                    chooseAccount?.Init(data["message"]);
                }else
                    AlertUtils.Instance.OpenFloatAlert(data["message"]);
            }

        });
    }

    /// <summary>
    /// First request of a two-step chain. The requestToken in a successful reply goes straight to
    /// ReplaceAccessToken.
    /// </summary>
    public void ReplaceAccount(string wxCode)
    {
        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<DeviceData>>(
        NetUrls.ReplaceWechatBind,
        Method.POST,
         new
         {
             wxCode
         },
        model =>
        {
            if (model.IsSuccess)
            {
                ReplaceAccessToken(model.Content.requestToken);
            }
            else
                AlertUtils.Instance.OpenFloatAlert(model.message);
        });

    }

    /// <summary>
    /// Exchanges requestToken, sent with strategy 1, for a new access token and writes userId and
    /// accessToken into GameLauncher. It then reruns onLogin with the reply's key-value dictionary,
    /// which must contain accessToken for onLogin to read it.
    /// </summary>
    public void ReplaceAccessToken(string requestToken)
    {
        // 配置参数的类型
        var @params = new
        {
            strategy = 1,
            requestToken
        };

        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<TokenData>>(
        NetUrls.RefreshToken,
        Method.POST,
         @params,
        model =>
        {
            if (model.IsSuccess)
            {
                //本来就是主线程
                GameLauncher.Instance.userid = model.Content.userId;
                GameLauncher.Instance.token = model.Content.accessToken;
                // Reusing onLogin reloads user info and balances for the new account.
                // EVENT_BIND_WECHAT fires only if that login succeeds.
                onLogin(model.dicKeyValue, (res, error) =>
                {
                    if (res)
                    {
                        AlertUtils.Instance.OpenFloatAlert("更换账号成功！");
                        GameEventManager.RaiseEvent(GameEventTypes.EVENT_BIND_WECHAT);
                    }
                    else
                        AlertUtils.Instance.OpenFloatAlert(error);
                });
            }
            else
                AlertUtils.Instance.OpenFloatAlert(model.message);
        });
    }
}
