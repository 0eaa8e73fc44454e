/*
 * Downloads one file over HttpWebRequest into a save folder, resuming from whatever bytes the
 * local file already holds. The constructor builds the url and file path. CheckFull, through
 * RequestState, opens the file, compares its length with the expected size and, when the file is
 * short, requests only the remaining byte range. Start either completes at once or begins an async
 * chain: ResponseCallback opens the response stream, and ReadCallback writes each chunk, reports
 * its size and reads again until the stream ends. Complete and Error both dispose first and then
 * call their handler, from the async callback's thread when the chain ran.
 */
using System;
using System.Net;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

public class HttpRequest : IDisposable
{
    private RequestState m_requestState;
    private HttpWebRequest m_httpWebRequest;

    private CompleteHandler m_requestComplete;
    private ProgressHandler m_requestProgress;
    private ErrorHandler m_requestError;
    /// <summary>
    /// Starts as the expected total size; CheckFull then replaces it with the bytes still missing,
    /// or 0 when the file is already complete.
    /// </summary>
    public long filesize = 0;

    private bool fileisfull = false;

    public HttpRequest(RequestFileInfo fileinfo, string requestUrl, string savePath)
    {
        filesize = fileinfo.size;
        string url=string.Format("{0}/{1}",requestUrl,fileinfo.name);

        // For https urls the global certificate hook is set and the request uses HTTP/1.0.
        if(url.StartsWith("https",StringComparison.OrdinalIgnoreCase))
        {
            ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
            m_httpWebRequest = WebRequest.Create(new Uri(url)) as HttpWebRequest;
            m_httpWebRequest.ProtocolVersion = HttpVersion.Version10;
        }
        else
        {
            m_httpWebRequest = WebRequest.Create(new Uri(url)) as HttpWebRequest;
        }

        if (!Directory.Exists(savePath))
        {
            Directory.CreateDirectory(savePath);
        }

        string filePath=string.Format("{0}/{1}",savePath,fileinfo.name);
        // Rejects names such as "../x" that would resolve outside savePath; by this point savePath
        // has already been created.
        if (!IsInsideFolder(savePath, filePath))
        {
            throw new ArgumentException("[HttpRequest]:file name leaves the save folder " + fileinfo.name);
        }
        m_requestState = new RequestState(filePath, m_httpWebRequest);
        CheckFull();
    }
    private bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
    {
        return errors == SslPolicyErrors.None;
    }
    private static bool IsInsideFolder(string folder, string path)
    {
        string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
    }
    private void CheckFull()
    {
        try
        {
            fileisfull = m_requestState.CheckFile(filesize);
            filesize = m_requestState.NotReadSize;
            if(!fileisfull)
            {
                //设置文件流开始写入的位置
                m_requestState.FileStream.Seek(m_requestState.ReadedSize, SeekOrigin.Current);
                // The seek above is relative to position 0 of a freshly opened file, so writing
                // resumes at its end. The Range header asks for bytes from ReadedSize on: a
                // 1000-byte file with 400 bytes on disk requests "bytes=400-", and filesize
                // becomes 600.
                m_httpWebRequest.AddRange(m_requestState.ReadedSize);
            }
        }
        catch(Exception e)
        {
            Error("[HttpRequest]:CheckFull error "+e.Message);
        }
    }

    //开始下载
    public void Start(ProgressHandler progress, CompleteHandler complete, ErrorHandler error)
    {
        try
        {
            m_requestProgress = progress;
            m_requestComplete = complete;
            m_requestError = error;
            if (fileisfull)
            { 
                Complete();
            }
            else
            {   //通过异步方式去获取HTTP接口的请求结果
                // RequestState travels as the async state so both callbacks reach the same streams
                // and buffer.
                m_httpWebRequest.BeginGetResponse(new AsyncCallback(ResponseCallback), m_requestState);
            }
        }
        catch(Exception e)
        {
            Error("[HttpRequest]:Start error "+e.Message);
        }
    }
    //请求响应
    private void ResponseCallback(IAsyncResult asyncResult)
    { 
        try
        {
            RequestState rs = (RequestState)asyncResult.AsyncState;
            //设置请求状态的HTTP响应结果
            rs.SetHttpWebResponse(rs.HttpWebRequest.EndGetResponse(asyncResult) as HttpWebResponse);
            //获取响应流
            Stream stream = rs.HttpWebResponse.GetResponseStream();
            //设置请求状态的响应流
            rs.SetResponseStream(stream);

            stream.BeginRead(rs.BufferRead, 0, rs.BufferRead.Length, new AsyncCallback(ReadCallback), rs);
        } 
        catch(Exception e)
        {
            Error("[HttpRequest]:ResponseCallback error "+e.Message);
        }
    }
    private void ReadCallback(IAsyncResult asyncResult)
    {
        try
        {
            RequestState rs=(RequestState)asyncResult.AsyncState;
            int bytesRead = rs.ResponseStream.EndRead(asyncResult);
            // A zero-byte read marks the end of the stream. The progress handler gets chunk sizes,
            // not running totals, so callers add them up.
            if (bytesRead > 0)
            {
                rs.FileStream.Write(rs.BufferRead,0,bytesRead);
                if (m_requestProgress != null)
                {
                    m_requestProgress(bytesRead);
                }
                rs.ResponseStream.BeginRead(rs.BufferRead, 0, rs.BufferRead.Length, new AsyncCallback(ReadCallback), rs);
            }
            else
            {
                fileisfull = true;
                Complete();
            }
        }
        catch(Exception e)
        {
            Error("[HttpRequest]:ReadCallback error "+e.Message);
        }
    }
    private void Error(string message)
    {
        // When called from CheckFull inside the constructor no handlers are stored yet, so only
        // the disposal happens.
        Dispose();
        if(m_requestError!=null)
        {
            m_requestError(message);
        }
    }
    private void Complete()
    {
        Dispose();
        if(m_requestComplete!=null)
        {
            m_requestComplete();
        }
    }
    /// <summary>
    /// Closes the file, response stream and response through RequestState, then aborts the request;
    /// both completion and error run it.
    /// </summary>
    public void Dispose()
    {
        m_requestState.Close();
        if(m_httpWebRequest !=null)
        {
            m_httpWebRequest.Abort();
        }
    }
}
