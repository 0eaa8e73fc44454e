/*
 * Runs a scratch card. Brush objects are stamped along the pointer path, or along a preset zigzag
 * in auto mode, and are rendered into the render texture that the help sprite's material uses as
 * its mask. Init must run first, because it sizes the camera, the render texture and the readback
 * texture that Begin, Auto and the erase check rely on. Each frame GetInput stamps brushes taken
 * from the shared pool in Scratch, and after the camera renders they are deactivated and put back.
 * Releasing the pointer raises EVENT_GUAKA_FINISH when more than 70% of the mask pixels have
 * alpha, and the auto path raises it when it reaches its end.
 */
using DG.Tweening;
using FairyGUI;
using System.Collections.Generic;
using System.Security.Policy;
using UnityEngine;
using UnityEngine.UI;

class ScractchMask : MonoBehaviour
{
    /// <summary>
    /// Prefab that is cloned only when the shared brush pool is empty.
    /// </summary>
    public GameObject brush;
    bool startDraw;
    /// <summary>
    /// Set on the first held frame, which only records lastPos; no stroke is drawn before that.
    /// </summary>
    bool twoPoints;
    /// <summary>
    /// The two most recent stroke points; penultPos becomes the control point for the next curve.
    /// </summary>
    Vector2 lastPos;
    Vector2 penultPos;
    public Camera cameraMain;
    public Transform brushParent;
    public GameObject help;
    public GameObject di;
    /// <summary>
    /// Sets both the spacing between stamps along a stroke and the scale of each brush. Auto and
    /// the end of an auto run overwrite it.
    /// </summary>
    public float radius = 0.8f;
    /// <summary>
    /// Brushes stamped since the last render; OnPostRender returns them to the pool.
    /// </summary>
    List<GameObject> activeBrushes = new List<GameObject>();
    RenderTexture rt;
    /// <summary>
    /// CPU copy of rt, used only to count revealed pixels.
    /// </summary>
    Texture2D tex;
    public CardInfoData ninfo;
    public string szhuti;
    bool havebrush;
    bool auto;
    public GComponent gcom;
    void Start()
    {
        
    }
    /// <summary>
    /// Zigzag waypoints for the auto scratch, filled by SetMatrix. The zhu theme uses the six-point
    /// set and every other theme uses the eight-point set.
    /// </summary>
    Vector2[] shuliner = new Vector2[8];
    Vector2[] zhuliner = new Vector2[6];
    void SetMatrix(Vector2 screenPos, float height)
    {
        // x scales the fixed horizontal fractions by Screen.width squared over 720, so on a
        // 720-wide screen x is 720 and the first point sits at 122.4. The points alternate between
        // screenPos.y plus height and minus height, which gives the zigzag.
        float x = Screen.width / 720f * Screen.width;
        float h1 = screenPos.y + height;
        float h2 = screenPos.y - height;
        shuliner[0] = new Vector2(0.17f * x, h1);
        shuliner[1] = new Vector2(0.27f * x, h2);
        shuliner[2] = new Vector2(0.37f * x, h1);
        shuliner[3] = new Vector2(0.47f * x, h2);
        shuliner[4] = new Vector2(0.57f * x, h1);
        shuliner[5] = new Vector2(0.67f * x, h2);
        shuliner[6] = new Vector2(0.75f * x, h1);
        shuliner[7] = new Vector2(0.82f * x, h2);

        zhuliner[0] = new Vector2(0.17f * x, h1);
        zhuliner[1] = new Vector2(0.27f * x, h2);
        zhuliner[2] = new Vector2(0.35f * x, h1);
        zhuliner[3] = new Vector2(0.48f * x, h2);
        zhuliner[4] = new Vector2(0.55f * x, h1);
        zhuliner[5] = new Vector2(0.68f * x, h2);
    }
    void Update()
    {
        GetInput();
    }
    void SetSprite()
    {
        // Loads the theme's help sprite from that theme's brush bundle; Init calls this after
        // SetTexture.
        Sprite helpSprite = AssetLoadManager.LoadAsset(string.Format("brush/{0}.bundle", szhuti), "help", typeof(Sprite)) as Sprite;
        help.GetComponent<SpriteRenderer>().sprite = helpSprite;
    }
    /// <summary>
    /// Shows only the child of di that matches the theme, then fills icons and prize digits from
    /// ninfo by cardType; a theme code outside the switch leaves theme null.
    /// </summary>
    void SetGameObjectSprite()
    {
        // Every theme panel is hidden first, so only the chosen one ends up visible.
        for(int i =0;i< di.transform.childCount; i++)
        {
            di.transform.GetChild(i).gameObject.SetActive(false);
        }
        Debug.Log("set1" + szhuti);
        Transform theme = null;
        switch (szhuti)
        {
            case "shu":
                theme = di.transform.Find("shu");
                break;
            case "zhu":
                theme = di.transform.Find("zhu");
                break;
            case "shizi":
            case "quantou":
                theme = di.transform.Find("gaoji");
                break;
            case "huangguan":
            case "haidao":
                theme = di.transform.Find("zhongji");
                break;
        }
        theme.gameObject.SetActive(true);
        Debug.Log("set2" + szhuti);
        string url = string.Format("brush/{0}.bundle", szhuti);
        Sprite[] icons = null;
        if (ninfo.cardType == 1)
        {
            var one = ninfo.details[0];
            // Each icon tag is split on '#' and its second field is the sprite name. Names whose
            // number is above 10000 load from the jq bundle, and the rest load from the theme
            // bundle.
            var tags = one.showIcons.Split(';')[0].Split(',');
            icons = new Sprite[tags.Length];
            for (int i = 0; i < tags.Length; i++)
            {
                var tag = tags[i].Split('#');
                if (GameConvert.IntConvert(tag[1]) > 10000)
                {
                    icons[i] = AssetLoadManager.LoadAsset("brush/jq.bundle", tag[1], typeof(Sprite)) as Sprite;
                }
                else
                {
                    icons[i] = AssetLoadManager.LoadAsset(url, tag[1], typeof(Sprite)) as Sprite;
                }
            }
            // Child 8 of the theme holds the digit slots. Each slot is hidden before the award
            // digits are shown, so digits from an earlier card do not remain.
            var digits = theme.GetChild(8);
            for (int j = 0; j < digits.childCount; j++)
            {
                digits.GetChild(j).gameObject.SetActive(false);
            }
            Debug.Log("set11" + szhuti);
            // Amounts from 10000 up are shown in units of ten thousand, so 50000 shows the digit 5
            // followed by the unit sprite.
            var awardNum = one.themeAwardNum >= 10000 ? one.themeAwardNum / 10000 : one.themeAwardNum;
            string str = awardNum.ToString();
            for (int i = 0; i < str.Length; i++)
            {
                int jishus = System.Convert.ToInt32(str.Substring(i, 1));
                digits.GetChild(i).gameObject.SetActive(true);
                digits.GetChild(i).GetComponent<SpriteRenderer>().sprite = Scratch._instance.shuzi[jishus];
            }
            Debug.Log("set8" + szhuti);
            if (one.themeAwardNum >= 10000)
            {
                // The unit sprite (shuzi[10]) takes the slot after the last digit.
                digits.GetChild(str.Length).gameObject.SetActive(true);
                digits.GetChild(str.Length).GetComponent<SpriteRenderer>().sprite = Scratch._instance.shuzi[10];
            }
            // The loaded icons fill the theme's children in order, starting at child 0.
            for (int i = 0; i < icons.Length; i++)
            {
                theme.GetChild(i).GetComponent<SpriteRenderer>().sprite = icons[i];
            }
        }
        else if (ninfo.cardType == 2)
        {
            Debug.Log("set22" + szhuti);
            var details = ninfo.details;
            // The nine icon slots hold three per detail at index j*3+i.
            icons = new Sprite[9];
            var content = theme.Find("right");
            for (int j = 0; j < details.Count; j++)
            {
                var tag = details[j].showIcons.Split(',');
                for (int i = 0; i < tag.Length; i++)
                {
                    if (GameConvert.IntConvert(tag[i].Split('#')[1]) > 10000)
                    {
                        icons[j * 3 + i] = AssetLoadManager.LoadAsset("brush/jq.bundle", tag[i].Split('#')[1], typeof(Sprite)) as Sprite;
                    }
                    else
                    {
                        icons[j * 3 + i] = AssetLoadManager.LoadAsset(url, tag[i].Split('#')[1], typeof(Sprite)) as Sprite;
                    }
                }
                var digits = content.GetChild(j);
                // Award type 16 shows the gold background and any other type shows the quan one;
                // both come from the shu bundle.
                var urlname = details[j].themeAwardType == 16 ? "gold" : "quan";
                digits.GetComponent<SpriteRenderer>().sprite = AssetLoadManager.LoadAsset("brush/shu.bundle", urlname, typeof(Sprite)) as Sprite;
                for (int m = 0; m < digits.childCount; m++)
                {
                    digits.GetChild(m).gameObject.SetActive(false);
                }
                Debug.Log("set77" + szhuti);
                var awardNum = details[j].themeAwardNum >= 10000 ? details[j].themeAwardNum / 10000 : details[j].themeAwardNum;
                string str = awardNum.ToString();
                for (int i = 0; i < str.Length; i++)
                {
                    int jishus = System.Convert.ToInt32(str.Substring(i, 1));
                    digits.GetChild(i).gameObject.SetActive(true);
                    digits.GetChild(i).GetComponent<SpriteRenderer>().sprite = Scratch._instance.shuzi[jishus];
                }
                Debug.Log("set9" + szhuti);
                if (details[j].themeAwardNum >= 10000)
                {
                    digits.GetChild(str.Length).gameObject.SetActive(true);
                    digits.GetChild(str.Length).GetComponent<SpriteRenderer>().sprite = Scratch._instance.shuzi[10];
                }
                Debug.Log("set66" + szhuti);
            }
            for (int i = 0; i < icons.Length; i++)
            {
                theme.GetChild(i).GetComponent<SpriteRenderer>().sprite = icons[i];
            }
        }
        else
        {
            Debug.Log("set33" + szhuti);
            var details = ninfo.details;
            // Red digit sprites are used only for the first number of a detail whose awardSource
            // is 31 or 32. Every other number uses the loss set.
            var yingshuzi = Scratch._instance.shuziYing;
            var shuzi = Scratch._instance.shuziLoss;
            for (int j = 0; j < details.Count; j++)
            {
                var tag = details[j].showIcons.Split(';')[0].Split(',');
                for (int i = 0; i < tag.Length; i++)
                {
                    int num = GameConvert.IntConvert(tag[i]);
                    bool hongse = details[j].awardSource == 31 || details[j].awardSource == 32;
                    // Each number is shown as two sprites: the tens digit on the slot at j*2+i and
                    // the ones digit on that slot's first child, so 37 shows 3 then 7.
                    theme.GetChild(j * 2 + i).GetComponent<SpriteRenderer>().sprite = hongse && i == 0? yingshuzi[num / 10] : shuzi[num / 10];
                    theme.GetChild(j * 2 + i).GetChild(0).GetComponent<SpriteRenderer>().sprite = hongse && i == 0 ? yingshuzi[num % 10] : shuzi[num % 10];
                }
                Debug.Log("set10" + szhuti);
                // The icon id comes from the second ';' segment, after its '#'. Icons sit at child
                // 6+j and award panels at child 9+j.
                var iconId = details[j].showIcons.Split(';')[1].Split('#')[1];
                if (GameConvert.IntConvert(iconId) > 10000)
                {
                    theme.GetChild(6 + j).GetComponent<SpriteRenderer>().sprite = AssetLoadManager.LoadAsset("brush/jq.bundle", iconId, typeof(Sprite)) as Sprite;
                }
                else
                {
                    theme.GetChild(6 + j).GetComponent<SpriteRenderer>().sprite = AssetLoadManager.LoadAsset(url, iconId, typeof(Sprite)) as Sprite;
                }
                var digits = theme.GetChild(9 + j);
                var urlname = details[j].themeAwardType == 16 ? "gold" : "quan";
                digits.GetComponent<SpriteRenderer>().sprite = AssetLoadManager.LoadAsset("brush/shu.bundle", urlname, typeof(Sprite)) as Sprite;
                for (int m =0; m< digits.childCount; m++)
                {
                    digits.GetChild(m).gameObject.SetActive(false);
                }
                Debug.Log("set44" + szhuti);
                var awardNum = details[j].themeAwardNum >= 10000 ? details[j].themeAwardNum / 10000 : details[j].themeAwardNum;
                string str = awardNum.ToString();
                for (int i = 0; i < str.Length; i++)
                {
                    int jishus = System.Convert.ToInt32(str.Substring(i, 1));
                    digits.GetChild(i).gameObject.SetActive(true);
                    digits.GetChild(i).GetComponent<SpriteRenderer>().sprite = Scratch._instance.shuzi[jishus];
                }
                Debug.Log("set55" + szhuti);
                if (details[j].themeAwardNum >= 10000)
                {
                    digits.GetChild(str.Length).gameObject.SetActive(true);
                    digits.GetChild(str.Length).GetComponent<SpriteRenderer>().sprite = Scratch._instance.shuzi[10];
                }
            }
        }

    }
    public void Init(int width, int height, string zhuti, CardInfoData info, GComponent gc)
    {
        ninfo = info;
        szhuti = zhuti;
        havebrush = false;
        this.gcom = gc;
        // Fits the card height, in scaled screen pixels, to the orthographic view. With
        // Screen.height 1280, height 256 and scale factor 1, the ratio is 5 and the size becomes
        // 1.
        cameraMain.orthographicSize = 5.0f / (Screen.height / (height * UIContentScaler.scaleFactor));
        SetTexture(width, height);
        SetSprite();

    }
    public void Begin()
    {
        // A running auto scratch blocks manual drawing. penultPos starts at the press point, so
        // the first curve has a control point.
        if (auto) return;
        startDraw = true;
        penultPos = Input.mousePosition;
    }
    void OnEnable()
    {

    }
    public void UpdateHelp()
    {
        // Resets auto progress and shows the cover again. Releasing rt drops its GPU contents, so
        // the earlier scratch marks do not carry over.
        count = 0;
        auto = false;
        help.SetActive(true);
        if (null != rt)
        {
            rt.Release();
        }
    }
    public void SetTexture(int width, int height)
    {
        Sprite helpSprite = AssetLoadManager.LoadAsset(string.Format("brush/{0}.bundle", szhuti), "help", typeof(Sprite)) as Sprite;
        // The render texture is rebuilt when either side changes size.
        if (rt == null || width != rt.width || height != rt.height)
        {
            if (rt != null)
            {
                rt.Release();
                // The texture came from GetTemporary, so it goes back to the temporary pool before
                // a new one is taken.
                RenderTexture.ReleaseTemporary(rt);
            }
            rt = RenderTexture.GetTemporary(width, height);
            cameraMain.targetTexture = rt;
        }
        //设置渲染清理
        rt.Release();
        if (null == tex)
        {
            // RGBA32 readback buffer the same size as rt, so ReadPixels in RefreshErasePercent
            // covers it exactly.
            tex = new Texture2D(width, height, TextureFormat.RGBA32, false);
        }
        else
        {
            tex.Resize(width, height);
        }
        // _Mask gets the scratched render texture and _MaskTex gets the theme's help texture.
        help.GetComponent<SpriteRenderer>().material.SetTexture("_Mask", rt);
        help.GetComponent<SpriteRenderer>().material.SetTexture("_MaskTex", helpSprite.texture);
    }
    /// <summary>
    /// Index of the current waypoint in curVec during an auto run.
    /// </summary>
    int count;
    Vector2 start, end;
    float time;
    Vector2[] curVec;
    void GetInput()
    {
        if (auto)
        {
            // Each waypoint segment lasts 0.2 seconds. Vector2.Lerp clamps t, so once t passes 1,
            // curPos is the old segment's end; it is kept as lastPos before the next pair starts.
            var t = (Time.time - time) / 0.2f;
            Vector2 curPos = Vector2.Lerp(start, end, t);
            if (t > 1)
            {
                time = Time.time;
                count++;
                start = curVec[count];
                end = curVec[count + 1];
                penultPos = start;
                lastPos = curPos;
                // The run ends when count reaches the second-to-last waypoint; for the eight shu
                // points that happens when advancing to index 6. Auto then turns off, radius drops
                // to 0.5, and the finish event is raised without an erase check.
                if (count + 2 == curVec.Length)
                {
                    count = 0;
                    radius = 0.5f;
                    auto = false;
                    help.SetActive(false);
                    GameEventManager.RaiseEvent(GameEventTypes.EVENT_GUAKA_FINISH, this);
                }
            }
            // Stamps are spaced about radius apart from start. At least one segment is kept so
            // Liner never divides by zero or sizes an array below zero.
            int segments = (int)(Vector2.Distance(start, curPos) / radius);
            segments = segments < 1 ? 1 : segments;
            Vector2[] bizierpoints = Liner(penultPos, lastPos, curPos, segments);
            for (int i = 0; i < bizierpoints.Length; i++)
            {
                InstanceBrush(VectorTransfer(bizierpoints[i]));
            }
            lastPos = curPos;
            // The second-to-last stamp becomes the next control point; with a single segment that
            // is lastPos itself.
            penultPos = bizierpoints[bizierpoints.Length - 2];
            return;
        }
        if (!startDraw)
        {
            return;
        }

        if (Input.GetMouseButton(0))//左键按住
        {
            // Later frames draw only after the pointer has moved more than half a pixel from
            // lastPos.
            if (twoPoints && Vector2.Distance(Input.mousePosition, lastPos) > 0.5f)
            {
                Vector2 clickPos = Input.mousePosition;
                int segments = (int)(Vector2.Distance(lastPos, clickPos) / radius);
                segments = segments < 1 ? 1 : segments;
                Vector2[] bizierpoints = Beizier(penultPos, lastPos, clickPos, segments);
                for (int i = 0; i < bizierpoints.Length; i++)
                {
                    InstanceBrush(VectorTransfer(bizierpoints[i]));
                }
                lastPos = clickPos;
                penultPos = bizierpoints[bizierpoints.Length - 2];
            }
            else
            {
                twoPoints = true;
                lastPos = Input.mousePosition;
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            // Releasing ends the stroke, clears the two-point state for the next press, and checks
            // how much is revealed.
            startDraw = false;
            twoPoints = false;
            RefreshErasePercent();
        }
    }
    public void Auto(GObject gobj)
    {
        if (startDraw) return;
        // FairyGUI global coordinates count y from the top, so y is flipped into Unity screen
        // space. tex.height, in pixels, is then used as the zigzag's vertical swing.
        Vector2 screenPos = gobj.LocalToGlobal(Vector2.zero);
        screenPos.y = Screen.height - screenPos.y;
        SetMatrix(screenPos, tex.height);
        auto = true;
        time = Time.time;
        // The zhu theme gets smaller stamps and its own shorter path.
        if (szhuti != "zhu")
        {
            radius = 0.8f;
            curVec = shuliner;
        }
        else
        {
            radius = 0.6f;
            curVec = zhuliner;
        }
        
        start = curVec[0];
        end = curVec[1];
        penultPos = start;
        lastPos = start;
    }
    void RefreshErasePercent()
    {
        auto = false;
        // ReadPixels reads from the active render texture, so rt is made active for the copy and
        // the previous target is restored afterwards.
        RenderTexture curRt = RenderTexture.active;
        RenderTexture.active = rt;
        tex.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
        tex.Apply();
        RenderTexture.active = curRt;
        Color[] pix = tex.GetPixels();
        int length = pix.Length;
        int cleanNum = 0;
        for (int i = 0; i < length; i++)
        {
            // A pixel with any alpha counts as revealed. The card finishes only above 70%, so a
            // 512×256 texture needs at least 91751 of its 131072 pixels.
            if (pix[i].a > 0)
            {
                cleanNum++;
            }
        }
        if ((float)cleanNum / length > 0.7)
        {
            help.SetActive(false);
            GameEventManager.RaiseEvent(GameEventTypes.EVENT_GUAKA_FINISH, this);
        }
    }
    private void OnPostRender()
    {
        // Unity calls OnPostRender after the camera on this object renders. By then the brushes
        // are already drawn into rt, so they are recycled every frame.
        InitBrushes();
    }
    void InitBrushes()
    {
        for (int i = 0; i < activeBrushes.Count; i++)
        {
            activeBrushes[i].SetActive(false);
            Scratch._instance.brushesPool.Add(activeBrushes[i]);
        }
        activeBrushes.Clear();
    }
    void InstanceBrush(Vector2 pos)
    {
        havebrush = true;
        GameObject go;
        if (Scratch._instance.brushesPool.Count > 0)
        {
            // Takes the last pooled brush, so the shared pool works as a stack; only an empty pool
            // clones the prefab.
            go = Scratch._instance.brushesPool[Scratch._instance.brushesPool.Count - 1];
            Scratch._instance.brushesPool.RemoveAt(Scratch._instance.brushesPool.Count - 1);
        }
        else
        {
            go = Instantiate(brush, pos, Quaternion.identity);
        }
        go.transform.parent = brushParent.transform;
        // The converted point is applied as the local position under brushParent, and the scale
        // follows the current radius.
        go.transform.localPosition = pos;
        go.transform.localScale = Vector3.one * radius;
        go.SetActive(true);
        activeBrushes.Add(go);
    }
    Vector2[] Beizier(Vector2 start, Vector2 mid, Vector2 end, int segments)
    {
        // Quadratic curve from mid to end, with start as the control weight: each point is
        // (1-t)²·mid + 2t(1-t)·start + t²·end. It returns mid, the segments-1 inner points, then
        // end, for segments+1 points in all; segments must be at least 1.
        float t = 1.0f / segments;

        Vector2[] points = new Vector2[segments - 1];
        for (int i = 0; i < points.Length; i++)
        {
            float curT = t * (i + 1);
            points[i] = (1 - curT) * (1 - curT) * mid + 2 * curT * (1 - curT) * start + curT * curT * end;
        }
        List<Vector2> result = new List<Vector2> { mid };
        result.AddRange(points);
        result.Add(end);
        return result.ToArray();
    }
    Vector2[] Liner(Vector2 start, Vector2 mid, Vector2 end, int segments)
    {
        // Straight interpolation from start to end, with mid placed first and end last. With 3
        // segments, t steps through 1/3 and 2/3, giving four points.
        float t = 1.0f / segments;

        Vector2[] points = new Vector2[segments - 1];
        for (int i = 0; i < points.Length; i++)
        {
            float curT = t * (i + 1);
            points[i] = Vector2.Lerp(start, end, curT);
        }

        List<Vector2> result = new List<Vector2> { mid };
        result.AddRange(points);
        result.Add(end);
        return result.ToArray();
    }

    Vector2 VectorTransfer(Vector2 point)
    {
        // Converts a screen point to world space through FairyGUI's stage camera at depth 0.
        return StageCamera.main.ScreenToWorldPoint(new Vector3(point.x, point.y, 0));
    }
}
