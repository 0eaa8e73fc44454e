/*
 * Shows a list of winners. The list is made virtual, so FairyGUI builds only the visible rows
 * through RenderListItem. Entries are then fetched with an HTTP GET. On success the reply replaces
 * winnerData, and setting numItems to its count makes the list render rows from that data. The
 * back button destroys the panel and records an event code.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;

public class WinnerList : GUIBase
{
    private GList winnerList;
    private List<WinnerListData> winnerData = new List<WinnerListData>();
    private GButton backBtn;

    protected override void OnCreate()
    {
        sortingOrder = int.MaxValue - 5;
        winnerList = this.FindChildren<GList>("list");
        winnerList.SetVirtual();
        winnerList.itemRenderer = RenderListItem;

        backBtn = this.FindChildren<GButton>("back_btn");
        backBtn.OnClick.Add(() =>
        {
            GUIManager.Destroy(this);
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000279");
        });

        GetWinnerListData();
    }

    private void GetWinnerListData()
    {
        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<List<WinnerListData>>>("https://platform-api.example/luckyday/api/coin/log-top", Method.GET, new object(), model =>
            {
                if (model.IsSuccess)
                {
                    winnerData= model.Content;
                    // The reply arrives asynchronously, so the list field is checked before the
                    // row count is set.
                    if (winnerList!=null)
                    {
                        winnerList.numItems = winnerData.Count;
                    }
                }
            }
        );
    }

    private void RenderListItem(int index, GObject obj)
    {
        var item = obj.asCom;
        
        
        WinnerListData data = winnerData[index];
        // The background shows only on odd rows (1, 3, 5 and so on), which gives alternating
        // stripes.
        item.GetChild("cell_bg").visible = index % 2 == 1;
        
        if (!string.IsNullOrEmpty(data.headImg))
        {
            item.GetChild("player").asCom.GetChild("photo").asLoader.url = data.headImg;
        }
        else
        {
            // A built-in user icon is used when headImg is null or empty.
            item.GetChild("player").asCom.GetChild("photo").asLoader.url = @"ui://Common/app-local-icon_user";
        }
        
        item.GetChild("userName").asTextField.text = data.nk;
        // Keeps the second space-separated part of date; a value that contains no space throws an
        // index-out-of-range exception.
        item.GetChild("date").asTextField.text = data.date.Split(' ')[1];
        item.GetChild("winValue").asTextField.text = data.award;
        // Type 17 shows the quan icon, and any other type shows the gold icon.
        item.GetChild("moneyIcon").asLoader.url = data.type==17?@"ui://Common/quan": @"ui://Common/gold";
    }
}
