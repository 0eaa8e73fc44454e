/*
 * Checks for and applies resource patches at startup in published builds. InitManager loads
 * message templates and starts ReadGameConf, which reconciles the persisted game config with the
 * bundled one. A chain of coroutines then fetches the remote client config and the patch list and
 * queues the missing zips, recording each step in m_state and m_log through SetState. Update polls
 * that state every frame and moves it on: confirm dialog, download, unpack, then save the config
 * and set isDone. Each step relies on gameConfData and clientConfData having been filled by the
 * one before.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.Networking;
using FairyGUI.Utils;
using Newtonsoft.Json;
using System;
using UnityEngine.Events;

// 游戏更新管理器
public class GameUpdaterManager : ManagerTemplateBase<GameUpdaterManager>
{

    /// <summary>
    /// gameConf.json is read from streaming assets as the bundled copy and kept in persistent data
    /// as the live copy.
    /// </summary>
    const string gameConf = "gameConf.json";
    const string serverConf = "server_list.xml";
    const string patches = "Patches.xml";

    string gameConfPath;
    string InternalConfPath;
    string clientConfPath;
    string patchesXmlPath;
    /// <summary>
    /// persistentDataPath/PlatformName: patch zips download into its app_version subfolder and are
    /// unpacked into this folder.
    /// </summary>
    string platformPath;

    /// <summary>
    /// Static and public. gameConfData is the live config that gets rewritten, InternalGameConfData
    /// is the bundled one, and clientConfData is the remote one.
    /// </summary>
    public static GameConf gameConfData;
    public static GameConf InternalGameConfData;
    public static ClientConf clientConfData;

    RequestInfo m_requestInfo;
    /// <summary>
    /// Current step of the update flow; coroutines set it through SetState and Update consumes it.
    /// </summary>
    UpdaterState m_state;
    public string m_log;

    /// <summary>
    /// Set to true after the config is saved, or at once when use_update is "0"; nothing in this
    /// class sets it back to false.
    /// </summary>
    public static bool isDone { get; private set; }
    public static bool doUpdateBilli { get; private set; }
    public static bool is_review { get; private set; }

    public static bool isSmallClient { get; private set; } = false;
    Dictionary<string, string> m_logConfig;
    #region 实现父类方法 
    protected override void InitManager()
    {
        // Unpublished builds skip the whole update flow, and Update returns early on the same
        // check.
        if (!GameLauncher.Instance.isPublished)
            return;
        gameConfPath = Path.Combine(Utility.persistentDataPath, gameConf);
        InternalConfPath = Path.Combine(Utility.streamingAsset, gameConf);
        platformPath = Path.Combine(Utility.persistentDataPath, Utility.PlatformName);
        TextAsset gameConfig = Resources.Load<TextAsset>("GameConfig");
        // The GameConfig text resource is a JSON object mapping string keys to message strings.
        // Every later m_logConfig lookup throws if its key is missing.
        m_logConfig = JsonConvert.DeserializeObject<Dictionary<string, string>>(gameConfig.text);
        StartCoroutine(ReadGameConf());


    }

    void ShowLoading(float progress, string message)
    {
    }

    void ShowMsg(string message)
    {
    }

    void Update()
    {
        if (!GameLauncher.Instance.isPublished)
            return;
        // Each case either acts once and moves to None or to the next state, or polls a manager
        // until it reports done or error. None matches no case, so nothing happens until a
        // coroutine or a callback sets a new state.
        switch (m_state)
        {
            case UpdaterState.LocalChecking:
            case UpdaterState.RemoteChecking:
            case UpdaterState.LoadServerList:
            case UpdaterState.LoadPatches:
                ShowMsg(m_log);
                // Informational states show their text once and drop to None, so the message is
                // not shown again every frame.
                SetState(UpdaterState.None);
                break;

            case UpdaterState.ResReady:
                AlertUtils.Instance.OpenTwoButtonAlert(m_log, m_logConfig["10010"],m_logConfig["10009"],confirmCall: () =>
                {
                    SetState(UpdaterState.DownLoading);
                    HttpRequestManager.Start();
                },quitCall: () => {
                    Application.Quit();
                });
                // The state drops to None at once, so the dialog opens a single time. The download
                // starts only from its confirm button, and the other button quits the application.
                SetState(UpdaterState.None);
                break;

            case UpdaterState.DownLoading:
                // Errors are checked before completion, so a failed download goes to Error even if
                // isDone is also set.
                if (HttpRequestManager.isError)
                {
                    SetState(UpdaterState.Error, HttpRequestManager.errorMessage);
                }
                else if (!HttpRequestManager.isDone)
                {
                    // The float cast keeps the ratio fractional: 3,000,000 of 6,000,000 bytes
                    // gives 0.5. The message passes both sizes divided by 1024.
                    float progress = (float)HttpRequestManager.loadedSize / HttpRequestManager.totalSize;

                    string message = string.Format(m_logConfig["10005"], HttpRequestManager.loadedSize / 1024,
                        HttpRequestManager.totalSize / 1024);

                    ShowLoading(progress, message);
                }
                else if (HttpRequestManager.isDone)
                {
                    SetState(UpdaterState.DownEnded);
                }

                break;

            // The state is set before StartCoroutine, so this case runs only once and unpacking
            // starts the frame after downloads finish.
            case UpdaterState.DownEnded:
                SetState(UpdaterState.UnPacking);
                StartCoroutine(StartUnPack());
                break;

            case UpdaterState.UnPacking:

                // Same order as the download poll: error first, then progress, then completion.
                if (ZipAssetManager.isError)
                {
                    SetState(UpdaterState.Error, ZipAssetManager.message);
                }
                else if (!ZipAssetManager.isDone)
                {
                    float progress = (float)ZipAssetManager.loadedSize / ZipAssetManager.totalSize;

                    string message = string.Format(m_logConfig["10006"], ZipAssetManager.message);

                    ShowLoading(progress, message);
                }
                else if (ZipAssetManager.isDone)
                {
                    ShowMsg(m_logConfig["10007"]);
                    SetState(UpdaterState.UnPackEnded);

                }

                break;

            case UpdaterState.UnPackEnded:
                SetState(UpdaterState.LoadServerList);
                // DownLoadServerConf runs synchronously up to its yield break, so the state is
                // already Complete when StartCoroutine returns and the LoadServerList message is
                // never shown.
                StartCoroutine(DownLoadServerConf());
                break;
            case UpdaterState.Complete:
                SetState(UpdaterState.None);
                // The remote resource version becomes the local one only here, after unpacking, so
                // an update that stopped earlier leaves the saved versions unchanged.
                gameConfData.res_version = clientConfData.res_version;
                SaveGameConfData();
                // The downloaded zips under platformPath/app_version are removed once their
                // contents have been unpacked.
                string ast_app = Path.Combine(platformPath, gameConfData.app_version);
                if (Directory.Exists(ast_app))
                    Directory.Delete(ast_app, true);

                break;

            case UpdaterState.Error:
                ShowMsg(m_log);
                SetState(UpdaterState.None);
                break;

            // A paused download does nothing here until another state is set.
            case UpdaterState.DownLoadPause:
                break;
        }
    }
    #endregion

    #region 携程方法
    IEnumerator ReadGameConf()
    {
        SetState(UpdaterState.LocalChecking, m_logConfig["10000"]);
        // Without a persisted config, gameConfData stays null, which forces the reset below.
        if (File.Exists(gameConfPath))
        {
            gameConfData = JsonUtility.FromJson<GameConf>(File.ReadAllText(gameConfPath));
        }
        
        // The bundled copy is read with UnityWebRequest, which can load streaming-asset paths that
        // File cannot, such as those inside an Android package.
        UnityWebRequest www = UnityWebRequest.Get(InternalConfPath);
        yield return www.SendWebRequest();
        if (www.isNetworkError)
        {
            SetState(UpdaterState.Error,www.error);
            DebugLogger.LogError(www.error);
            www.Dispose();
            yield break;
        }
        else if (www.isDone)
        {

            InternalGameConfData = JsonUtility.FromJson<GameConf>(www.downloadHandler.text);
            www.Dispose();
            // For example, a persisted versionCode of 3 against a bundled 4 wipes
            // persistentDataPath, discarding earlier patches, and replaces the live config with
            // the bundled one. The write follows the delete because gameConfPath lies inside
            // persistentDataPath.
            if (gameConfData == null || (gameConfData != null && gameConfData.versionCode != InternalGameConfData.versionCode))
            {
                Utility.DeleteDir(Utility.persistentDataPath);
                gameConfData = InternalGameConfData;
                string json = JsonUtility.ToJson(gameConfData);
                File.WriteAllText(gameConfPath, json);
            }
            // A use_update value of "0" turns off remote checks and marks the updater done at
            // once.
            if (gameConfData.use_update.EqualsOrdinal("0"))
                isDone = true;
            else
                StartCoroutine(DownLoadClientConf());
        }

    }
    /// <summary>
    /// 下载游戏配置文件
    /// </summary>
    /// <returns></returns>
    IEnumerator DownLoadClientConf()
    {
        SetState(UpdaterState.RemoteChecking, m_logConfig["10001"]);
        // DateTime.Now.Ticks makes each request URL unique, so a cached copy of clientConf.json is
        // not reused.
        clientConfPath = string.Format("{0}{1}/clientConf.json?{2}", GameLauncher.Instance.prefixProtocol, gameConfData.domains, DateTime.Now.Ticks);
        WebRequestAdvancedOperation operation = WebRequestManager.DownLoadAsync(clientConfPath, typeof(DownloadHandlerBuffer));
        yield return operation;
        if (operation.IsDone())
        {
            if (!string.IsNullOrEmpty(operation.error))
            {
                // A failed fetch leaves the state at RemoteChecking and offers a button that
                // restarts this coroutine.
                AlertUtils.Instance.OpenOneButtonAlert(m_logConfig["10011"], m_logConfig["10009"], confirmCall: () =>
                {
                    StartCoroutine(DownLoadClientConf());
                });
            }
            else
            {
                clientConfData = JsonUtility.FromJson<ClientConf>(operation.data.text);
                // Versions compare as numbers: a local 105 against a remote 103 skips patching and
                // goes straight to UnPackEnded, which still saves the config with the remote
                // res_version.
                if (GameConvert.LongConvert(gameConfData.res_version) >= GameConvert.LongConvert(clientConfData.res_version))
                {
                    SetState(UpdaterState.UnPackEnded);
                }
                else
                    StartCoroutine(DownLoadPatchesXml());
            }
        }
                       
    }

    IEnumerator DownLoadPatchesXml()
    {
        SetState(UpdaterState.LoadPatches, m_logConfig["10003"]);

        // res_url is joined directly to app_version, both here and in ParsePatchesList, so it
        // needs its own trailing separator.
        patchesXmlPath = string.Format("{0}{1}/{2}?{3}", clientConfData.res_url, gameConfData.app_version, patches, DateTime.Now.Ticks);
        WebRequestAdvancedOperation operation = WebRequestManager.DownLoadAsync(patchesXmlPath, typeof(DownloadHandlerBuffer));
        yield return operation;
        if (operation.IsDone())
        {
            if (!string.IsNullOrEmpty(operation.error))
            {
                // Unlike the client config, a failed patch-list fetch goes to Error with no retry.
                SetState(UpdaterState.Error,operation.error);
            }
            else
            {
                m_requestInfo = ParseRequestInfo(operation.data.text);

                int localPackVersion = GameConvert.IntConvert(gameConfData.pack_version);
                if (m_requestInfo.packversion > localPackVersion)
                {
                    ParsePatchesList();
                    // The new pack version is assigned after ParsePatchesList, which reads the old
                    // value to pick the files. It reaches disk only at Complete.
                    gameConfData.pack_version = m_requestInfo.packversion.ToString();
                }
                else
                {
                    SetState(UpdaterState.UnPackEnded);
                }
            }

        }
    }
    void ParsePatchesList()
    {
        string patchUrl = string.Format("{0}{1}", clientConfData.res_url, gameConfData.app_version);
        string patchDir = Path.Combine(platformPath, gameConfData.app_version);
        string key;
        int packVersion = GameConvert.IntConvert(gameConfData.pack_version);
        long totalSize = 0L;
        // Example with maxVersion 5: pack_version 0 fetches one full package, 0-5.zip, while
        // pack_version 3 fetches 4.zip and 5.zip.
        if (packVersion == 0)
        {
            key = string.Format("{0}-{1}.zip", 0, m_requestInfo.packversion);
            RequestFileInfo fileInfo = m_requestInfo.filelist.Find((RequestFileInfo p) => p.name == key);
            // Each file is queued both for unpacking and for download from patchUrl into patchDir.
            ZipAssetManager.Enqueue(fileInfo);
            HttpRequestManager.EnqueueRequest(fileInfo, patchUrl, patchDir);
        }
        else
        {
            for (int i = packVersion + 1; i <= m_requestInfo.packversion; i++)
            {
                key = string.Format("{0}.zip", i);
                RequestFileInfo fileInfo = m_requestInfo.filelist.Find((RequestFileInfo p) => p.name == key);
                ZipAssetManager.Enqueue(fileInfo);
                HttpRequestManager.EnqueueRequest(fileInfo, patchUrl, patchDir);
            }
        }
        // The total comes from HttpRequestManager after queuing. Zero bytes means nothing to
        // fetch, so the flow jumps to DownEnded and unpacks without a prompt.
        totalSize = HttpRequestManager.totalSize;
        if (totalSize > 0L)
        {
            // Shown in megabytes rounded to two places: 5,242,880 bytes gives 5, and the text
            // reads loaded + "M/" + total.
            double totalMB = Math.Round((totalSize / (1024.0 * 1024.0)), 2);
            double loadedMB = Math.Round((HttpRequestManager.loadedSize / (1024.0 * 1024.0)), 2);
            string log = string.Format(m_logConfig["10004"], loadedMB + "M/" + totalMB);
            SetState(UpdaterState.ResReady, log);
        }
        else
        {
            this.SetState(UpdaterState.DownEnded);
        }
    }
    IEnumerator StartUnPack()
    {
        // The first yield delays unpacking by one frame after the state change.
        yield return null;
        string unZipFile = Path.Combine(platformPath, gameConfData.app_version);
        DebugLogger.LogDebug("======" + unZipFile);
        // Zips in platformPath/app_version are extracted into platformPath itself.
        ZipAssetManager.StartUnZips(unZipFile, Path.Combine(Utility.persistentDataPath, Utility.PlatformName), true);
    }
    /// <summary>
    /// 服务器配置
    /// </summary>
    /// <returns></returns>
    IEnumerator DownLoadServerConf()
    {
        DebugLogger.LogDebug("DownLoadServerConf======");
        // Completes immediately; the server-list step does no work here.
        SetState(UpdaterState.Complete);
        yield break;
    }
    #endregion
    #region 环境变量
    /// <summary>
    /// 设置状态
    /// </summary>
    /// <param name="state"></param>
    /// <param name="msg"></param>
    void SetState(UpdaterState state, string msg = "")
    {
        // Every call replaces the message, so a state set without msg clears the previous text.
        m_state = state;
        m_log = msg;
    }


    /// <summary>
    /// 存储游戏配置
    /// </summary>
    void SaveGameConfData()
    {
        string json = JsonUtility.ToJson(gameConfData);
        File.WriteAllText(gameConfPath, json);
        // isDone turns true only after the config file has been written.
        isDone = true;
    }
    /// <summary>
    /// 解析版本
    /// </summary>
    /// <param name="xmlstr"></param>
    /// <returns></returns>
    public static RequestInfo ParseRequestInfo(string xmlstr)
    {
        RequestInfo requestInfo = new RequestInfo();
        requestInfo.filelist = new List<RequestFileInfo>();
        XML xml = new XML(xmlstr);
        requestInfo.appversion = xml.GetAttribute("appVersion");
        // maxVersion on the root gives the newest pack number. Each patch child element
        // contributes its name, its size parsed as a long, and its crc.
        requestInfo.packversion = xml.GetAttributeInt("maxVersion");
        XMLList.Enumerator enumerator = xml.GetEnumerator("patch");
        while (enumerator.MoveNext())
        {
            XML current = enumerator.Current;
            RequestFileInfo item = new RequestFileInfo();
            item.name = current.GetAttribute("name");
            item.size = GameConvert.LongConvert(current.GetAttribute("size"));
            item.crc = current.GetAttribute("crc");
            requestInfo.filelist.Add(item);
        }
        return requestInfo;
    }
    #endregion
}
