/*
 * Talks to a server over a BestHTTP WebSocket, using binary frames whose bodies are written and
 * read by reflection over public fields. Init opens the socket. Send writes an 8-byte big-endian
 * header and then each field of the payload. Each incoming frame is decoded into the class that
 * InitManager mapped to its message id, passed to that class's parseReceive if it has one, and
 * raised through GameEventManager. Close and error events null the socket and raise breakoff.
 * Decoding shares the readIndex cursor, so two frames must not be decoded at the same time.
 */
using BestHTTP.WebSocket;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using XLua;

public class WebSocketManager : ManagerTemplateBase<WebSocketManager>
{
    /// <summary>
    /// Maps each message id to the class named after its GameEventTypes value, with "Msg" removed
    /// and "Data" added. Frames whose id has no entry are dropped.
    /// </summary>
    Dictionary<int, Type> typeClass = new Dictionary<int, Type>();
    WebSocket webSocket;
    Action _cbk;
    /// <summary>
    /// typeClass stays empty until this runs, so every frame received before then is dropped.
    /// </summary>
    protected override void InitManager()
    {
        // Walks numeric values from EnterRoomMsg up to, but not including, 111. A value with no
        // enum name turns into digits in ToString, so no class is found for it.
        for (GameEventTypes loop = GameEventTypes.EnterRoomMsg; (int)loop < 111; loop++)
        {
            // For example, EnterRoomMsg becomes "EnterRoomData". Replace removes every "Msg" in
            // the name, not only a trailing one.
            string name = loop.ToString().Replace("Msg", "") + "Data";
            // GetType with a bare name finds only types in the global namespace of this assembly.
            Type type = System.Reflection.Assembly.GetExecutingAssembly().GetType(name);
            if (null != type)
            {
                typeClass.Add((int)loop, type);
            }
        }
    }
    /// <summary>
    /// Handlers are attached before Open so that no event is missed. cbk runs later, from OnOpen,
    /// once the connection is up.
    /// </summary>
    public void Init(string address, Action cbk)
    {
        webSocket = new WebSocket(new Uri(address));
        webSocket.OnOpen += OnOpen;
        webSocket.OnBinary += OnBinaryRecevid;
        webSocket.OnClosed += OnClosed;
        webSocket.OnError += OnError;
        _cbk = cbk;
        webSocket.Open();
    }

    /// <summary>
    /// False before Init and after OnClosed or OnError, which both set webSocket to null.
    /// </summary>
    public bool IsOpen
    {
        get { return webSocket != null && webSocket.IsOpen; }
    }

    /// <summary>
    /// 发送消息
    /// </summary>
    /// <param name="msgId"></param>
    /// <param name="data"></param>
    public void Send(GameEventTypes msgId, object data)
    {
        // A message sent while the socket is closed is dropped without being queued.
        if (webSocket == null || !IsOpen)
        {
            return;
        }
        short version = 1;
        short msgID = (short)msgId;
        int sum = 1;
        // Each header value is reversed from BitConverter's little-endian bytes to big-endian.
        // Message id 3 gives the header 00 01 00 03 00 00 00 01.
        byte[] send = BitConverter.GetBytes(version).Reverse().ToArray();
        send = send.Concat(BitConverter.GetBytes(msgID).Reverse().ToArray()).ToArray();
        send = send.Concat(BitConverter.GetBytes(sum).Reverse().ToArray()).ToArray();
        setObject(ref send, data);
        webSocket.Send(send);
    }
    /// <summary>
    /// Appends the public fields, the same ones the reader fills. data must be non-null.
    /// </summary>
    private void setObject(ref byte[] source, object data)
    {
        // The writer and the reader both walk GetFields on the same types, so both sides see the
        // fields in the same order.
        List<System.Reflection.FieldInfo> fields = new List<System.Reflection.FieldInfo>(data.GetType().GetFields());
        for (int i = 0; i < fields.Count; ++i)
        {
            System.Reflection.FieldInfo item = fields[i];
            string type = item.FieldType.Name;
            object objData = item.GetValue(data);
            // Only Int16, Int32, Single, Double, Byte, String and Object have fixed encodings;
            // every other type name goes to the default branch.
            byte[] arrData = setObject(type, objData);
            source = source.Concat(arrData).ToArray();
        }
    }

    /// <summary>
    /// Returns the bytes for one value, chosen by its type name. The unboxing casts need the exact
    /// boxed type, so a mismatch throws InvalidCastException.
    /// </summary>
    private byte[] setObject(string type, object value)
    {
        switch (type)
        {
            case "Int16":
                short source16 = (short)value;
                return BitConverter.GetBytes(source16).Reverse().ToArray();
            case "Int32":
                int source32 = (int)value;
                return BitConverter.GetBytes(source32).Reverse().ToArray();
            case "Single":
                float sourceF = (float)value;
                return BitConverter.GetBytes(sourceF).Reverse().ToArray();
            case "Double":
                double sourceD = (double)value;
                return BitConverter.GetBytes(sourceD).Reverse().ToArray();
            case "Byte":
                byte sourceByte = (byte)value;
                // A single byte has no byte order, so it is written as is.
                return new byte[] { sourceByte };
            // Writes the length in chars, then each UTF-16 unit big-endian: "ab" becomes 00 02 00
            // 61 00 62. A null string goes as an empty one.
            case "String":
                string sourceStr = (string)value ?? string.Empty;
                // The length is cast to short, so a string longer than 32767 characters wraps to a
                // negative count.
                short strLen = (short)sourceStr.Length;
                byte[] arr = BitConverter.GetBytes(strLen).Reverse().ToArray();
                char[] chs = sourceStr.ToCharArray();
                for (int i = 0; i < chs.Length; i++)
                {
                    char ch = chs[i];
                    // GetBytes on a char gives its 2-byte UTF-16 unit.
                    arr = arr.Concat(BitConverter.GetBytes(ch).Reverse().ToArray()).ToArray();
                }
                return arr;
            // Object fields take no bytes, as the reader expects.
            case "Object":
                return new byte[0];
            // A List is a 2-byte count, then each element's fields with no marker; other generic
            // types yield no bytes. A custom object is marker 1, then its fields; a null list or
            // object is a 0. The reader turns a count of 0 into null, so an empty list arrives as
            // null.
            default:
                //注意：所有自定义对象首先存放 2 bytes object类型作为序列的开始，如果为0表示对象为NULL
                if (value == null)
                {
                    // Two zero bytes: the 00 00 null marker.
                    return new byte[2];
                }
                byte[] newArr = new byte[0];
                if (value.GetType().IsGenericType)
                {
                    if (value.GetType().GetGenericTypeDefinition() == typeof(List<>))
                    {
                        //List
                        IList list = value as IList;
                        int listLen = list.Count;
                        // The count is cast to short, so a list longer than 32767 elements wraps.
                        newArr = newArr.Concat(BitConverter.GetBytes((short)listLen).Reverse().ToArray()).ToArray();
                        for (int i = 0; i < listLen; i++)
                        {
                            //递归处理内部node
                            setObject(ref newArr, list[i]);
                        }
                    }
                    return newArr;
                }
                else
                {
                    //自定义对象
                    short objIndex = 1;
                    // A custom object starts with the marker 00 01, which the reader takes as
                    // present.
                    newArr = newArr.Concat(BitConverter.GetBytes(objIndex).Reverse().ToArray()).ToArray();
                    setObject(ref newArr, value);
                    return newArr;
                }
        }
    }

    /// <summary>
    /// Runs once per binary frame. Frames shorter than the 8-byte header are ignored.
    /// </summary>
    private void OnBinaryRecevid(WebSocket webSocket, byte[] data)
    {
        if (data == null || data.Length < 8)
        {
            return;
        }
        // The header is decoded in place: bytes 0–1 hold the version, 2–3 the id and 4–7 the code.
        // For example, 00 01 00 03 … yields message id 3.
        Array.Reverse(data, 0, 2);
        short version = BitConverter.ToInt16(data, 0);
        Array.Reverse(data, 2, 2);
        short messageId = BitConverter.ToInt16(data, 2);
        Array.Reverse(data, 4, 4);
        int code = BitConverter.ToInt32(data, 4);
        if (!typeClass.ContainsKey(messageId))
        {
            return;
        }
        // The payload class needs a public parameterless constructor for CreateInstance.
        var cobj = Activator.CreateInstance(typeClass[messageId]);
        // Body decoding starts right after the header. The cursor is a field, so it carries over
        // between recursive readData calls.
        readIndex = 8;
        try
        {
            // A truncated frame makes ensureReadable throw, which lands in the catch below.
            cobj = readData(cobj, data);
        }
        catch (Exception)
        {
            // On a decode failure only the id is shown; the partly filled object is dropped.
            FPSDisplay.SetText("msgid =" + messageId);
            return;
        }
        // parseReceive runs before the event is raised, so handlers see merged fields such as
        // EnterRoomData.playerPlace.
        var parseReceive = cobj.GetType().GetMethod("parseReceive");
        parseReceive?.Invoke(cobj, null);
        GameEventManager.RaiseEvent((GameEventTypes)messageId, cobj);
    }

    /// <summary>
    /// The cursor into the frame currently being decoded; each readData step advances it.
    /// </summary>
    private int readIndex = 0;

    /// <summary>
    /// Throws unless count bytes remain from readIndex. Comparing against data.Length - count
    /// avoids overflow in readIndex + count. Example: for a 10-byte frame at index 8, a count of 4
    /// gives 8 &gt; 6, so it throws. A negative count also throws.
    /// </summary>
    private void ensureReadable(byte[] data, int count)
    {
        if (count < 0 || readIndex < 0 || readIndex > data.Length - count)
        {
            throw new ArgumentOutOfRangeException("count");
        }
    }

    private object readData(object cobj, byte[] data)
    {
        // Fills every public field in order and returns the same instance.
        System.Reflection.FieldInfo[] fields = cobj.GetType().GetFields();
        foreach (var f in fields)
        {
            object fo = readData(f, data);
            f.SetValue(cobj, fo);
        }
        return cobj;
    }

    private object readData(System.Reflection.FieldInfo fieldInfo, byte[] data)
    {
        string ft = fieldInfo.FieldType.Name;
        switch (ft)
        {
            case "Int16"://16bit
                ensureReadable(data, 2);
                // The bytes are reversed inside the received array itself, so a frame cannot be
                // decoded a second time.
                Array.Reverse(data, readIndex, 2);
                object int16 = BitConverter.ToInt16(data, readIndex);
                readIndex += 2;
                return int16;
            case "Int32"://32bit
                ensureReadable(data, 4);
                Array.Reverse(data, readIndex, 4);
                object int32 = BitConverter.ToInt32(data, readIndex);
                readIndex += 4;
                return int32;
            case "Single":
                ensureReadable(data, 4);
                Array.Reverse(data, readIndex, 4);
                object single = BitConverter.ToSingle(data, readIndex);
                readIndex += 4;
                return single;
            case "Double"://64bit
                ensureReadable(data, 8);
                Array.Reverse(data, readIndex, 8);
                object doub = BitConverter.ToDouble(data, readIndex);
                readIndex += 8;
                return doub;
            case "Byte"://8bit
                ensureReadable(data, 1);
                object bt = data[readIndex];
                readIndex += 1;
                return bt;
            case "String":
                ensureReadable(data, 2);
                Array.Reverse(data, readIndex, 2);
                // The length counts UTF-16 units. The bytes 00 02 00 61 00 62 read as "ab". A
                // negative length fails ensureReadable(len * 2).
                short len = BitConverter.ToInt16(data, readIndex);
                readIndex += 2;
                ensureReadable(data, len * 2);
                char[] chs = new char[len];
                for (int i = 0; i < len; i++)
                {
                    Array.Reverse(data, readIndex, 2);
                    chs[i] = BitConverter.ToChar(data, readIndex);
                    readIndex += 2;
                }
                return new string(chs);
            case "Object":
                // This consumes no bytes. The null may later be replaced by parseReceive, as with
                // the roomPlayers fields.
                return null;
            default:
                //注意：所有自定义对象首先存放 2 bytes object类型作为序列的开始，如果为0表示对象为NULL
                ensureReadable(data, 2);
                Array.Reverse(data, readIndex, 2);
                // 0 means null. For a list the marker is also the element count, so 00 03 is
                // followed by three elements. For a custom object any nonzero value means present.
                short index = BitConverter.ToInt16(data, readIndex);
                readIndex += 2;
                if (index == 0)
                {
                    return null;
                }
                object obj = Activator.CreateInstance(fieldInfo.FieldType);
                if (obj.GetType().IsGenericType)
                {
                    //List
                    var type = fieldInfo.FieldType.GetMethod("Find").ReturnType;
                    for (var i = 0; i < index; i++)
                    {
                        // Elements carry no marker of their own; each is a fresh instance filled
                        // field by field.
                        var nobj = Activator.CreateInstance(type);
                        nobj = readData(nobj, data);
                        (obj as IList).Add(nobj);
                    }
                }
                else
                {
                    //自定义对象
                    obj = readData(obj, data);
                }
                return obj;
        }
    }

    /// <summary>
    /// The base teardown runs first, and then the socket is closed if one is still set.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (webSocket != null)
        {
            webSocket.Close();
        }
    }
    /// <summary>
    /// webSocket stays set here; it is cleared only in OnClosed or OnError.
    /// </summary>
    public void Close()
    {
        if (webSocket != null)
        {
            webSocket.Close();
        }
    }

    void Test()
    {

    }
    void OnOpen(WebSocket ws)
    {
        FPSDisplay.SetText("OnOpen");
        // _cbk is called with no null check, so Init must be given a non-null callback.
        _cbk();
    }
    /// <summary>
    /// Raises breakoff, as OnError does.
    /// </summary>
    void OnClosed(WebSocket ws, UInt16 code, string message)
    {
        webSocket = null;
        GameEventManager.RaiseEvent(GameEventTypes.breakoff);
    }
    void OnError(WebSocket ws, Exception ex)
    {        
        string errorMsg = string.Empty;
        // Status code and message are logged only when a response exists. Without one, the socket
        // is still cleared and breakoff is still raised.
        if (ws.InternalRequest.Response != null)
        {
            errorMsg = string.Format("Status Code from Server: {0} and Message: {1}", ws.InternalRequest.Response.StatusCode, ws.InternalRequest.Response.Message);
            DebugLogger.LogDebug("OnError!" + errorMsg);
            FPSDisplay.SetText("OnError!" + errorMsg) ;
        }
        // Once this is null, IsOpen is false and Send does nothing until Init runs again.
        webSocket = null;        
        GameEventManager.RaiseEvent(GameEventTypes.breakoff);
    }
}
