/*
 * A loading layer set to the maximum sorting order. On creation it moves its game object to z
 * -120, looks up its progress bar and text field, and destroys the "Qidong" panel. OnStart resets
 * the bar to zero.
 */
using FairyGUI;
using UnityEngine;

public class TransferLayer : GUIBase
{
    private GProgressBar gProgressBar;
    private string[] loadingTips;
    private GTextField loadingText;

    protected override void OnCreate()
    {
        this.sortingOrder = int.MaxValue;
        this.displayObject.gameObject.transform.localPosition = new Vector3(this.displayObject.gameObject.transform.localPosition.x, this.displayObject.gameObject.transform.localPosition.y, -120f);
        this.gProgressBar = this.FindChildren<GProgressBar>("processbar");
        this.loadingText = this.FindChildren<GTextField>("logoText");
        GUIManager.Destroy("Qidong");
    }

    protected override void OnStart()
    {
        this.gProgressBar.value = 0.0;
    }

    protected override void OnDestroy()
    {
    }

    protected override void OnClose()
    {
    }

    public void SetProgress(float progress, string msg)
    {
        // Progress arrives as a fraction and is scaled by 100, so 0.25 shows as 25.
        this.gProgressBar.value = progress * 100f;
    }

    public void SetVisible(bool value)
    {
    }

    /// <summary>
    /// Returns this instance unchanged so that calls can be chained.
    /// </summary>
    public TransferLayer SetTips(string type)
    {
        return this;
    }
}
