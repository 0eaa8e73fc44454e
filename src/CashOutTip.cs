/*
 * Confirms a single exchange. CashOut opens it and passes the chosen option to Init, which shows
 * the amount as a negative figure beside the current balance. The confirm button posts the
 * option's award and fragment ids. On success it notifies the player, refreshes the account and
 * closes; on failure it shows the server message and stays open.
 */
using FairyGUI;

public class CashOutTip : GUIBase
{
    private GButton closeBtn;
    private GButton cashOutBtn;
    private GTextField coinRmb;
    private GTextField rmbAmount;

    private convertListData convertData;

    protected override void OnCreate()
    {
        sortingOrder = int.MaxValue - 5;

        closeBtn = FindChildren("closeBtn").asButton;
        cashOutBtn = FindChildren("cashOutBtn").asButton;
        coinRmb = FindChildren("coinRmb").asTextField;
        rmbAmount = FindChildren("rmbAmount").asTextField;

        closeBtn.OnClick.Add(() => 
        {
            GUIManager.Destroy(this);
        });

        cashOutBtn.OnClick.Add(OnCashOutClick);
        // The balance is read once at creation and is not updated while the tip is open.
        coinRmb.text = GameManager.Instance.accountManager.coinRmb;
    }

    public void Init(convertListData option)
    {
        convertData = option;
        // Example: an rmbAmount of 10 displays as -10.
        rmbAmount.text = $"-{option.rmbAmount}";
    }

    public void OnCashOutClick()
    {
        // convertData is set only by Init, so Init must run before this button is clicked.
        var httpData = new { convertData.awardsId, convertData.fragmentId };

        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<object>>("https://sdk-api.example/platform/api/trans/fragment/combineAndDrawAwards", Method.POST, httpData, (model) => 
        {
            if (model.IsSuccess)
            {
                AlertUtils.Instance.OpenFloatAlert("提现发起成功，进度点击提现记录查看");
                GameManager.Instance.accountManager.RefreshAccount(null);
                GUIManager.Destroy(this);
            }
            else
            {
                AlertUtils.Instance.OpenFloatAlert(model.message);
            }
        });
    }

}
