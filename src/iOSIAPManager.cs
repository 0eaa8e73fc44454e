/*
 * Registers an iOS purchase manager singleton whose initialization does nothing.
 */
using UnityEngine;

/// <summary>
/// iOS内购Object-C模块
/// </summary>
internal class IOSIAPManager : ManagerTemplateBase<IOSIAPManager>
{
    protected override void InitManager()
    {

    }
}
