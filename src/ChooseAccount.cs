/*
 * Lets the player choose between the current account and the account tied to a WeChat code.
 * OnCreate fills the current-account card from local user data, and Init stores the code and
 * fetches the other account to fill its card. Confirm opens OtherAccountTip with the code when the
 * other card is selected, and CurAccountTip otherwise. Any WeChat bind event closes this window.
 */
using FairyGUI;

public class ChooseAccount : GUIBase
{
    private GButton backBtn;
    private GButton otherBtn;
    private GButton curBtn;
    private GButton sureBtn;
    /// <summary>
    /// Set by Init and handed on to OtherAccountTip; it stays null if Init is never called.
    /// </summary>
    private string wxCode;

    protected override void OnCreate()
    {
        sortingOrder = int.MaxValue - 5;

        this.backBtn = FindChildren("backBtn").asButton;
        this.otherBtn = FindChildren("otherBtn").asButton;
        this.curBtn = FindChildren("curBtn").asButton;
        this.sureBtn = FindChildren("sureBtn").asButton;

        backBtn.OnClick.Add(() =>
        {
            GUIManager.Destroy(this);
        });
        sureBtn.OnClick.Add(() =>
        {
            // Any state other than otherBtn selected, including neither card selected, falls
            // through to the current-account tip.
            if (otherBtn.selected)
            {
                OtherAccountTip tip =  GUIManager.Open<OtherAccountTip>("BindWechat", "OtherAccountTip");
                if (tip != null)
                {
                    tip.Init(wxCode);
                }
            }
            else
            {
                GUIManager.Open("BindWechat", "CurAccountTip");
            }
        });

        fillCurAccountData();

        // Any bind event closes this chooser; the listener is removed in OnDestroy.
        GameEventManager.RegisterEvent(GameEventTypes.EVENT_BIND_WECHAT, DestroyThis);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        GameEventManager.UnregisterEvent(GameEventTypes.EVENT_BIND_WECHAT, DestroyThis);
    }

    public void Init(string code)
    {
        wxCode = code;

        var httpData = new { wxCode };
       
        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<WechatAccount>>("https://sdk-api.example/member/api/app/wechat/getAccountByWechat", Method.POST, httpData, (model) =>
        {
            if (model.IsSuccess)
            {
                fillOtherAccountData(model.Content);
            }
            else
            {
                AlertUtils.Instance.OpenFloatAlert(model.message);
            }
        });
    }


    private void fillOtherAccountData(WechatAccount data)
    {
        otherBtn.GetChild("head").asCom.GetChild("photo").asLoader.url = data.headImg;
        otherBtn.GetChild("name").asTextField.text = data.nickName;
        // coin is in hundredths and shown with at most one decimal: 1234 becomes 12.3 and 1200
        // becomes 12.
        otherBtn.GetChild("rmb").asTextField.text = (data.coin / 100d).ToString("0.#");
        otherBtn.GetChild("gold").asTextField.text = data.gold.ToString();
    }


    private void fillCurAccountData()
    {
        UserInfoData data = GameManager.Instance.accountManager.userInfoData;
        curBtn.GetChild("head").asCom.GetChild("photo").asLoader.url = data.img;
        curBtn.GetChild("name").asTextField.text = data.nk;
        // The current account's values are shown as stored, without the hundredths conversion used
        // for the other account.
        curBtn.GetChild("rmb").asTextField.text = $"{data.coinRmb}";
        curBtn.GetChild("gold").asTextField.text = $"{data.goldCoin}";
    }

    private void DestroyThis(GameEventTypes type, object[] args)
    {
        GUIManager.Destroy(this);
    }
}
