/*
 * Holds what one HttpRequest download shares across its async callbacks: the request and response,
 * the response stream, the file being written and a reusable read buffer. CheckFile opens the
 * target file and works out how much is already on disk and how much remains. Close releases the
 * file, the stream and the response.
 */
using System;
using System.Net;
using System.IO;

public class RequestState
{
    /// <summary>
    /// Default 1 KB read buffer; each ReadCallback writes at most this many bytes.
    /// </summary>
    private int m_bufferSize=1024;
    private HttpWebRequest m_httpwebRequest;
    private HttpWebResponse m_httpwebResponse;
    private Stream m_responseStream;

    private FileStream m_fileStream;

    private string m_savePath;
    private byte[] m_bufferRead;

    public HttpWebRequest HttpWebRequest
    {
        get
        {
            return m_httpwebRequest;
        }
    }
    public HttpWebResponse HttpWebResponse
    {
        get
        {
            return m_httpwebResponse;
        }
    }
    public Stream ResponseStream
    {
        get
        {
            return m_responseStream;
        }
    }
    public FileStream FileStream
    {
        get
        {
            return m_fileStream;
        }
    }
    public int BufferSize
    {
        get
        {
            return m_bufferSize;
        }
    }
    public string SavePath
    {
        get
        {
            return m_savePath;
        }
    }
    public byte[] BufferRead
    {
        get
        {
            return m_bufferRead;
        }
    }
    public Int64 NotReadSize { get;private set; }
    public Int64 ReadedSize { get;private set; }
    public RequestState(string savepath, HttpWebRequest httpwebrequest)
    {
        m_savePath = savepath;
        m_bufferRead = new byte[m_bufferSize];
        m_httpwebRequest = httpwebrequest;
    }
    public RequestState(string savepath, HttpWebRequest httpwebrequest, int bufferSize)
    {
        this.m_savePath = savepath;
        this.m_bufferSize = bufferSize;
        this.m_bufferRead = new byte[m_bufferSize];
        this.m_httpwebRequest = httpwebrequest;
    }
    public bool CheckFile(long size)
    {
        //将打开的文件作为请求状态的文件流
        m_fileStream = File.OpenWrite(m_savePath);
        // OpenWrite keeps existing content and starts at position 0, so the length counts bytes
        // left by an earlier partial download.
        ReadedSize = m_fileStream.Length;
        // A complete file is closed at once, and NotReadSize stays 0.
        if (ReadedSize == size)
        {
            m_fileStream.Close();
            return true;
        }
        // Size 1000 with 400 bytes on disk gives NotReadSize 600, and the stream stays open for
        // the caller to seek and append.
        NotReadSize = size - ReadedSize;
        return false;
    }
    public void SetHttpWebResponse(HttpWebResponse httpwebResponse)
    {
        this.m_httpwebResponse=httpwebResponse;
    }
    public void SetResponseStream(Stream stream)
    {
        this.m_responseStream = stream;
    }
    public void Close()
    {
        if (m_fileStream != null)
        {
            m_fileStream.Close();
        }
        if(m_responseStream != null)
        {
            m_responseStream.Close();
        }
        if(m_httpwebResponse!=null)
        {
            m_httpwebResponse.Close();
        }
    }
}
