/*
 * Declares configuration and request shapes for version checks and resource updates, default
 * client identity values, and the constant endpoint table used by network calls. Most endpoints
 * are compile-time constants built by joining one of three base hosts to a path. Changing a base
 * constant therefore moves every endpoint built from it. The logging endpoint is a complete
 * address that no base constant affects.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// String fields default to empty rather than null. use_update starts as "0" and versionCode starts
/// as 1.
/// </summary>
public class GameConf
{
    public string use_update = "0";
    public string app_version = string.Empty;
    public string pf_code = string.Empty;
    public string domains = string.Empty;
    public string res_version = string.Empty;
    public string pack_version = string.Empty;
    public int versionCode = 1;

}

/// <summary>
/// No field has a default, so any value missing from the source data stays null.
/// </summary>
public class ClientConf
{
    //支持的最小APP版本
    public string app_version;
    //需要强制更新的但版本
    public string min_app_version;
    //app更新地址
    public string apk_url;
    //资源更新地址
    public string res_url;
    //资源版本
    public string res_version;
    //审核状态
    public string review_status;
}

public class Versions
{
    public string app_version = string.Empty;
    public int max_pack;
}

/// <summary>
/// One file entry in a resource listing. The crc is kept as a string, and size is a long so values
/// beyond int range fit.
/// </summary>
public class RequestFileInfo
{
    public string name;
    public string crc;
    public long size;
}

/// <summary>
/// Pairs the file list with a string app version and an integer pack version.
/// </summary>
public class RequestInfo
{
    public string appversion;
    public int packversion;
    public List<RequestFileInfo> filelist;
}

/// <summary>
/// Client identity with fixed default values. country and city have no default and stay null until
/// assigned.
/// </summary>
public class AppInfo
{
    public string gameId="90000";
    public string appChannel="200001";
    public string deviceId=" 157be7ac-e148-31d5-bd29-08f4e9ed95c9";
    public string appVersion="1.0.0";
    public string country;
    public string appid= "YOUR_WECHAT_APP_ID";
    public string ip= "10.0.2.15";
    public string model = "";
    public string city;
}

/// <summary>
/// Every member is const, so the values are inlined into calling code at compile time and the class
/// never needs an instance.
/// </summary>
public class NetUrls
{
    public const string fileUrl = "https://file.example";
    public const string gameUrl = "https://platform-api.example";
    public const string platformUrl = "https://sdk-api.example";

    public const string GetLoginCheck = NetUrls.platformUrl + "/member/api/login/check";
    public const string VisitorLogin = NetUrls.platformUrl + "/member/api/login/deviceLogin";

    /// <summary>
    /// Used by ReplaceAccessToken to swap a request token for a new access token.
    /// </summary>
    public const string RefreshToken = NetUrls.platformUrl + "/member/api/login/accessToken";

    #region 3.4 兑换列表
    public const string convertAllList = NetUrls.platformUrl + "/platform/api/trans/fragment/convertAllList";
    #endregion

    #region 发奖列表(3.5)
    public const string awardsListByAppNew = NetUrls.platformUrl + "/platform/api/welfareBag/awardsListByAppNew";
    #endregion
    //埋点
    public const string maidian = "https://log-center.example/am/log/v1/json";
    //余额信息
    public const string account = NetUrls.gameUrl + "/luckyday/api/user/account";
    //任务
    public const string group_info = NetUrls.gameUrl + "/luckyday/api/task/group-info";
    public const string task_info = NetUrls.gameUrl + "/luckyday/api/task/task_info";
    /// <summary>
    /// Ends with a slash, unlike most entries, so a segment appended to it needs no separator.
    /// </summary>
    public const string finish = NetUrls.gameUrl + "/luckyday/api/task/finish/";
    public const string taskprogress = NetUrls.gameUrl + "/luckyday/api/task/scratch-task-progress";
    //日榜
    public const string rankicon = NetUrls.gameUrl + "/luckyday/api/score/rank/icon";
    public const string rank = NetUrls.gameUrl + "/luckyday/api/score/today/rank";
    public const string rank_yester = NetUrls.gameUrl + "/luckyday/api/score/yester/rank";
    public const string rank_me = NetUrls.gameUrl + "/luckyday/api/score/yester/rank-me";
    public const string rank_receive = NetUrls.gameUrl + "/luckyday/api/score/yester/receive";
    //刷新页
    public const string period_list = NetUrls.gameUrl + "/luckyday/api/lottery/period-list";
    public const string periodexchange = NetUrls.gameUrl + "/luckyday/api/lottery/exchange";
    public const string free_lottery = NetUrls.gameUrl + "/luckyday/api/lottery/free-lottery";
    /// <summary>
    /// Ends with a slash, as does period_result below.
    /// </summary>
    public const string period_receive = NetUrls.gameUrl + "/luckyday/api/lottery/receive/";
    public const string period_result = NetUrls.gameUrl + "/luckyday/api/lottery/result/";
    public const string user_count = NetUrls.gameUrl + "/luckyday/api/lottery/user-count";
    public const string countdown = NetUrls.gameUrl + "/luckyday/api/lottery/countdown/";
    //刮刮卡
    public const string common_info = NetUrls.gameUrl + "/luckyday/api/card/info";
    public const string unlock = NetUrls.gameUrl + "/luckyday/api/card/unlock";
    public const string receive = NetUrls.gameUrl + "/luckyday/api/card/receive";
    public const string count = NetUrls.gameUrl + "/luckyday/api/card/count ";
    public const string GetAccountIsBindPhone = NetUrls.platformUrl + "/member/api/upgrade/isBind";
    public const string GetFirstCharge = NetUrls.platformUrl + "/platform/api/mall/firstRecharge";
    public const string GetShopConfigList = NetUrls.platformUrl + "/platform/api/mall/list";
    public const string GetPhChargeProgress = NetUrls.platformUrl + "/platform/api/trans/fragment/hf/progress";
    public const string UpdateNickName = NetUrls.platformUrl + "/member/api/user/info/updateNickName";
    /// <summary>
    /// Requested both at login and after a successful WeChat bind.
    /// </summary>
    public const string GetUserInfo = NetUrls.gameUrl + "/luckyday/api/user/info";
    // 新增的彩蛋处理
    public const string EggReceive = NetUrls.gameUrl + "/luckyday/api/card/egg/receive";

    public const string EggInfo = NetUrls.gameUrl + "/luckyday/api/card/egg/info";

    public const string GetLogTopList = NetUrls.gameUrl + "/luckyday/api/coin/log-top";

    public const string GetAdInfos = NetUrls.gameUrl + "/luckyday/api/ad/apply";

    public const string SubmitFeedback = NetUrls.gameUrl + "/luckyday/api/feedback/upload";

    public const string GetFreeCoinsData = NetUrls.gameUrl + "/luckyday/api/free-award/gold";

    public const string ReceiveFreeCoins = NetUrls.gameUrl + "/luckyday/api/free-award/receive/gold";

    public const string GetCommonConfig = NetUrls.gameUrl + "/luckyday/api/common/config";

    public const string CheckUpdate = NetUrls.platformUrl + "/platform/api/app/version";

    /// <summary>
    /// Queried by POST from queryWechatBindStatus right after each login request is sent.
    /// </summary>
    public const string QueryUserBindStatus = NetUrls.platformUrl + "/member/api/user/info/userBindStatus";

    // 碎片
    public const string CombineAndDrawAwards = NetUrls.platformUrl + "/platform/api/trans/fragment/combineAndDrawAwards";

    public const string QueryWechatBind = NetUrls.platformUrl + "/member/api/app/wechat/getAccountByWechat";

    /// <summary>
    /// First step of ReplaceAccount. The requestToken in its reply goes on to RefreshToken.
    /// </summary>
    public const string ReplaceWechatBind = NetUrls.platformUrl + "/member/api/app/wechat/replaceAccount";

    public const string GetEggList = NetUrls.gameUrl + "/luckyday/api/card/egg/list";
}
