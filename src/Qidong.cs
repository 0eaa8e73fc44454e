/*
 * Runs the startup sequence: an update check, a one-time privacy and permission step, and a device
 * login whose request token is exchanged for an access token handed to GameManager. Each step runs
 * in the callback of the one before it, so a failed login request stops the chain with an alert.
 */
using FairyGUI;

public class Qidong : GUIBase
{
    private GGraph graph;

    protected override void OnCreate()
    {
        // Stores the update flag first, then moves on to the permission step with VisitorLogin as
        // the step after it.
        MonoBehaviourSingleton<GameManager>.Instance.CheckUpdate((hasNewVersion) =>
        {
            MonoBehaviourSingleton<GameManager>.Instance.hasNewVersion = hasNewVersion;
            CheckPermission(VisitorLogin);
        });
    }

    void CheckPermission(Callback callback)
    {
        // An empty CheckPermission entry in local storage sends the user through the privacy guide
        // and the proxy permission call. The entry is then set to true, so later launches go
        // straight to the callback. The callback runs whatever code the proxy returns.
        if (string.IsNullOrEmpty(MonoBehaviourSingleton<GameManager>.Instance.getLocalStorage("CheckPermission")))
        {
            GUIManager.Open<PrivacyGuide>("UserPrivacy", "PrivacyGuide", new { }, (_) =>
            {
                MonoBehaviourSingleton<ProxyManager>.Instance.Call(ProxyDefine.CHECK_PERMISSION, (code, result) =>
                {
                    callback?.Invoke();
                    MonoBehaviourSingleton<GameManager>.Instance.setLocalStorage("CheckPermission", "true");
                });
            });
        }
        else
        {
            callback?.Invoke();
        }
    }

    private void VisitorLogin()
    {
        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<DeviceData>>(
            "https://sdk-api.example/member/api/login/deviceLogin"
            , Method.POST
            , new
                {
                    experimentData = ""
                }
            , model =>
            {
                if (model.IsSuccess)
                {
                    RefreshToken(model.Content.requestToken);
                }
                else
                {
                    AlertUtils.Instance.OpenFloatAlert(model.message);
                }
            }
        );
    }

    /// <summary>
    /// Exchanges the device-login request token for an access token, sending type 1. On success the
    /// response's whole key-value set is passed to OnGetToken.
    /// </summary>
    private void RefreshToken(string token)
    {
        var data = new
        {
            type = 1,
            requestToken = token
        };
        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<TokenData>>(
            "https://sdk-api.example/member/api/login/accessToken"
            , Method.POST
            , data
            , model =>
            {
                if (model.IsSuccess)
                {
                    MonoBehaviourSingleton<GameManager>.Instance.OnGetToken(model.dicKeyValue);
                }
                else
                {
                    AlertUtils.Instance.OpenFloatAlert(model.message);
                }
            }
        );
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }
}
