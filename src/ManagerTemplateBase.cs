using UnityEngine;

/// <summary>
/// ManagerBase扩展
/// </summary>
/// <typeparam name="T"></typeparam>
/// MonoBehaviourSingleton是继承MonoBehaviour的单例
public abstract class ManagerTemplateBase<T> : MonoBehaviourSingleton<T> where T : MonoBehaviourSingleton<T>
{
    /// <summary>
    /// 总入口，这里不能再改成什么子类可以扩展的虚函数！！
    /// </summary>
    protected sealed override void OnCreateInstance()
    {
        // Sealed, so subclasses must put their setup in InitManager, which runs when the singleton
        // instance is created.
        InitManager();
    }

    /// <summary>
    /// 初始化管理器
    /// 手机客户端上的所有的管理器都需要重写这个方法
    /// </summary>
    protected abstract void InitManager();
}
