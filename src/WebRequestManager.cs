/*
 * Downloads URLs with UnityWebRequest and hands the results to polling operations. DownLoadAsync
 * registers one task per URL and one WebRequestAdvancedOperation. Each Update run does three
 * things: it sends tasks that have not started, moves finished tasks into the result or error
 * table, and advances every operation, dropping those whose Update returns false. Results stay
 * cached by URL. Each error is removed once it is read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;

//轻量级静态下载管理类
public class PackageInfo
{
	public string packageName;
	public int referencedCount;

	public PackageInfo(string name)
	{
		packageName=name;
		referencedCount=1;
	}

}

public class WebDownLoadTask
{
	public string url;
	public Type type;
	/// <summary>
	/// Null until Update creates and sends the request; after that it is polled for isDone.
	/// </summary>
	public UnityWebRequest unityWebRequest;

	public WebDownLoadTask(string url, Type type)
	{
		this.url=url;
		this.type=type;
	}
}

public class WebDownLoaded
{
	/// <summary>
	/// Both bytes and text are null when the download was written to a file.
	/// </summary>
	public byte[] bytes { get; private set; }
	public string text { get; private set; }

	public WebDownLoaded(byte[] bytes, string text)
	{
		this.bytes=bytes;
		this.text=text;
	}
}


public class WebRequestManager:ManagerTemplateBase<WebRequestManager>
{

	/// <summary>
	/// Keeps every successful result keyed by URL; nothing here removes entries, so GetDownLoaded
	/// keeps returning them.
	/// </summary>
	static Dictionary<string, WebDownLoaded> m_WebDownLoadeds=new Dictionary<string, WebDownLoaded>();  //所有下载好的WebDownLoaded
	static Dictionary<string, WebDownLoadTask> m_WebDownLoadTasks=new Dictionary<string, WebDownLoadTask>();  //待下载的WebDownLoad
	static Dictionary<string, string> m_DownloadingErrors=new Dictionary<string, string>();  //下载错误的WebDownLoadTask
	static List<WebRequestOperation> m_InProgressOperations=new List<WebRequestOperation>();  //AsyncOperation集合
	/// <summary>
	/// Finished task keys are collected here and removed after the loop, because a Dictionary
	/// cannot be changed while it is being enumerated.
	/// </summary>
	static List<string> m_keysToRemove=new List<string>();


	protected override void InitManager()
	{

		

	}


	/// <summary>
	/// 异步下载
	/// </summary>
	/// <param name="url"></param>
	/// <param name="type"></param>
	/// <returns></returns>
	public static WebRequestAdvancedOperation DownLoadAsync(string url, Type type)
	{
		WebRequestAdvancedOperation operation=null;
		// A second call for a URL whose task is still pending reuses that task, so both operations
		// read one download; once that task has finished and been removed, a new call starts a
		// fresh download.
		CollectionDownLoadTask(url, type);  //添加下载任务
		operation=new WebRequestAdvancedOperation(url);  //实例化相应下载任务
		m_InProgressOperations.Add(operation);
		return operation;
	}

	static void CollectionDownLoadTask(string url, Type type)
	{
		WebDownLoadTask task;
		if(!m_WebDownLoadTasks.TryGetValue(url, out task))  //没登记过
		{
			task=new WebDownLoadTask(url, type);
			m_WebDownLoadTasks.Add(url, task);
		}
	}

	/// <summary>
	/// 取下载好的数据
	/// </summary>
	/// <param name="url"></param>
	/// <param name="error"></param>
	/// <returns></returns>
	public static WebDownLoaded GetDownLoaded(string url, out string error)
	{
		// An error is removed as soon as it is read, so when several operations share a URL only
		// the first to poll gets it; the others then see neither error nor data.
		if(m_DownloadingErrors.TryGetValue(url, out error))
		{
			m_DownloadingErrors.Remove(url);
			return null;
		}

		WebDownLoaded web=null;
		if(m_WebDownLoadeds.TryGetValue(url, out web))
		{
			return web;
		}

		return null;
	}

	void Update()
	{
		m_keysToRemove.Clear();
		foreach(KeyValuePair<string, WebDownLoadTask> pair in m_WebDownLoadTasks)  //遍历未下载的WebDownLoadTask
		{
			WebDownLoadTask task=pair.Value;
			if(task.unityWebRequest==null)  //未分配UnityWebRequest
			{
				// The request is only created and sent here; whether it has finished is checked on
				// a later Update run.
				task.unityWebRequest=new UnityWebRequest(task.url);
				task.unityWebRequest.downloadHandler=InstantiateDownLoadHandler(task.type, task.url);
				task.unityWebRequest.disposeDownloadHandlerOnDispose=true;
				task.unityWebRequest.SendWebRequest();
			}
			else if(task.unityWebRequest.isDone)  //UnityWebRequest中数据已完整下载
			{
				var webrequest=task.unityWebRequest;
				if(webrequest.isHttpError||webrequest.isNetworkError)  //下载错误
				{
					m_DownloadingErrors[pair.Key]=
						string.Format("[WebRequestManager]:{0}.", webrequest.error);
					m_keysToRemove.Add(pair.Key);
					webrequest.Dispose();
				}
				else  //下载成功
				{
					// Data and text must be read before Dispose, which also disposes the handler
					// because disposeDownloadHandlerOnDispose is set. A file handler has written the
					// file and has no raw data or text to read.
					var webDownLoaded=webrequest.downloadHandler is DownloadHandlerFile ? new WebDownLoaded(null, null) : new WebDownLoaded(webrequest.downloadHandler.data, webrequest.downloadHandler.text);
					m_WebDownLoadeds[pair.Key]=webDownLoaded;
					m_keysToRemove.Add(pair.Key);
					webrequest.Dispose();
				}

			}
		}

		foreach(string key in m_keysToRemove)  //正式从字典移除
		{
			m_WebDownLoadTasks.Remove(key);
		}
		m_keysToRemove.Clear();

		// The index advances only when nothing was removed, because RemoveAt shifts the next
		// operation into slot i.
		for(int i=0; i<m_InProgressOperations.Count;)
		{
			if(!m_InProgressOperations[i].Update())
			{
				m_InProgressOperations.RemoveAt(i);
			}
			else
			{
				i++;
			}
		}

	}



	//实例化下载处理策略
	static DownloadHandler InstantiateDownLoadHandler(Type type, string url)
	{
		DownloadHandler downloadHandler=null;
		// Any type other than these two gives a null handler.
		if(type==typeof(DownloadHandlerBuffer))
		{
			downloadHandler=new DownloadHandlerBuffer();
		}
		else if(type==typeof(DownloadHandlerFile))
		{
			string downloadFilePath=Path.Combine(Utility.downloadDir, Path.GetFileName(url));
			int index=downloadFilePath.IndexOf('?');
			if(index>=0)
			{
				downloadFilePath=downloadFilePath.Remove(index);
			}
			downloadHandler=new DownloadHandlerFile(downloadFilePath);
		}

		return downloadHandler;
	}


	


}
