// Stand-in for the Android side of the native bridge (com.zaldeno.lib.CSharpJavaBridge) and its device, ad, share and sign-in services.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Answers the game's native calls as the Java side would: on a later frame, through
    /// UnitySendMessage("ProxyManager", "CallBack", {"code", "success", "params"}). Everything
    /// answers success unless the JSON file named by BRIDGE_REPLIES sets another reply for the
    /// Java method name: {"BindWechat": {"success": 0, "params": "..."}}; a null entry answers nothing.
    /// </summary>
    public static class AndroidBridge
    {
        public const string JavaClassName = "com.zaldeno.lib.CSharpJavaBridge";

        /// <summary>The GameObject that receives the native side's messages (ProxyManager's singleton).</summary>
        public const string Receiver = "ProxyManager";

        private const string DeviceIdFile = "bridge_device_id.txt";

        private static readonly Dictionary<string, int> codes = new Dictionary<string, int>
        {
            { "GetDeviceInfo", 1 },
            { "Share", 2 },
            { "ShowRewardAd", 3 },
            { "Update", 6 },
            { "BindWechat", 7 },
            { "CheckPermission", 8 }
        };

        /// <summary>Bumped by EngineLoop.Reset, which drops the progress messages still to come.</summary>
        private static int generation;

        static AndroidBridge()
        {
            EngineLoop.OnReset += () =>
            {
                generation++;
                lock (Calls)
                {
                    Calls.Clear();
                }
            };
        }

        /// <summary>Every call the game made, method name and arguments, oldest first (for tests).</summary>
        public static readonly List<KeyValuePair<string, object[]>> Calls = new List<KeyValuePair<string, object[]>>();

        /// <summary>Sends any message from the native side to ProxyManager, delivered at the next frame.</summary>
        public static void Send(string methodName, string message)
        {
            EngineLoop.UnitySendMessage(Receiver, methodName, message);
        }

        internal static void Call(string methodName, object[] args)
        {
            lock (Calls)
            {
                Calls.Add(new KeyValuePair<string, object[]>(methodName, args));
            }
            int code;
            if (!codes.TryGetValue(methodName, out code))
            {
                return;
            }
            int success = 1;
            string parameters = methodName == "GetDeviceInfo" ? DeviceInfo() : "";
            JToken custom;
            if (TryCustomReply(methodName, out custom))
            {
                if (custom == null || custom.Type == JTokenType.Null)
                {
                    return;
                }
                JToken value = custom["success"];
                if (value != null)
                {
                    success = value.Value<int>();
                }
                value = custom["params"];
                if (value != null)
                {
                    parameters = value.Type == JTokenType.String ? value.Value<string>() : value.ToString(Formatting.None);
                }
            }
            Reply(code, success, parameters);
            if (methodName == "Update" && success == 1)
            {
                SendUpdateProgress();
            }
        }

        private static void Reply(int code, int success, string parameters)
        {
            JObject reply = new JObject
            {
                { "code", code },
                { "success", success },
                { "params", parameters ?? "" }
            };
            Send("CallBack", reply.ToString(Formatting.None));
        }

        /// <summary>Four progress messages of a 20 MB download, ten frames apart.</summary>
        private static void SendUpdateProgress()
        {
            const long total = 20 * 1024 * 1024;
            int current = generation;
            for (int step = 1; step <= 4; step++)
            {
                string message = new JObject { { "progress", total * step / 4 }, { "total", total } }.ToString(Formatting.None);
                int frames = step * 10;
                Action handler = null;
                handler = () =>
                {
                    if (generation != current)
                    {
                        EngineLoop.OnTick -= handler;
                        return;
                    }
                    if (--frames > 0)
                    {
                        return;
                    }
                    EngineLoop.OnTick -= handler;
                    Send("OnUpdateProgress", message);
                };
                EngineLoop.OnTick += handler;
            }
        }

        private static bool TryCustomReply(string methodName, out JToken reply)
        {
            reply = null;
            string file = Environment.GetEnvironmentVariable("BRIDGE_REPLIES");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return false;
            }
            try
            {
                return JObject.Parse(File.ReadAllText(file)).TryGetValue(methodName, out reply);
            }
            catch (Exception e)
            {
                Debug.LogError("BRIDGE_REPLIES " + file + ": " + e.Message);
                return false;
            }
        }

        /// <summary>An AppInfo JSON; the device id is a GUID kept in persistent data.</summary>
        private static string DeviceInfo()
        {
            string folder = Application.persistentDataPath;
            string path = Path.Combine(folder, DeviceIdFile);
            string deviceId = File.Exists(path) ? File.ReadAllText(path).Trim() : null;
            if (string.IsNullOrEmpty(deviceId))
            {
                deviceId = Guid.NewGuid().ToString();
            }
            Directory.CreateDirectory(folder);
            File.WriteAllText(path, deviceId);
            JObject info = new JObject
            {
                { "gameId", "90000" },
                { "appChannel", "200001" },
                { "deviceId", deviceId },
                { "appVersion", "1.0.0" },
                { "country", "CN" },
                { "appid", "YOUR_WECHAT_APP_ID" },
                { "ip", "127.0.0.1" },
                { "model", "Stand-in Android device" },
                { "city", "" }
            };
            return info.ToString(Formatting.None);
        }
    }
}
