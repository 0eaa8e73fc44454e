/*
 * Shows a looping, auto-scrolling ticker of recent winners that stays hidden until there are at
 * least three entries. OnCreate sets up the list, the winner-list button and the HomeLayer
 * listeners, then fetches winners now and every 60 seconds. Each successful fetch replaces
 * winnerData, and UpdateView starts or stops the 4-second scroll timer when visibility changes.
 */
using FairyGUI;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class HorseLamp : GUIBase
{
    private GList horseList;
	private GButton winnerBtn;
	private List<WinnerListData> winnerData = new List<WinnerListData>();
	protected override void OnCreate()
	{
		visible = false;
		horseList = FindChildren<GList>("horseList");
		// A looping virtual list lets the repeated one-row ScrollDown cycle through the winners
		// without end.
		horseList.SetVirtualAndLoop();
		horseList.itemRenderer = RenderListItem;
		winnerBtn = FindChildren<GButton>("winnerBtn");
		winnerBtn.OnClick.Add(() =>
		{
			GUIManager.Open("WinnerList", "WinnerList");
			MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000255");
		});
		GameEventManager.RegisterEvent(GameEventTypes.UIOpen, uiOpen);
		GameEventManager.RegisterEvent(GameEventTypes.UIClose, uiClose);
		MonoBehaviourSingleton<TimerManager>.Instance.AddRepeatTimer("horse_lamp", 60f, UpdateData);
		UpdateData();
	}

	private void UpdateData(params object[] args)
	{
		MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<List<WinnerListData>>>("https://platform-api.game.example/luckyday/api/coin/log-top", Method.GET, new { }, delegate (RomateData<List<WinnerListData>> model)
		{
			if (model.IsSuccess)
			{
				winnerData = model.Content;
				UpdateView();
			}
		}); 
	}

	private void UpdateView()
	{
		bool lastVisible = visible;
		// Old and new visibility are compared so the scroll timer is added once per show. Example:
		// counts 2, 5, 8, then 1 start the timer with 5 rows, refresh to 8 rows, then clear the
		// rows and stop the timer.
		visible = winnerData.Count >= 3;
		if(!lastVisible && visible)
		{
			horseList.numItems = winnerData.Count;
			MonoBehaviourSingleton<TimerManager>.Instance.AddRepeatTimer("horse_lamp_swiper", 4f, (object[] args) =>
			{
				horseList.scrollPane.ScrollDown(1, true);
			});
		}
		else if(lastVisible && !visible)
		{
			horseList.numItems = 0;
			MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("horse_lamp_swiper");
		}
		else if(visible)
		{
			// Still showing: the rows follow the new winners.
			horseList.numItems = winnerData.Count;
		}
		// The winners button needs 20 or more entries, whether or not the ticker itself is
		// showing.
		winnerBtn.visible = winnerData.Count >= 20;
	}

	private void RenderListItem(int index, GObject obj)
	{
		GComponent itemObj = obj.asCom;
		WinnerListData data = winnerData[index];
		// A null nickname renders as empty; entries of type 16 get a fixed suffix after the award.
		itemObj.GetChild("text").asRichTextField.SetVar("nk", data.nk ?? "").SetVar("award", $"{data.award}{(data.type == 16 ? "金币" : "")}").FlushVars();
	}

	void uiClose(GameEventTypes eventType, params object[] args)
	{
		// args[0] is the view name; a non-string becomes null, so only HomeLayer events close or
		// open the ticker.
		if ((args[0] as string) == "HomeLayer")
		{
			GUIManager.Close(this);
		}
	}

	void uiOpen(GameEventTypes eventType, params object[] args)
	{
		if ((args[0] as string) == "HomeLayer")
		{
			GUIManager.Open("HorseLamp", "HorseLamp");
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("horse_lamp");
		MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("horse_lamp_swiper");
		GameEventManager.UnregisterEvent(GameEventTypes.UIOpen, uiOpen);
		GameEventManager.UnregisterEvent(GameEventTypes.UIClose, uiClose);
	}
}
