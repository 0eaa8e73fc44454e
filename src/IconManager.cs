/*
 * Keeps the list of icon requests and a url-keyed cache of shared textures with reference counts.
 * Update on this MonoBehaviour drives each IconObject every frame so asset-bundle loads can
 * finish. IconObject puts new textures into the cache, and DisposeNTexture unloads one when its
 * count reaches zero. InitManager registers IconGLoader as FairyGUI's loader type.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FairyGUI;
using GALMELIA;

public class IconManager: ManagerTemplateBase<IconManager>
{
    protected override void InitManager()
    {
        UIObjectFactory.SetLoaderExtension(typeof(IconGLoader));
    }

    /// <summary>
    /// IconObjects stay here until DisposeIcon and keep receiving Update calls, which do nothing
    /// once their texture is set.
    /// </summary>
    static LinkedList<IconObject> actives = new LinkedList<IconObject>();
    static Hashtable container = new Hashtable();
    
    public static IconObject LoadIcon(string url, LoadCompleteCallback onSuccess, LoadErrorCallback onFail)
    {
        IconObject iconObject = new IconObject(url);
        iconObject.onSuccess = onSuccess;
        iconObject.onFail = onFail;

        actives.AddLast(iconObject);

        return iconObject;
    }

    public static void DisposeIcon(IconObject iconObject)
    {
        if (iconObject == null)
        {
            return;
        }

        if (actives != null && actives.Contains(iconObject))
        {
            actives.Remove(iconObject);
        }

        if (iconObject != null)
        {
            iconObject.Dispose();
        }
    }

    private void Update()
    {
        if (actives.Count == 0)
        {
            return;
        }

        LinkedListNode<IconObject> current = actives.First;
        int count = actives.Count;
        for (int i = 0; i < count; i++)
        {
            // Next is read before calling Update, so the walk carries on even if Update's
            // callbacks remove the current node.
            LinkedListNode<IconObject> next = current.Next;
            current.Value.Update();
            current = next;
        }
    }

    public static NTexture GetNTexture(string url)
    {
        if (container.ContainsKey(url))
        {
            NTexture nTexture = (NTexture)container[url];
            // Each hit adds one reference that the caller's IconObject gives back through
            // DisposeNTexture; a texture put by one icon and fetched by a second has had two
            // references added.
            nTexture.refCount++;
            return nTexture;
        }
        return null;
    }

    public static void PutNTexture(IconObject iconObject)
    {
        // Overwrites any entry already stored for the url.
        iconObject.nTexture.refCount += 1;
        container[iconObject.IconUrl] = iconObject.nTexture;
    }

    public static void DisposeNTexture(IconObject iconObject)
    {
        iconObject.nTexture.refCount -= 1;
        if (iconObject.nTexture.refCount == 0)
        {
            container.Remove(iconObject.IconUrl);
            iconObject.UnloadAsset();
        }
    }
}

class LoadItem
{
    public LoadCompleteCallback onSuccess;
    public LoadErrorCallback onFail;
    public string url = "";
}
