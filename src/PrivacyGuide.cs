/*
 * Shows a privacy notice at the maximum sorting order. One button opens the UserPrivacy panel and
 * also lifts it to the top, and the other button destroys this notice. Creating the notice and
 * each click record an event code through BuryingPoint.
 */
using UnityEngine;
using FairyGUI;

public class PrivacyGuide : GUIBase
{
    private GButton privacyBtn;
    private GButton sureBtn;

    protected override void OnCreate()
    {
        this.sortingOrder = int.MaxValue;

        this.privacyBtn = this.FindChildren("privacyBtn").asButton;
        this.sureBtn = this.FindChildren("sureBtn").asButton;

        privacyBtn.OnClick.Add(() =>
        {
            var panel = GUIManager.Open("UserPrivacy", "UserPrivacy");
            // Open may return null, so the sorting order is set only when a panel is returned.
            if (panel != null)
                panel.sortingOrder = int.MaxValue;
           MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_FWDZY0006000227");
        });

        sureBtn.OnClick.Add(() =>
        {
            GUIManager.Destroy(this);
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_FWDZY0006000228");
        });
       MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_FWDZY0006000226");
    }
}
