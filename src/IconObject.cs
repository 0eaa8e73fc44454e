/*
 * Represents one icon request. Urls starting with "http" are fetched through HttpManager; anything
 * else is loaded from an asset bundle chosen by the file name. Bundle loads are polled through
 * Update from IconManager. When a load is done, a texture already cached for the url is reused;
 * otherwise the loaded Texture2D is wrapped and added to the cache. Either path ends in onSuccess
 * or onFail, and Dispose returns the texture reference to IconManager.
 */
using System.Collections.Generic;
using UnityEngine;
using FairyGUI;
using GALMELIA;
using System.IO;

public class IconObject
{
    /// <summary>
    /// icon url
    /// </summary>
    public string IconUrl { get; protected set; }
    /// <summary>
    /// 成功
    /// </summary>
    public LoadCompleteCallback onSuccess;
    /// <summary>
    /// 失败
    /// </summary>
    public LoadErrorCallback onFail;

    private string assetName;

    private string assetBundlePath;

    private int assetType;

    public NTexture nTexture { get; protected set; }

    AssetBundleLoadAssetOperation assetLoadOperation;

    public IconObject(string url)
    {
        IconUrl = url;

        if (!LoadExtensionByWWW())
        {
            assetName = Path.GetFileNameWithoutExtension(url);

            string[] contents = assetName.Split('_');
            // A name without '_' uses its own bundle, so "hero" loads asset "hero" from
            // "ui/tex_hero.bundle". Otherwise the prefix picks the bundle, so "item_sword_1" loads
            // "sword_1" from "ui/item.bundle".
            if (contents.Length < 2)
            {
                assetBundlePath = string.Format("ui/tex_{0}.bundle", assetName).ToLower();
                assetLoadOperation = AssetLoadManager.LoadAssetAsync(assetBundlePath, assetName, typeof(Texture2D));
            }
            else
            {
                assetBundlePath = string.Format("ui/{0}.bundle", contents[0]).ToLower();
                assetLoadOperation = AssetLoadManager.LoadAssetAsync(assetBundlePath, assetName.Remove(0, contents[0].Length + 1), typeof(Texture2D));
            }
        }
    }

    public void Dispose()
    {
        // Gives back a reference only when a texture was obtained.
        if (nTexture != null)
        {
            IconManager.DisposeNTexture(this);
        }
    }

    public void UnloadAsset()
    {
        // Bundle textures are released by unloading their load operation; http textures have no
        // operation, so the NTexture is unloaded directly.
        if (assetLoadOperation != null)
        {
            assetLoadOperation.Unload();
            assetLoadOperation = null;
        }
        else if (nTexture != null)
        {
            nTexture.Unload();
        }
    }

    public void Update()
    {
        if (nTexture == null)
        {
            CheckLoading();
            return;
        }
    }

    private void CheckLoading()
    {
        if (assetLoadOperation != null && assetLoadOperation.IsDone())
        {
            // The url cache is checked first, so icons for the same asset share one NTexture.
            nTexture = IconManager.GetNTexture(IconUrl);
            if (nTexture == null)
            {
                Texture2D texturesObj = assetLoadOperation.GetAsset<Texture2D>();
                if (texturesObj == null)
                {
                    if (onFail != null)
                    {
                        onFail(string.Format("load assetBundlePath : {0}", assetBundlePath));
                    }
                    // Dropping the operation means later Update calls find nothing to poll, so
                    // onFail is not repeated.
                    assetLoadOperation.Unload();
                    assetLoadOperation = null;
                    return;
                }
                nTexture = new NTexture(texturesObj);
                IconManager.PutNTexture(this);
            }
            if (onSuccess != null)
            {
                onSuccess(nTexture);
            }
        }
    }

    private bool LoadExtensionByWWW()
    {
        if (!IconUrl.StartsWith("http"))
        {
            return false;
        }
        // Path "" skips the disk cache. This overload runs the callback on success and on failure
        // alike, hence the error check.
        MonoBehaviourSingleton<HttpManager>.Instance.GetNTextureFormUrl(this.IconUrl, "", delegate (WWW www)
        {
            if (!string.IsNullOrEmpty(www.error))
            {
                if (onFail != null)
                {
                    onFail(www.error);
                }
            }
            else
            {
                nTexture = new NTexture(www.texture);
                IconManager.PutNTexture(this);
                if (onSuccess != null)
                {
                    onSuccess(nTexture);
                }
            }
        });
        return true;
    }
}
