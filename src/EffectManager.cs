using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Effect prefabs already loaded, by bundle path (read by EffectObject).
/// </summary>
public static class EffectManager
{
    public static Dictionary<string, GameObject> resourceprefeb = new Dictionary<string, GameObject>();
}

/// <summary>
/// Quality an effect runs at (EffectObject).
/// </summary>
public enum EffectRuntimeQuality
{
    Low,
    Medium,
    High,
}

public static class TransformMisc
{
    /// <summary>
    /// Resets local position, rotation and scale.
    /// </summary>
    public static void ResetPRS(Transform transform)
    {
        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = Vector3.zero;
        transform.localScale = Vector3.one;
    }
}

/// <summary>
/// A networked object whose property changes JYObjectPropChangeCallback reports.
/// </summary>
public class JYObject
{
}
