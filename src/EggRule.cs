/*
 * Rules popup whose OK button closes it.
 */
using FairyGUI;


public class EggRule : GUIBase
{
    protected override void OnCreate()
    {
        sortingOrder = int.MaxValue - 5;
        GButton ok = FindChildren("okBtn").asButton;

        ok.OnClick.Add(() => {
            GUIManager.Destroy(this);
        });
    }
}
