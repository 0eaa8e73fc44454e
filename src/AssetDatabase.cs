/*
 * Data types for asset-bundle loading: a pending load with its dependency names and create
 * request, a loaded bundle, an operation that hands back an object it already holds, and a
 * ScriptableObject that stores an array of asset strings.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class AssetBundleLoadTask
{
    public string assetBundleName;
    public string[] dependencies;
    public AssetBundleCreateRequest request;
    public int referencedCount;

    /// <summary>
    /// The reference count starts at 1 when the task is constructed.
    /// </summary>
    public AssetBundleLoadTask(string assetBundleName, string[] dependencies)
    {
        this.assetBundleName = assetBundleName;
        this.dependencies = dependencies;
        this.referencedCount = 1;
    }
}

public class LoadedAssetBundle
{
    public AssetBundle assetBundle;
    public int referencedCount;

    public LoadedAssetBundle(AssetBundle assetBundle)
    {
        this.assetBundle = assetBundle;
        this.referencedCount = 1;
    }
}

public class AssetBundleLoadAssetSimulationOperation : AssetBundleLoadAssetOperation
{
    private Object simulatedObject;

    public AssetBundleLoadAssetSimulationOperation(Object simulatedObject)
    {
        this.simulatedObject = simulatedObject;
    }

    /// <summary>
    /// The 'as' cast returns null rather than throwing when the stored object is not a T.
    /// </summary>
    public override T GetAsset<T>()
    {
        return this.simulatedObject as T;
    }

    /// <summary>
    /// This returns false because the object is supplied in the constructor and there is nothing
    /// left to advance; IsDone likewise always reports true.
    /// </summary>
    public override bool Update()
    {
        return false;
    }

    public override bool IsDone()
    {
        return true;
    }

    public override void Unload()
    {
    }

    public override void UnLoadFalse()
    {
    }
}

public class RecordAssetData : ScriptableObject
{
    public string[] assets;
    public int assetsLength;
}
