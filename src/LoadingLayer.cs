/*
 * Loading overlay at the highest sorting order: with empty tip data, controller c1 shows page 0;
 * otherwise it shows page 1 with the tip text.
 */
using FairyGUI;

/// <summary>
/// 加载界面的功能定义
/// </summary>
public class LoadingLayer : GUIBase
{
    private GImage loading;
    private GTextField tip;

    protected override void OnCreate()
    {
        sortingOrder = int.MaxValue;
        loading = FindChildren<GImage>("loading");
        tip = FindChildren<GTextField>("tip");
        string tipstr = GameConvert.StringConvert(data);
        if (string.IsNullOrEmpty(tipstr))
        {
            contentPane.GetController("c1").SetSelectedIndex(0);
        }
        else
        {
            contentPane.GetController("c1").SetSelectedIndex(1);
            tip.text = tipstr;
        }
             
    }
}
