using System;
using System.Text;
using Newtonsoft.Json;

/// <summary>
/// Encodes the query objects sent as "sign", "query", "encryptData" and "param". The sources hold
/// no cipher and no key, so this is an encoding only: the object's JSON, Base64 of its UTF-8.
/// </summary>
public static class EncyrptUtils
{
    public static string encodeQuery(object query)
    {
        string json = JsonConvert.SerializeObject(query);
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
    }
}
