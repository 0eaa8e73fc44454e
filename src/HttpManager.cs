/*
 * Wraps Unity downloads and JSON API calls in coroutines run on this singleton manager, and
 * reports results through callbacks instead of return values. The texture and audio helpers all go
 * through DownloadForCache. It fetches with WWW, can write the bytes under the persistent-data
 * cache folder, and then hands the WWW to a callback that fills a FairyGUI loader, a FairyGUI
 * image or an AudioSource. DonwDataFromRomate builds GET or POST requests with app, channel and
 * token headers read from LocalDataManager.Instance, and deserializes 200 responses with Json.NET
 * into the caller's type, often RomateData. cachePath is only set when the manager instance is
 * created, so cached downloads depend on that happening first.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System;
using System.Net;
using System.IO;
using Newtonsoft.Json;
using System.Text;
using System.Reflection;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

public class HttpManager : ManagerTemplateBase<HttpManager>
{
    /// <summary>
    /// Root folder for cached downloads; every cache file path is combined under it.
    /// </summary>
    private string cachePath = string.Empty;

    protected override void InitManager()
    {
        // Runs from the sealed OnCreateInstance hook in ManagerTemplateBase when the singleton is
        // created.
        cachePath = Application.persistentDataPath + "/Cache";
    }

    /// <summary>
    /// 根据请求获取纹理贴图
    /// </summary>
    /// <param name="url"></param>
    /// <param name="path"></param>
    /// <param name="callback"></param>
    public void GetNTextureFormUrl(string url, string path = "", Action<WWW> callback = null)
    {
        StartCoroutine(DownloadForCache(url, path, (success, www) =>
        {
            if (callback != null)
                callback.Invoke(www);
        }));
    }
    /// <summary>
    /// 根据链接下载图片纹理并填充到加载器上
    /// </summary>
    /// <param name="url"></param>
    /// <param name="loader"></param>
    /// <param name="path"></param>
    /// <param name="callback"></param>
    public void GetNTextureFromUrl(string url, FairyGUI.GLoader loader, string path = "", Action<WWW> callback = null)
    {
        // A non-empty path also writes the downloaded bytes under the cache folder before the
        // texture is assigned; the default "" skips the disk entirely.
        StartCoroutine(DownloadForCache(url, path, (success, www) =>
        {
            // The loader can be gone by the time the download finishes, or the download can fail.
            // In either case nothing is set and callback is not invoked.
            if (null == loader || !success) return;
            loader.texture = new FairyGUI.NTexture(www.texture);
            if (callback != null)
                callback.Invoke(www);
        }));
    }
    /// <summary>
    /// 根据链接下载图片纹理并设置给Image
    /// </summary>
    /// <param name="url"></param>
    /// <param name="image"></param>
    /// <param name="path"></param>
    /// <param name="callback"></param>
    public void GetNTextureFormUrl(string url, FairyGUI.GImage image, string path = "", Action<WWW> callback = null)
    {
        StartCoroutine(DownloadForCache(url, path, (success, www) => 
        {
            // Same guard as the loader overload: a null image or a failed download leaves the
            // image untouched and skips the callback.
            if (null == image || !success) return;
            image.texture = new FairyGUI.NTexture(www.texture);
            if (callback != null)
                callback.Invoke(www);
        }));
    }

    /// <summary>
    /// 获取音频
    /// </summary>
    /// <param name="url"></param>
    /// <param name="audio"></param>
    /// <param name="path"></param>
    /// <param name="callback"></param>
    public void GetAudioFormUrl(string url, AudioSource audio, string path = "", Action<WWW> callback = null)
    {
        StartCoroutine(DownloadForCache(url, path, (success, www) =>
        {
            // On failure the AudioSource keeps its current clip and callback is not invoked.
            if (!success) return;
            // Asks for a 2D, streaming clip and decodes the bytes as Ogg Vorbis whatever extension
            // the url has.
            audio.clip = www.GetAudioClip(false,true,AudioType.OGGVORBIS);
            if (callback != null)
            {
                callback.Invoke(www);
            }
        }));
    }

    public void GetAudioFormUrl(string url, AudioType type, Action<UnityWebRequest> callback)
    {
        // Uses UnityWebRequestMultimedia rather than WWW, and callback fires only when the request
        // ends without a network or HTTP error, so the caller hears nothing about a failed load.
        StartCoroutine(DownloadAudio(url, type, (request) =>
        {
            callback.Invoke(request);
        }));
    }

    /// <summary>
    /// 获取数据接口协议
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="url"></param>
    /// <param name="method"></param>
    /// <param name="data"></param>
    /// <param name="callback"></param>
    /// <param name="errorCallback"></param>
    public void GetDataFromRomate<T>(string url, Method method, object data, Action<T> callback = null, Action errorCallback = null) where T : class
    {
        // For GET, the public properties of data fill {Name} placeholders in url; for POST, data
        // is sent as a JSON body. callback gets the body deserialized into T only on HTTP 200, and
        // errorCallback runs for any other status or a transport failure.
        StartCoroutine(DonwDataFromRomate(url, method, data, callback, errorCallback));
    }

    public void GetDataFromRomate(string url, Dictionary<string, object> data, Action<object> cbk = null, Action ebk = null)
    {
        // Always POSTs and parses into RomateData<object>. cbk typed Action<object> is accepted
        // where Action<RomateData<object>> is expected through delegate contravariance.
        StartCoroutine(DonwDataFromRomate<RomateData<object>>(url, Method.POST, data, cbk, ebk));
    }
    /// <summary>
    /// 下载缓存资源
    /// </summary>
    /// <param name="url"></param>
    /// <param name="path"></param>
    /// <param name="callback"></param>
    /// <returns></returns>
    IEnumerator DownloadForCache(string url, string path = "", Action<bool, WWW> callback = null)
    {
        WWW www = new WWW(url);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            string type = url.Split('.')[url.Split('.').Length - 1];
            // Drops the extension and scheme so the url becomes a relative path; the example gives
            // "a.com/img/icon", and the host and url folders become nested cache folders.
            string resName = url.Substring(0, url.LastIndexOf(".")).Replace("http://", "").Replace("https://", "");
            string folder = System.IO.Path.Combine(this.cachePath, path);
            // With path "tex" the example ends up at cachePath/tex/a.com/img/icon.png.
            string file_path = System.IO.Path.Combine(folder, string.Format("{0}.{1}", resName, type));

            // An empty path means no caching. A resName that resolves outside folder, for example
            // through "..", also skips the write. Both cases still report success with the
            // downloaded data.
            if (string.IsNullOrEmpty(path) || !IsInsideFolder(folder, file_path))
                callback(true, www);
            else
            {
                if (!File.Exists(file_path))
                {
                    // CreateDirectory builds every missing level of the nested host and url
                    // folders in one call.
                    if (!Directory.Exists(System.IO.Path.GetDirectoryName(file_path)))
                    {
                        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file_path));
                    }

                    File.WriteAllBytes(file_path, www.bytes);
                    if (callback != null)
                        callback(true, www);
                }
                else
                {
                    // An existing cached copy is deleted and rewritten, so each later download of
                    // the same url replaces it with the new bytes; this method only writes the
                    // cache and never reads it.
                    File.Delete(file_path);
                    File.WriteAllBytes(file_path, www.bytes);
                    callback(true, www);
                }
            }

        }
        else
        {
            callback(false, www);
        }

    }
    /// <summary>
    /// 下载音频
    /// </summary>
    /// <param name="url"></param>
    /// <param name="type"></param>
    /// <param name="callback"></param>
    /// <returns></returns>
    IEnumerator DownloadAudio(string url, AudioType type, Action<UnityWebRequest> callback = null)
    {
        using (UnityWebRequest client = UnityWebRequestMultimedia.GetAudioClip(url, type))
        {
            yield return client.SendWebRequest();
            // The yield on SendWebRequest resumes once the request finishes, so this loop only
            // waits further if isDone is still false.
            while (!client.isDone)
            {
                yield return new WaitForEndOfFrame();
            }
            // The using block disposes client as soon as callback returns, so the callback has to
            // take the clip or anything else it needs before returning.
            if (!client.isNetworkError && !client.isHttpError)
            {
                callback(client);
            }
        }
    }

    /// <summary>
    /// Hands client over to SendRequest, which disposes it when done, so callers must not reuse it.
    /// </summary>
    internal void SendWebRequest<T>(UnityWebRequest client, Action<T> p)
    {
        StartCoroutine(SendRequest(client, p));
    }

    IEnumerator SendRequest<T>(UnityWebRequest client, Action<T> callback)
    {
        using (client)
        {
            // Replaces whatever method client was built with, so every request sent through here
            // is a POST.
            client.method = "POST";
            yield return client.SendWebRequest();
            while (!client.isDone)
            {
                yield return new WaitForEndOfFrame();
            }
            if (!client.isNetworkError && !client.isHttpError)
            {
                // Only a 200 with a callback gets as far as deserialization; other codes and
                // errors end silently, and an empty body deserializes to null.
                if (client.responseCode == 200 && callback != null)
                {
                    var result = JsonConvert.DeserializeObject<T>(client.downloadHandler.text);
                    callback(result);
                }
            }
        }
    }

    /// <summary>
    /// 下载接口返回请求
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="url"></param>
    /// <param name="method"></param>
    /// <param name="data"></param>
    /// <param name="callBack"></param>
    /// <param name="errorCallback"></param>
    /// <returns></returns>
    IEnumerator DonwDataFromRomate<T>(string url, Method method, object data, Action<T> callBack, Action errorCallback = null) where T : class
    {
        // Replaces the process-wide ServicePointManager callback, which HttpRequest also sets to
        // an equivalent check.
        ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
        if (data != null && method == Method.GET)
        {
            // Each public property of data replaces its "{Name}" token: new { id = 5 } turns
            // "/user/{id}" into "/user/5". A property whose value is null throws at ToString. POST
            // requests skip this step.
            PropertyInfo[] propertyInfo = data.GetType().GetProperties();
            foreach (PropertyInfo prop in propertyInfo)
            {
                url = url.Replace("{" + prop.Name + "}", prop.GetValue(data, null).ToString());
            }
        }
        switch (method)
        {
            case Method.GET:
                using (UnityWebRequest www = UnityWebRequest.Get(url))
                {
                    try
                    {
                        // The header set is read from LocalDataManager at send time, so values
                        // must be loaded and the token set before the first call.
                        www.SetRequestHeader("App-Version", "v1.0.0");
                        www.SetRequestHeader("App-GameId", LocalDataManager.Instance.appInfo.gameId);
                        www.SetRequestHeader("App-Channel", LocalDataManager.Instance.appInfo.appChannel);
                        www.SetRequestHeader("App-client-version", LocalDataManager.Instance.appInfo.appVersion);
                        www.SetRequestHeader("Content-Type", "application/json");
                        www.SetRequestHeader("Authorization", LocalDataManager.Instance.AccessToken);
                        var nonce = TimerTool.GetTimeSpan(DateTime.Now);
                        // Each call sends a fresh value from TimerTool.GetTimeSpan(DateTime.Now)
                        // under this header.
                        www.SetRequestHeader("Repeated-Submission", nonce);
                        // The device number is added only when the url contains
                        // NetUrls.platformUrl.
                        if (url.Contains(NetUrls.platformUrl))
                        {
                            www.SetRequestHeader("App-DeviceNum", LocalDataManager.Instance.appInfo.deviceId);
                        }

                        // Timeout in seconds; a timed-out request ends with an error and takes the
                        // failure branch.
                        www.timeout = 60;
                        yield return www.SendWebRequest();
                        while (!www.isDone)
                        {
                            yield return new WaitForEndOfFrame();
                        }
                        if (!www.isNetworkError && !www.isHttpError)
                        {
                            // Other 2xx codes such as 204 are not HTTP errors, but they still go
                            // to errorCallback, because only 200 counts as success.
                            if (www.responseCode == 200)
                            {
                                if (callBack != null)
                                {
                                    // In GET the body is parsed only when callBack is set; the
                                    // POST branch parses before checking callBack.
                                    var results = JsonConvert.DeserializeObject<T>(www.downloadHandler.text);
                                    callBack(results);
                                }
                            }
                            else
                            {
                                if(errorCallback != null)
                                {
                                    errorCallback();
                                }
                                Debug.Log(www.downloadHandler.text);
                            }
                        }
                        else
                        {
                            if (errorCallback != null)
                            {
                                errorCallback();
                            }
                            Debug.Log(www.error);
                        }
                    }
                    finally
                    {
                        if (www != null) www.Dispose();
                    }
                }
                break;
            case Method.POST:
                // new UnityWebRequest(url, "POST") starts with no handlers, so the upload and
                // download handlers are attached before sending.
                using (var www = new UnityWebRequest(url, method.ToString()))
                {
                    try
                    {
                        // A null data serializes to the JSON text "null", which is sent as the
                        // body.
                        string json = JsonConvert.SerializeObject(data);
                        byte[] postBytes = Encoding.UTF8.GetBytes(json);
                        www.uploadHandler = new UploadHandlerRaw(postBytes);
                        www.downloadHandler = new DownloadHandlerBuffer();
                        
                        www.SetRequestHeader("App-Version", "1.0.4");
                        www.SetRequestHeader("App-GameId", LocalDataManager.Instance.appInfo.gameId);
                        www.SetRequestHeader("App-Channel", LocalDataManager.Instance.appInfo.appChannel);
                        www.SetRequestHeader("App-client-version", LocalDataManager.Instance.appInfo.appVersion);
                        www.SetRequestHeader("Content-Type", "application/json");
                        www.SetRequestHeader("Authorization", LocalDataManager.Instance.AccessToken);
                        var nonce = TimerTool.GetTimeSpan(DateTime.Now);
                        www.SetRequestHeader("Repeated-Submission", nonce);
                        if (url.Contains(NetUrls.platformUrl))
                        {
                            www.SetRequestHeader("App-DeviceNum", LocalDataManager.Instance.appInfo.deviceId);
                        }
                        www.timeout = 60;
                        yield return www.SendWebRequest();
                        while (!www.isDone)
                        {
                            yield return new WaitForEndOfFrame();
                        }
                        if (!www.isHttpError && !www.isNetworkError)
                        {
                            if (www.responseCode == 200)
                            {
                                var results = JsonConvert.DeserializeObject<T>(www.downloadHandler.text);
                                if (callBack != null)
                                {
                                    callBack(results);
                                }
                            }
                            else
                            {
                                if (errorCallback != null)
                                {
                                    errorCallback();
                                }
                                Debug.Log(www.downloadHandler.text);
                            }
                        }
                        else
                        {
                            // Transport and HTTP errors call errorCallback here without logging,
                            // unlike the GET branch.
                            if (errorCallback != null)
                            {
                                errorCallback();
                            }
                        }
                    }
                    finally
                    {
                        if (www != null) www.Dispose();
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Accepts a server certificate only when the platform's own checks report no SSL policy
    /// errors.
    /// </summary>
    private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
    {
        return errors == SslPolicyErrors.None;
    }
    /// <summary>
    /// Normalizes both paths and adds a trailing separator, so a sibling such as "Cache2" does not
    /// match the root "Cache". Folder "/d/Cache/tex" and file "/d/Cache/tex/../x.png" resolve to
    /// "/d/Cache/x.png", which fails the case-sensitive ordinal check.
    /// </summary>
    private static bool IsInsideFolder(string folder, string path)
    {
        string root = System.IO.Path.GetFullPath(folder).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
        return System.IO.Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
    }
    /// <summary>
    /// Returns true when there are no policy errors. Otherwise, for each chain status other than
    /// RevocationStatusUnknown, it rebuilds the chain with online revocation checks over the whole
    /// chain and a one-minute retrieval timeout, and stops with false at the first failed rebuild.
    /// A chain whose statuses are all RevocationStatusUnknown is accepted.
    /// </summary>
    public bool MyRemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        bool isOk = true;
        if (sslPolicyErrors != SslPolicyErrors.None)
        {
            for (int i = 0; i < chain.ChainStatus.Length; i++)
            {
                if (chain.ChainStatus[i].Status != X509ChainStatusFlags.RevocationStatusUnknown)
                {
                    chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                    chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllFlags;
                    bool chainIsValid = chain.Build((X509Certificate2)certificate);
                    if (!chainIsValid)
                    {
                        isOk = false;
                        break;
                    }
                }
            }
        }
        return isOk;
    }

    public void HeartBeat(bool begin)
    {
    }
}

/// <summary>
/// 接口请求判断回调
/// </summary>
public class AcceptAllCertificatesSignedWithASpecificKeyPublicKey : CertificateHandler
{
    // Encoded RSAPublicKey
    private static string PUB_KEY = "30818902818100C4A06B7B52F8D17DC1CCB47362C64AB799AAE19E245A7559E9CEEC7D8AA4DF07CB0B21FDFD763C63A313A668FE9D764ED913C51A676788DB62AF624F422C2F112C1316922AA5D37823CD9F43D1FC54513D14B29E36991F08A042C42EAAEEE5FE8E2CB10167174A359CEBF6FACC2C9CA933AD403137EE2C3F4CBED9460129C72B0203010001";
    /// <summary>
    /// Unity calls this for requests that use this handler as their certificateHandler. It accepts
    /// only when the server certificate's public key, as the hex string from GetPublicKeyString,
    /// exactly equals PUB_KEY; chain and expiry are not consulted.
    /// </summary>
    protected override bool ValidateCertificate(byte[] certificateData)
    {
        X509Certificate2 certificate = new X509Certificate2(certificateData);
        string pk = certificate.GetPublicKeyString();
        return pk.Equals(PUB_KEY);
    }
}

/// <summary>
/// 请求数据类型定义
/// </summary>
public class RomateData<T>
{
    private int _code;

    /// <summary>
    /// After Json.NET deserializes into object this usually holds a JToken, whose ToString gives
    /// JSON text that Content and dicKeyValue parse again.
    /// </summary>
    public object data;

    /// <summary>
    /// Cache for Content; once set, data is not parsed again.
    /// </summary>
    public T _Content;

    public string message
    {
        get;
        set;
    }

    public int code
    {
        get
        {
            return _code;
        }
        set
        {
            _code = value;
        }
    }
    /// <summary>
    /// Checks the code field of the body, separate from the HTTP status that DonwDataFromRomate
    /// already required to be 200.
    /// </summary>
    public bool IsSuccess
    {
        get
        {
            return code == 200;
        }
    }

    public T Content
    {
        get
        {
            // Parses data into T on first read. With data {"id":3} and a T that has an id member,
            // later reads return that same cached object.
            if (_Content == null)
            {
                if (data == null)
                {
                    return default(T);
                }
                // Null JSON values leave the target's members at their defaults instead of
                // overwriting them.
                JsonSerializerSettings setting = new JsonSerializerSettings();
                setting.NullValueHandling = NullValueHandling.Ignore;
                _Content = JsonConvert.DeserializeObject<T>(data.ToString(), setting);
            }
            return _Content;
        }
        set
        {
            _Content = value;
        }
    }

    /// <summary>
    /// Parses data again on every read into a new dictionary; nested objects come back as Json.NET
    /// tokens, not dictionaries, and null data gives an empty dictionary.
    /// </summary>
    public Dictionary<string, object> dicKeyValue
    {
        get
        {
            if (data == null)
            {
                return new Dictionary<string, object>();
            }
            JsonSerializerSettings setting = new JsonSerializerSettings();
            setting.NullValueHandling = NullValueHandling.Ignore;
            return JsonConvert.DeserializeObject<Dictionary<string, object>>(data.ToString(), setting);
        }
    }
}
