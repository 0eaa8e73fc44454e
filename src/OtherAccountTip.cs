/*
 * Confirms switching to the account tied to a WeChat code. The confirm button stays disabled
 * behind a countdown driven by a one-second repeating timer. Once enabled, it calls ReplaceAccount
 * with the code set by Init and closes the window; the close button only closes it. The timer is
 * removed in OnDestroy.
 */
using FairyGUI;
using UnityEngine;

public class OtherAccountTip : GUIBase
{
    private int countdown = 5;
    private GButton sureBtn;

    private string wxCode;


    protected override void OnCreate()
    {
        sortingOrder = int.MaxValue - 5;

        var closeBtn = FindChildren("closeBtn").asButton;
        closeBtn.OnClick.Add(() => 
        {
            GUIManager.Destroy(this);
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000342");
        });

        sureBtn = FindChildren("sureBtn").asButton;
        sureBtn.OnClick.Add(() =>
        {
            GameManager.Instance.accountManager.ReplaceAccount(wxCode);
            GUIManager.Destroy(this);
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000341");
        });


        MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000340");

        // The timer is given a count of countdown + 1 = 6, and the direct call below shows the
        // first state at once. Starting at 5, the direct call shows 5s, the ticks show 4s down to
        // 0s, and the sixth tick finds -1 and enables the button.
        MonoBehaviourSingleton<TimerManager>.Instance.AddCountTimer("other_account_cd", 1f, UpdateCountDown, (uint)(countdown + 1));
        UpdateCountDown(null);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("other_account_cd");
    }

    public void Init(string code)
    {
        wxCode = code;

    }

    /// <summary>
    /// Each call either shows the remaining seconds and decrements, or, once countdown is below
    /// zero, enables the button with the confirm label.
    /// </summary>
    void UpdateCountDown(params object[] args)
    {
        if (countdown < 0)
        {
            sureBtn.enabled = true;
            sureBtn.title = "确认";
        } else
        {
            sureBtn.enabled = false;
            sureBtn.title = countdown + "s";
            countdown--;
        }
    }
}
