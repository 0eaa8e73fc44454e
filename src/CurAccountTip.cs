/*
 * A plain notice window whose only button closes it.
 */
using FairyGUI;


public class CurAccountTip : GUIBase
{
    protected override void OnCreate()
    {
        sortingOrder = int.MaxValue - 5;

        var sureBtn = FindChildren("sureBtn").asButton;

        sureBtn.OnClick.Add(() => 
        {
            GUIManager.Destroy(this);
        });
    }
}
