/*
 * A FairyGUI loader subclass that gets external textures from IconManager instead of FairyGUI's
 * own loading, and gives them back when FairyGUI frees the texture. It keeps the latest IconObject
 * so that a late result for an earlier url can be recognized and released.
 */
using FairyGUI;
using UnityEngine;

public class IconGLoader : GLoader
{
    public IconObject iconObject { get; private set; }
    public IconGLoader() { }

    protected override void LoadExternal()
    {
        IconObject icon = null;
        // icon is declared first so the lambda captures the very request object it belongs to.
        icon = iconObject = IconManager.LoadIcon(url, texture => OnLoadSuccess(icon, texture), OnLoadFail);
    }

    protected override void FreeExternal(NTexture texture)
    {
        DisposeIcon();
    }

    public void DisposeIcon()
    {
        IconManager.DisposeIcon(iconObject);
    }

    private void OnLoadSuccess(IconObject icon, NTexture texture)
    {
        // If url was cleared or changed while loading, the result is released instead of shown.
        if (string.IsNullOrEmpty(url) || icon != iconObject)
        {
            IconManager.DisposeIcon(icon);
            return;
        }
        if (parent == null)
        {
            DisposeIcon();
            return;
        }
        onExternalLoadSuccess(texture);
    }
    private void OnLoadFail(string error)
    {
        onExternalLoadFailed();
    }
}
