/*
 * A panel that prompts the user to update. OnCreate finds the controls, hides the progress bar and
 * tips, wires both buttons, and calls Init when opening data is present. Init shows the update
 * description and hides the close button for a forced update. The update button passes the
 * download url to ProxyManager's UPDATE call, and a result code of 1 swaps the button for the
 * progress bar. OnProgress then fills that bar from the progress and total values.
 */
using UnityEngine;
using System.Collections.Generic;
using FairyGUI;

public class UpdateTips : GUIBase
{
    private GButton btnClose;
    private GButton btnUpdate;
    private GProgressBar updateProgress;
    private GTextField updateContent;
    private GTextField tips;

    private UpdateData updateData;

    protected override void OnCreate()
    {
        base.OnCreate();

        sortingOrder = int.MaxValue;

        btnClose = FindChildren("btnClose").asButton;
        btnUpdate = FindChildren("btnUpdate").asButton;
        updateProgress = FindChildren("udpateProgress").asProgress;
        tips = FindChildren("n12").asTextField;
        // The description field sits inside the "title" child of the list's first item.
        updateContent = FindChildren("list").asList.GetChildAt(0).asCom.GetChild("title").asTextField;

        updateProgress.visible = false;
        tips.visible = false;

        btnClose.OnClick.Add(() =>
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000242");
            GUIManager.Destroy(this);
        });
        btnUpdate.OnClick.Add(OnUpdateClick);

        if (data != null)
        {
            Init((UpdateData) data);
        }
    }

    public void Init(UpdateData data)
    {
        this.updateData = data;
        this.updateContent.text = data.description;
        // A force value of 1 leaves no close button, so the user cannot dismiss the prompt.
        this.btnClose.visible = !(data.force == 1);
        MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint(data.force == 1 ? "A_HYXYX0006000244" : "A_HYXYX0006000241");
    }

    private void OnUpdateClick()
    {
        MonoBehaviourSingleton<ProxyManager>.Instance.Call(ProxyDefine.UPDATE, delegate (int code, string result)
        {
            // Any code other than 1 leaves the update button visible, so the user can try again.
            if (code == 1)
            {
                btnUpdate.visible = false;
                updateProgress.visible = true;
                tips.visible = true;
            }
        }, updateData.url);
        MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint(updateData.force == 1 ? "A_HYXYX0006000245" : "A_HYXYX0006000243");
    }

    public void OnProgress(Dictionary<string, object> dic)
    {
        // This is progress as a percentage of total; for example, 30 out of 120 gives 25.
        updateProgress.value = GameConvert.DoubleConvert(dic["progress"]) / GameConvert.DoubleConvert(dic["total"]) * 100;
    }
}
