using FairyGUI;


public class EggRule : GUIBase
{
    protected override void OnCreate()
    {
        sortingOrder = 2147483642;
        GButton ok = FindChildren("okBtn").asButton;

        ok.OnClick.Add(() => {
            GUIManager.Destroy(this);
        });
    }
}
