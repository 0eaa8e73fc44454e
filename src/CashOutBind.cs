/*
 * Asks the player to bind WeChat before cashing out. The bind button calls bindWechat on the
 * account manager and closes the prompt, while cancel and close only close it. Each button records
 * its own tracking point, and opening the prompt records one more.
 */
using FairyGUI;

using UnityEngine;

public class CashOutBind : GUIBase
{
    private GButton bindBtn;
    private GButton cancelBtn;
    private GButton closeBtn;

    protected override void OnCreate()
    {
        sortingOrder = int.MaxValue - 5;

        bindBtn = FindChildren("bindBtn").asButton;
        cancelBtn = FindChildren("cancelBtn").asButton;
        closeBtn = FindChildren("closeBtn").asButton;

        bindBtn.OnClick.Add(() =>
        {
            // The prompt closes right after starting the bind, without waiting for a result.
            GameManager.Instance.accountManager.bindWechat();
            GUIManager.Destroy(this);
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000337");

        });

        cancelBtn.OnClick.Add(() => 
        {
            GUIManager.Destroy(this);
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000338");
        });

        closeBtn.OnClick.Add(() => 
        {
            GUIManager.Destroy(this);
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000339");
        });
        MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000336");

    }
}
