using System.Collections.Generic;
using FairyGUI;
using UnityEngine;

/// <summary>
/// Makes the scratch objects of the home screen's cards. No scene holds it: _instance creates it
/// when it is first needed, kept across scene loads. Each card's object holds a "Camera" child
/// with the Camera and the card's ScractchMask, the brush stamp, the stamps' parent, the cover
/// ("help") and the prize art ("di"); it is shown in the card's graph through a GoWrapper.
/// </summary>
public class Scratch : MonoBehaviour
{
    private static Scratch s_instance;

    /// <summary>
    /// Digit sprites 0 to 9, then the ten-thousand unit at 10; art, so blank until assigned.
    /// </summary>
    public Sprite[] shuzi = new Sprite[11];
    /// <summary>
    /// Winning digits 0 to 9.
    /// </summary>
    public Sprite[] shuziYing = new Sprite[10];
    /// <summary>
    /// Plain digits 0 to 9.
    /// </summary>
    public Sprite[] shuziLoss = new Sprite[10];
    /// <summary>
    /// Brush stamps not in use, shared by every card.
    /// </summary>
    public List<GameObject> brushesPool = new List<GameObject>();

    public static Scratch _instance
    {
        get
        {
            if (s_instance == null)
            {
                GameObject go = new GameObject("Scratch");
                DontDestroyOnLoad(go);
                s_instance = go.AddComponent<Scratch>();
            }
            return s_instance;
        }
    }

    void Awake()
    {
        if (s_instance == null)
        {
            s_instance = this;
        }
    }

    void OnDestroy()
    {
        if (s_instance == this)
        {
            s_instance = null;
        }
    }

    /// <summary>
    /// Makes a card's scratch object, shows it in graph and sets it up for the card; returns it
    /// (HomeLayer keeps it in the button's data).
    /// </summary>
    public GameObject show(string zhuti, GGraph graph, CardInfoData info, GComponent gcom)
    {
        GameObject root = new GameObject("scratch_" + zhuti);
        root.transform.parent = transform;

        GameObject cameraObject = NewChild(root, "Camera");
        Camera camera = cameraObject.AddComponent<Camera>();

        GameObject brush = NewChild(root, "brush");
        brush.AddComponent<SpriteRenderer>();
        // The template stays hidden; ScractchMask stamps copies of it.
        brush.SetActive(false);

        GameObject brushParent = NewChild(root, "brushes");

        GameObject help = NewChild(root, "help");
        help.AddComponent<SpriteRenderer>();

        GameObject di = NewChild(root, "di");
        foreach (string art in new string[] { "shu", "zhu", "gaoji", "zhongji" })
        {
            NewChild(di, art).SetActive(false);
        }

        ScractchMask mask = cameraObject.AddComponent<ScractchMask>();
        mask.cameraMain = camera;
        mask.brush = brush;
        mask.brushParent = brushParent.transform;
        mask.help = help;
        mask.di = di;

        graph.SetNativeObject(new GoWrapper(root));
        CreateSprite(root, graph, zhuti, info, gcom);
        return root;
    }

    /// <summary>
    /// Sets an existing scratch object up for a card again (another theme or card in the same
    /// place), at the graph's size.
    /// </summary>
    public void CreateSprite(GameObject go, GGraph graph, string zhuti, CardInfoData info, GComponent gcom)
    {
        ScractchMask mask = go.transform.Find("Camera").GetComponent<ScractchMask>();
        int width = System.Math.Max(1, (int)graph.width);
        int height = System.Math.Max(1, (int)graph.height);
        mask.Init(width, height, zhuti, info, gcom);
    }

    /// <summary>
    /// On leaving the home screen: the spare brush stamps are destroyed. The cards' scratch objects
    /// stay, since HomeLayer keeps them in its buttons and does not make them again when shown.
    /// </summary>
    public void Clear()
    {
        foreach (GameObject brush in brushesPool)
        {
            if (brush != null)
            {
                Destroy(brush);
            }
        }
        brushesPool.Clear();
    }

    private static GameObject NewChild(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }
}
