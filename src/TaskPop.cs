/*
 * Shows the task center: an outer list of task groups, each holding an inner list of tasks whose
 * buttons lead elsewhere or claim a reward. It also has a free-coins button that works like the
 * ranking panel's. Group data arrives through onRefreshTask and is kept in groupData, which both
 * renderers and getGroupId read. showTask reloads it after each claim and after each ad. Group 5
 * also shows a countdown on the newTask timer, and OnDestroy stops the named timers and disposes
 * the list.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using Newtonsoft.Json;
using UnityEngine;

public class TaskPop : GUIBase
{
    private GList taskList;
    private GButton freeCoinsBtn;
    private FreeCoinsData freeCoinsData;
    /// <summary>
    /// Seconds left on the group 5 countdown, shared with the newTask timer closure.
    /// </summary>
    private int lastTimes;
    private List<groupInfoData> groupData = new List<groupInfoData>();


    protected override void OnCreate()
    {
        taskList = this.FindChildren<GList>("list");
        // The outer list fills only when onRefreshTask sets numItems; OnCreate itself requests no
        // task data.
        taskList.itemRenderer = ItemRender;
        freeCoinsBtn = this.FindChildren<GButton>("freeCoinsBtn");
        freeCoinsBtn.OnClick.Add(onClick);
        InitFreeCoinsBtn();
        MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000304");
    }

    /// <summary>
    /// Replaces groupData and sets the item count, which renders each group row through ItemRender.
    /// </summary>
    public void onRefreshTask(List<groupInfoData> _groupData)
    {
        groupData = _groupData;
        taskList.numItems = groupData.Count;
    }

    /// <summary>
    /// Reloads every group from the server. A reply that arrives after the popup has closed is
    /// dropped.
    /// </summary>
    void showTask()
    {
        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<List<groupInfoData>>>("https://platform-api.example/luckyday/api/task/group-info"
            , Method.GET
            , new object()
            , model =>
            {
                if (model.IsSuccess)
                {
                    if (GUIManager.GetView<TaskPop>("TaskPop") == null)
                    {
                        return;
                    }

                    // Clear empties the old list object before the reference is replaced with the
                    // reply.
                    groupData.Clear();
                    groupData = model.Content;
                    onRefreshTask(groupData);
                }
                else
                {
                    AlertUtils.Instance.OpenFloatAlert(model.message);
                }
            }
        );
    }

    /// <summary>
    /// Renders one group. The inner list gets the group's taskInfo as its data so that taskRender
    /// can reach it through the row's parent. Its renderer is set before numItems because setting
    /// the count renders the rows.
    /// </summary>
    void ItemRender(int index, GObject item)
    {
        GComponent gc = item.asCom;
        groupInfoData data = groupData[index];
        gc.GetChild("task").asTextField.text = data.name;
        gc.GetChild("icon").asLoader.url = data.id == 5 ? "ui://TaskPop/xinren" : "ui://TaskPop/meiri";
        gc.GetChild("tasklist").asList.data = data.taskInfo;
        gc.GetChild("tasklist").asList.itemRenderer = taskRender;
        gc.GetChild("tasklist").asList.numItems = data.taskInfo.Count;
        gc.GetChild("tasklist").asList.ResizeToFit(20); //自动调整列表大小，防止排序出现变化

        // Only group id 5 shows the time label. Its timer value comes in milliseconds and is
        // converted to seconds, so 7200000 becomes 7200, which is passed to GetHHMMSSTime72.
        if (data.id == 5)
        {
            gc.GetChild("time").asTextField.visible = true;
            gc.GetChild("time").asTextField.text = TimerTool.GetHHMMSSTime72(data.extra.timer / 1000);
            lastTimes = data.extra.timer / 1000;
            // Ticks once a second and stops at zero. The closure keeps gc, the row rendered here.
            MonoBehaviourSingleton<TimerManager>.Instance.AddRepeatTimer("newTask", 1.0f, args =>
            {
                lastTimes--;
                if (lastTimes <= 0)
                {
                    lastTimes = 0;
                }

                gc.GetChild("time").asTextField.text = TimerTool.GetHHMMSSTime72(lastTimes);
            });
        }
        else
        {
            gc.GetChild("time").asTextField.visible = false;
        }
    }

    /// <summary>
    /// Finds the group that holds a task config id by scanning every group's tasks in order. It
    /// returns the first match's group id, or 0 when no task has that id, and the result feeds only
    /// the tracking fields.
    /// </summary>
    int getGroupId(int id)
    {
        for (int i = 0; i < groupData.Count; i++)
        {
            var tasks = groupData[i].taskInfo;
            for (int j = 0; j < tasks.Count; j++)
            {
                if (id == tasks[j].taskConfig.id)
                {
                    return groupData[i].id;
                }
            }
        }

        return 0;
    }

    void taskRender(int index, GObject item)
    {
        GComponent gc = item.asCom;
        // The inner row's parent is the tasklist GList, whose data ItemRender set to the group's
        // taskInfo.
        var tasks = gc.parent.data as List<taskInfoData>;
        taskConfigData config = tasks[index].taskConfig;
        gc.GetChild("desc").asTextField.text = config.awardName;
        gc.GetChild("taskdesc").asTextField.text = config.taskName;
        gc.GetChild("jindu").asTextField.text = "(" + config.progress + "/" + config.finish + ")";
        gc.GetChild("icon").asLoader.url =
            config.awardType == 16 ? "ui://Common/gold" : "ui://Common/quan";
        // The controller page is one less than status, so status 1 selects page 0 and status 3
        // selects page 2.
        gc.GetController("c1").selectedIndex = config.status - 1;

        // Rows are rendered again on every refresh, so old click handlers are cleared first.
        // Otherwise one click would fire several handlers.
        gc.GetChild("go").asButton.RemoveEventListeners();
        gc.GetChild("get").asButton.RemoveEventListeners();

        // Computed once per render and captured by both click handlers below.
        int groupid = getGroupId(config.id);

        gc.GetChild("go").asButton.data = tasks[index].goUrl;
        gc.GetChild("go").asButton.OnClick.Add(context =>
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000305", new
            {
                taskGroup = groupid,
                taskIndex = config.id,
                taskName = config.awardName
            });
            var target = context.sender as GButton;
            GoOtherPanel(target);
        });
        // The get button carries the task config id, which GetAward reads back.
        gc.GetChild("get").asButton.data = config.id;
        gc.GetChild("get").asButton.OnClick.Add(context =>
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000306", new
            {
                taskGroup = groupid,
                taskIndex = config.id,
                taskName = config.awardName
            });
            var target = context.sender as GButton;
            GetAward(target);
        });
    }

    /// <summary>
    /// Posts a finish request for the id stored in the button's data. On success it raises
    /// EVENT_RECEIVE_CARD, reloads the groups through showTask and refreshes the account; on
    /// failure it shows the server message.
    /// </summary>
    void GetAward(GButton button)
    {
        int id = Convert.ToInt32(button.data);
        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<taskAwardData>>(
            "https://platform-api.example/luckyday/api/task/finish/" + id,
            Method.POST,
            new object(),
            model =>
            {
                if (model.IsSuccess)
                {
                    GameEventManager.RaiseEvent(GameEventTypes.EVENT_RECEIVE_CARD);
                    showTask();
                    MonoBehaviourSingleton<GameManager>.Instance.accountManager.RefreshAccount(null);
                }
                else
                {
                    AlertUtils.Instance.OpenFloatAlert(model.message);
                }
            }
        );
    }

    /// <summary>
    /// The button argument is not read; the method records the tracking point and calls
    /// AccountInfo.BackToGuaGua.
    /// </summary>
    void GoOtherPanel(GButton button)
    {
        MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000305");

        AccountInfo.BackToGuaGua();
    }

    private void onClick(EventContext context)
    {
        if (context.sender as GButton == freeCoinsBtn)
        {
            WatchAdAndGetCoins();
            return;
        }
    }

    /// <summary>
    /// Fetches the free-coins state. It runs again after a successful claim, and a failed request
    /// hides the button.
    /// </summary>
    private void InitFreeCoinsBtn()
    {
        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<FreeCoinsData>>(
            "https://platform-api.example/luckyday/api/free-award/gold",
            Method.GET,
            new object(),
            model =>
            {
                if (model.IsSuccess)
                {
                    // The reply can arrive after the popup is closed; its widgets are then left alone.
                    if (GUIManager.GetView("TaskPop") == null)
                    {
                        return;
                    }
                    freeCoinsData = model.Content;
                    RefreshFreeBtn();
                }
                else
                {
                    freeCoinsBtn.visible = false;
                }
            }
        );
    }

    /// <summary>
    /// State 1 shows the ready title. Other states show a countdown in seconds; for state -1 the
    /// count is computed locally up to midnight. The taskFreeCoins timer sets the state to 1 when
    /// the count runs out.
    /// </summary>
    private void RefreshFreeBtn()
    {
        if (freeCoinsData.state == 1)
        {
            freeCoinsBtn.title = "免费金币";
            freeCoinsBtn.GetChild("titleBg").visible = false;
            return;
        }

        if (freeCoinsData.state == -1)
        {
            // 次数用完后，持续看广告，但不发送倒计时，计算本地倒计时时间
            freeCoinsData.countdown =
                Convert.ToInt32((TimerTool.GetUnixTime(DateTime.Today) + 86400 -
                                 TimerTool.GetUnixTime(DateTime.Now)));
        }

        freeCoinsBtn.title = TimerTool.GetHHMMSSTime(freeCoinsData.countdown);
        freeCoinsBtn.GetChild("titleBg").visible = true;
        MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("taskFreeCoins");
        MonoBehaviourSingleton<TimerManager>.Instance.AddRepeatTimer("taskFreeCoins", 1.0f, args =>
        {
            // 倒计时结束后，自动刷新
            if (freeCoinsData.countdown <= 0)
            {
                MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("taskFreeCoins");
                freeCoinsData.state = 1;
                RefreshFreeBtn();
                return;
            }

            freeCoinsData.countdown--;
            freeCoinsBtn.title = TimerTool.GetHHMMSSTime(freeCoinsData.countdown);
        });
    }

    private void WatchAdAndGetCoins()
    {
        if (freeCoinsData == null)
        {
            return;
        }

        if (freeCoinsData.state == -1)
        {
            AlertUtils.Instance.OpenFloatAlert("今日免费金币已达上限");
            return;
        }

        if (freeCoinsData.state == 0)
        {
            AlertUtils.Instance.OpenFloatAlert("正在冷却中");
            return;
        }

        // Passes ad placement 16. A result code of 1 reloads the task groups and then posts the
        // claim with the ad id and the current Unix time multiplied by 1000.
        MonoBehaviourSingleton<GameManager>.Instance.ShowRewardAd(16, (code, adid) =>
        {
            if (code == 1)
            {
                // 视频观看完成后，刷新任务中心，刷新免费按钮
                showTask();

                var data = new
                {
                    adId = adid,
                    timestamp = TimerTool.GetUnixTime(DateTime.Now) * 1000
                };
                MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<Awards>>(
                    "https://platform-api.example/luckyday/api/free-award/receive/gold",
                    Method.POST,
                    new
                    {
                        userInfo = MonoBehaviourSingleton<GameManager>.Instance.accountManager.userInfoData.kv,
                        query = EncyrptUtils.encodeQuery(data)
                    },
                    model =>
                    {
                        if (model.IsSuccess)
                        {
                            var tipPanel =
                                GUIManager.Open("AwardTipsPop", "SimpleAwardTipsPop", null) as
                                    SimpleAwardTipsPop;
                            if (tipPanel != null)
                            {
                                tipPanel.showInfo(model.Content.awardType, model.Content.awardNum);
                            }

                            InitFreeCoinsBtn();
                        }
                    }
                );
            }
        });
    }

    /// <summary>
    /// Empties and disposes the list, then removes both named timers, whose closures reference this
    /// popup's widgets.
    /// </summary>
    protected override void OnDestroy()
    {
        taskList.numItems = 0;
        taskList.Dispose();
        MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("newTask");
        MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("taskFreeCoins");

        base.OnDestroy();
    }
}
