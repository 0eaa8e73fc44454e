/*
 * Sends analytics events. NewBuryingPoint builds a payload from an event id, the player's coin
 * balances and optional fields copied by reflection from any data object. The Send coroutine then
 * posts the payload as JSON inside a multipart form. The map dictionary is reused on every call as
 * scratch space for the seven optional fields, so it is reset to nulls before each fill.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;

public class BuryingPoint : ManagerTemplateBase<BuryingPoint>
{

    /// <summary>
    /// Only these seven keys are read back into the payload; each is sent as null unless data
    /// supplies it.
    /// </summary>
    Dictionary<string, object> map = new Dictionary<string, object>()
                {
                    {"theme_id",null},
                    {"ticket_id",null},
                    {"task_type", null},
                    {"task_id",null},
                    {"awards_id",null},
                    {"awards_num",null},
                    {"awards_type",null},
                };

    protected override void InitManager()
    {

    }

    /// <summary>
    /// 上报埋点
    /// </summary>
    /// <param name="id"></param>
    /// <param name="data"></param>
    public void NewBuryingPoint(string id, object data = null)
    {
        object puserinfo;
        // With no account manager the event is still sent, with coin 0 and an empty money string.
        int goldCoin = MonoBehaviourSingleton<GameManager>.Instance.accountManager == null ? 0 : MonoBehaviourSingleton<GameManager>.Instance.accountManager.goldCoin;
        string coinRmb = MonoBehaviourSingleton<GameManager>.Instance.accountManager == null ? "" : MonoBehaviourSingleton<GameManager>.Instance.accountManager.coinRmb;
        if (data == null)
        {
            puserinfo = new
            {
                coin_value = goldCoin,
                money_value = coinRmb,
            };
        }
        else
        {
            // Iterating a copied list lets the loop assign into map without enumerating the
            // dictionary it changes.
            foreach (KeyValuePair<string, object> kv in map.ToList())
            {
                map[kv.Key] = null;
            }
            PropertyInfo[] properties = data.GetType().GetProperties();
            foreach (PropertyInfo property in properties)
            {
                // Every public property of data is written by name. For example, new { task_id =
                // 3, extra = 1 } sets task_id to 3; extra is added to map but never sent, and the
                // next call resets it to null.
                map[property.Name] = property.GetValue(data, null);
            }
            puserinfo = new
            {
                coin_value = goldCoin,
                money_value = coinRmb,
                theme_id = map["theme_id"],
                ticket_id = map["ticket_id"],
                task_type = map["task_type"],
                task_id = map["task_id"],
                awards_id = map["awards_id"],
                awards_num = map["awards_num"],
                awards_type = map["awards_type"],
            };
        }

        object useevents = new
        {
            userid = GameLauncher.Instance.userid,
            event_id = id,
            event_time = TimerTool.GetTimeSpan(DateTime.Now),
            puserinfo
        };
        List<object> list = new List<object>();
        // The server format takes a list of events, but each call sends exactly one.
        list.Add(useevents);
        object sendMessage = new
        {
            puprofile = "android",
            packageversion = LocalDataManager.Instance.appInfo.appVersion,
            channelid = LocalDataManager.Instance.appInfo.appChannel,
            deviceid = LocalDataManager.Instance.appInfo.deviceId,
            events = list
        };
        StartCoroutine(Send(sendMessage));
    }
    IEnumerator Send(object sendMessage)
    {
        List<IMultipartFormSection> formSections = new List<IMultipartFormSection>();
        formSections.Add(new MultipartFormDataSection("appName", "YOUR_APP_NAME"));
        formSections.Add(new MultipartFormDataSection("json", JsonConvert.SerializeObject(sendMessage)));
        UnityWebRequest www = UnityWebRequest.Post(NetUrls.maidian, formSections);
        www.certificateHandler = new AcceptAllCertificatesSignedWithASpecificKeyPublicKey();
        // The response is never read. The request is disposed once SendWebRequest finishes,
        // whatever the outcome.
        yield return www.SendWebRequest();
        www.Dispose();
    }
}
