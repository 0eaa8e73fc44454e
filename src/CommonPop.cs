/*
 * A custom component for shared pop-up frames; its close button destroys the window that contains
 * it.
 */
using FairyGUI;


/// <summary>
/// 通用弹窗
/// </summary>
public class CommonPop : GComponent
{
    private GButton closeBtn;

    public override void ConstructFromXML(FairyGUI.Utils.XML xml)
    {
        base.ConstructFromXML(xml);
        closeBtn = GetChild("closeBtn").asButton;
        closeBtn.OnClick.Add(OnClick);
    }

    void OnClick(EventContext context)
    {
        // The window is reached as the grandparent, so the frame must sit two levels below a
        // GUIBase for the cast to succeed.
        GUIManager.Destroy((GUIBase)parent.parent);
    }
}
