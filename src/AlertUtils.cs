using System;

/// <summary>
/// Payload of the dialogs in package Common (MessageDialog, OneBtnMessageDialog, BtnMessageDialog),
/// handed over as the view's data.
/// </summary>
public class AlertVO
{
    public AlertType type;
    public string content;
    public string canelButtonContent;
    public string confirmButtonContent;
    public bool isShowCloseButton;
    public Action ConfirmAction;
    public Action CancelAction;
    public Action QuitAction;
    public Action<bool> onToggle;
    public object data;
}

/// <summary>
/// Opens the toast and the one- and two-button dialogs of package Common.
/// </summary>
public class AlertUtils
{
    public const string Package = "Common";
    public const string FloatAlertView = "MessageDialog";
    public const string OneButtonView = "OneBtnMessageDialog";
    public const string TwoButtonView = "BtnMessageDialog";

    /// <summary>
    /// How long a float alert stays, in seconds.
    /// </summary>
    public const float FloatAlertSeconds = 2f;

    private const string FloatAlertTimer = "AlertUtils.float";

    private static AlertUtils _Instance;

    public static AlertUtils Instance
    {
        get
        {
            if (_Instance == null)
            {
                _Instance = new AlertUtils();
            }
            return _Instance;
        }
    }

    /// <summary>
    /// Shows msg in MessageDialog, which closes itself after FloatAlertSeconds (a new alert shows its
    /// own text and restarts the wait). closeCall runs when it closes. data and isTop are kept for
    /// the callers; the dialog is always on top.
    /// </summary>
    public void OpenFloatAlert(string msg, Action closeCall = null, object data = null, bool isTop = false)
    {
        var vo = new AlertVO
        {
            content = msg,
            CancelAction = closeCall,
            data = data,
        };
        GUIManager.Open(Package, FloatAlertView, vo);
        MonoBehaviourSingleton<TimerManager>.Instance.AddOnceTimer(FloatAlertTimer, FloatAlertSeconds, _ =>
        {
            GUIManager.Close(FloatAlertView);
        });
    }

    /// <summary>
    /// Shows OneBtnMessageDialog. Its button closes the dialog, then runs confirmCall. A RankMeData
    /// as data switches the dialog to the daily-rank reward layout.
    /// </summary>
    public void OpenOneButtonAlert(string content, string confirmText, bool showClose = false, Action confirmCall = null, Action cancelCall = null, object data = null)
    {
        var vo = new AlertVO
        {
            type = AlertType.oneButton,
            content = content,
            confirmButtonContent = confirmText,
            isShowCloseButton = showClose,
            ConfirmAction = CloseThen(OneButtonView, confirmCall),
            CancelAction = CloseThen(OneButtonView, cancelCall),
            QuitAction = CloseThen(OneButtonView, cancelCall),
            data = data,
        };
        GUIManager.Open(Package, OneButtonView, vo);
    }

    /// <summary>
    /// Shows BtnMessageDialog: the left button (cancelText) runs cancelCall, or quitCall when there
    /// is no cancelCall; the right button (confirmText) runs confirmCall; the close button (shown
    /// when showClose) runs quitCall, or cancelCall. Each button closes the dialog first. The toggle
    /// row shows when onToggle is given.
    /// </summary>
    public void OpenTwoButtonAlert(string content, string cancelText, string confirmText, Action confirmCall = null, Action cancelCall = null, Action quitCall = null, bool showClose = false, Action<bool> onToggle = null)
    {
        var vo = new AlertVO
        {
            type = AlertType.TwoButton,
            content = content,
            canelButtonContent = cancelText,
            confirmButtonContent = confirmText,
            isShowCloseButton = showClose,
            ConfirmAction = CloseThen(TwoButtonView, confirmCall),
            CancelAction = CloseThen(TwoButtonView, cancelCall ?? quitCall),
            QuitAction = CloseThen(TwoButtonView, quitCall ?? cancelCall),
            onToggle = onToggle,
        };
        GUIManager.Open(Package, TwoButtonView, vo);
    }

    /// <summary>
    /// An action that destroys the dialog and then runs action (if any). Never null, since the
    /// dialogs invoke their actions without a null check.
    /// </summary>
    private static Action CloseThen(string view, Action action)
    {
        return () =>
        {
            GUIManager.Destroy(view);
            action?.Invoke();
        };
    }
}
