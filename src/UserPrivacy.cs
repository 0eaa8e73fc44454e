/*
 * A privacy text panel sorted five below the maximum order, whose back button destroys it.
 */
using UnityEngine;
using FairyGUI;

public class UserPrivacy : GUIBase
{
    private GButton btnBack;
    
    protected override void OnCreate()
    {
        sortingOrder = int.MaxValue - 5;

        btnBack = FindChildren("btnBack").asButton;
        btnBack.OnClick.Add(() =>
        {
            GUIManager.Destroy(this);
        });
    }
}
