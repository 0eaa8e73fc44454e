/// <summary>
/// 代码移自Pf.AlertType，请修改时注意是否对Pf.*也修改的必要性
/// </summary>
public enum AlertType
{
    /// <summary>
    /// Values are implicit: oneButton is 0 and TwoButton is 1.
    /// </summary>
    oneButton,
    TwoButton
}
