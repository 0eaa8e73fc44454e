using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lazily created singleton over one static dictionary, so every instance shares the same entries.
/// </summary>
public class CacheManager{
    private static CacheManager _Instance;
    private static Dictionary<string,object> List = new Dictionary<string, object>();

    /// <summary>
    /// 是否包含指定的Key项
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public bool ContainsKey(string key){
        return List.ContainsKey(key);
    }
    /// <summary>
    /// 是否包含指定的值项
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="value"></param>
    /// <returns></returns>
    public bool ContainsValue<T>(T value){
        return List.ContainsValue(value);
    }
    /// <summary>
    /// 添加指定键值对
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public void Add<T>(string key,T value){
        // The first value for a key wins. A later Add with the same key is ignored rather than
        // replacing the value or throwing.
        if(!List.ContainsKey(key)){
            List.Add(key,value);
        }
    }
    /// <summary>
    /// 获取指定键的值
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="key"></param>
    /// <returns></returns>
    /// <exception cref="System.NullReferenceException"></exception>
    public T Get<T>(string key){
        if (List.ContainsKey(key))
        {
            // Throws InvalidCastException if the stored value is not a T. A stored null comes back
            // as null for reference types.
            return (T)List[key];
        }
        // A missing key throws instead of returning default, so callers check ContainsKey first.
        throw new System.NullReferenceException("未找到指定Key的值");
    }
    /// <summary>
    /// 移除指定的键值对
    /// </summary>
    /// <param name="key"></param>
    public void Remove(string key){
        List.Remove(key);
    }
    /// <summary>
    /// 清空缓存
    /// </summary>
    public void Clear(){
        if(List.Count > 0){
            List.Clear();
        }
    }
    public int Count{
        get{return List.Count;}
    }
    public static CacheManager Instance
    {
        get
        {
            if (_Instance == null)
            {
                _Instance = new CacheManager();
            }
            return _Instance;
        }
    }
}
