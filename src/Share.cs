/*
 * Shows a share panel with a QR code image taken from the server config and two share buttons.
 * Sharing captures the screen area under shareImage to a PNG file, puts the file path into a
 * ShareData JSON and passes it to the native proxy. The proxy reports success, or an error message
 * that is shown as an alert.
 */
using FairyGUI;
using UnityEngine;

public class Share : GUIBase
{
    private GButton btnBack;
    private GButton btnShareWX;
    private GButton btnShareMoments;
    private GObject shareImage;
    private GLoader qrCodeLoader;


    protected override void OnCreate()
    {
        base.OnCreate();
        sortingOrder = int.MaxValue - 5;
        btnBack = FindChildren("btnBack").asButton;
        btnShareWX = FindChildren("btnShareWx").asButton;
        btnShareMoments = FindChildren("btnShareMoments").asButton;
        shareImage = FindChildren("shareImage");
        qrCodeLoader = FindChildren("qrCodeLoader").asLoader;

        btnBack.OnClick.Add(() =>
        {
            GUIManager.Destroy(this);
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000324");
        });

        // DoShare gets 1 from btnShareWx and 2 from btnShareMoments, and the value becomes
        // sharePlat.
        btnShareWX.OnClick.Add(() =>
        {
            DoShare(1);
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000326");
        });

        btnShareMoments.OnClick.Add(() =>
        {
            DoShare(2);
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000325");
        });

        UpdateQRImage();
    }

    /// <summary>
    /// A failed config request leaves the QR loader unchanged.
    /// </summary>
    void UpdateQRImage()
    {
        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<CommonConfigData>>(
            "https://platform-api.example/luckyday/api/common/config",
            Method.GET,
            new { },
            model =>
            {
                if (model.IsSuccess)
                {
                    qrCodeLoader.url = model.Content.shareCodeImg;
                }
            }
        );
    }

    void DoShare(int platform)
    {
        UIContentScaler uiContentScaler = Stage.inst.gameObject.GetComponent<UIContentScaler>();
        // shareImage's UI coordinates are multiplied by the content scale factor to get pixels,
        // and y is flipped because the read uses a bottom-left origin. With Screen.height 1920, y
        // 100, height 800 and factor 1.5, the rect starts at 1920 - 900 * 1.5 = 570.
        string contentUrl = CaptureCamera(StageCamera.main, new Rect(shareImage.x * UIContentScaler.scaleFactor,
            Screen.height - (shareImage.y + shareImage.height) * UIContentScaler.scaleFactor,
            shareImage.width * UIContentScaler.scaleFactor,
            shareImage.height * UIContentScaler.scaleFactor
        ));

        var shareData = new ShareData();
        shareData.title = "test";
        shareData.description = "test_description";

        shareData.contentUrl = contentUrl;
        shareData.sharePlat = platform;
        shareData.shareContentType = 1;

        var dataStr = JsonUtility.ToJson(shareData);

        Debug.Log("dataStr: " + dataStr);
        MonoBehaviourSingleton<ProxyManager>.Instance.Call(ProxyDefine.SHARE, (code, param) =>
        {
            if (code == 1)
            {
                AlertUtils.Instance.OpenFloatAlert("分享成功");
            }
            else
            {
                AlertUtils.Instance.OpenFloatAlert(param);
            }
        }, dataStr);
    }

    /// <summary>
    /// Renders the camera once into a screen-sized RenderTexture and copies rect from it into an
    /// RGB texture. It writes that texture as a PNG to one fixed file under persistentDataPath,
    /// overwriting the previous capture, and returns the file path.
    /// </summary>
    private string CaptureCamera(Camera camera, Rect rect)
    {
        RenderTexture renderTexture = new RenderTexture(Screen.width, Screen.height, 0);
        camera.targetTexture = renderTexture;
        camera.Render();

        // ReadPixels reads from the active render texture, so that texture must be made active
        // first.
        RenderTexture.active = renderTexture;
        Texture2D tex = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);
        tex.ReadPixels(rect, 0, 0);
        tex.Apply();

        // Resetting targetTexture and the active texture sends the camera back to drawing on
        // screen before the temporary texture is destroyed.
        camera.targetTexture = null;
        RenderTexture.active = null;
        GameObject.Destroy(renderTexture);

        byte[] bytes = tex.EncodeToPNG();
        GameObject.Destroy(tex);
        string path = Application.persistentDataPath + "/Screenshot.png";
        System.IO.File.WriteAllBytes(path, bytes);
        Debug.Log($"截屏了一张照片: {path}");

        return path;
    }
}
