/*
 * Shows an AlertVO's content sized to the root. Closing the dialog invokes the alert's
 * CancelAction when one is set, then clears data.
 */
using DG.Tweening;
using FairyGUI;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;

/// <summary>
/// 弹窗提示的功能定义
/// </summary>
public class MessageDialog : GUIBase
{
    private GTextField messageLabel;
    private AlertVO _data;
    protected override void OnCreate()
    {
        sortingOrder = int.MaxValue;
        messageLabel = FindChildren("messageLabel").asTextField;
    }

    protected override void OnShown()
    {
        AddRelation(root, RelationType.Size);
        _data = (AlertVO)data;
        messageLabel.text = _data.content;
    }

    protected override void OnClose()
    {
        // Every close invokes this, whatever ended the dialog.
        _data.CancelAction?.Invoke();
        data = null;
    }

  
}
