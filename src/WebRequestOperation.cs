/*
 * Pollable download handles that a coroutine can also yield on. The manager calls Update on each
 * one until it returns false. WebRequestAdvancedOperation fetches its result or error by URL from
 * WebRequestManager.GetDownLoaded, and MoveNext keeps a coroutine waiting until IsDone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public abstract class WebRequestOperation:IEnumerator
{
	public abstract bool Update();
	public abstract bool IsDone();

	//协程接口
	public object Current
	{
		get { return null; }
	}

	public bool MoveNext()
	{
		return !IsDone();
	}

	public void Reset()
	{
	}

	public virtual float Progress
	{
		get { return 0f; }
	}
}


public class WebRequestAdvancedOperation:WebRequestOperation
{
	public WebDownLoaded data { get; private set; }
	protected string downloadError;
	protected string url;


	public WebRequestAdvancedOperation(string url)
	{
		this.url=url;
	}

	public override bool IsDone()
	{
		if(downloadError!=null)
		{
			DebugLogger.LogErrorFormat("[WebRequestManager]:{0}", downloadError);
			return true;
		}

		return data!=null;
	}


	public override bool Update()
	{
		if(data!=null||!string.IsNullOrEmpty(downloadError))  //已完成
		{
			return false;
		}

		// Both data and downloadError stay null while the download is still pending.
		data=WebRequestManager.GetDownLoaded(url, out downloadError);
		return true;
	}

	public string error
	{
		get { return downloadError; }
	}
}
