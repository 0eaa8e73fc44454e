using FairyGUI;
using UnityEngine;

/// <summary>
/// FairyGUI creates this class for every loader once IconManager registers it. External urls then
/// go through IconManager's shared, reference-counted textures.
/// </summary>
public class IconGLoader : GLoader
{
    public IconObject iconObject { get; private set; }
    public IconGLoader() { }

    protected override void LoadExternal()
    {
        iconObject = IconManager.LoadIcon(url, OnLoadSuccess, OnLoadFail);
    }

    protected override void FreeExternal(FairyGUI.NTexture texture)
    {
        DisposeIcon();
    }

    public void DisposeIcon()
    {
        IconManager.DisposeIcon(iconObject);
    }

    private void OnLoadSuccess(NTexture texture)
    {
        // If url was cleared while loading, the result is ignored.
        if (string.IsNullOrEmpty(url))
        {
            return;
        }
        // If the loader was removed from the UI before loading finished, the reference is released
        // instead of shown.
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
