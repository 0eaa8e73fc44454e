/*
 * Shows a modal message box driven by an AlertVO passed in as the window data. OnCreate caches the
 * label, the close, left and right buttons and the optional toggle, and OnShown rebinds all of
 * them to the current AlertVO every time the dialog appears. The left button runs CancelAction,
 * the right ConfirmAction and the close button QuitAction, and OnClose drops the data reference.
 */
using FairyGUI;

using UnityEngine;

public class BtnMessageDialog : GUIBase
{
    private GTextField messageLabel;
    private GButton closeBtn;
    private GButton LButton;
    private GButton RButton;

    private GGroup togglegroup;
    private GButton toggle;

 
    protected override void OnCreate()
    {
        // int.MaxValue puts this dialog above the other windows in these files, which use
        // int.MaxValue - 5.
        sortingOrder = int.MaxValue;
        AddRelation(root, RelationType.Size);
        messageLabel = this.FindChildren<GTextField>("messageLabel");
        closeBtn = this.FindChildren<GButton>("closeBtn");
        LButton = this.FindChildren<GButton>("Lbtn");
        RButton = this.FindChildren<GButton>("RBtn");

        togglegroup = FindChildren("togglegroup").asGroup;
        toggle = this.FindChildren<GButton>("toggle");
    }
    protected override void OnShown()
    {
        AlertVO vo = (AlertVO)data;
        // Handlers are cleared first because OnShown runs on every show, possibly with a different
        // AlertVO, so callbacks captured from an earlier one must not also fire.
        LButton.OnClick.Clear();
        RButton.OnClick.Clear();
        closeBtn.OnClick.Clear();

        SetEventListener("closeBtn", EventListenerType.onClick, (EventContext c) => {
            vo.QuitAction();
        });
        SetEventListener("Lbtn", EventListenerType.onClick, (EventContext c) => {
            vo.CancelAction();
        });
        SetEventListener("RBtn", EventListenerType.onClick, (EventContext c) => {
            vo.ConfirmAction();
        });

        // The toggle row appears only when the caller supplied an onToggle callback. Set replaces
        // any previous change handler instead of adding another.
        togglegroup.visible = vo.onToggle != null;
        toggle.onChanged.Set(() => 
        {
            vo.onToggle?.Invoke(toggle.selected);
        });
        messageLabel.text = vo.content;
        LButton.text = vo.canelButtonContent;
        RButton.text = vo.confirmButtonContent;
        closeBtn.visible = vo.isShowCloseButton;

      
    }
    protected override void OnClose()
    {
      
        data = null;
    }
}
