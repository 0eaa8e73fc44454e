/*
 * A reward pop-up for red packets and coins. OnCreate hides the unused parts of the di card, plays
 * the coin sound and vibrates; the caller then calls showInfo to set the icon and amount.
 * Confirming refreshes the account and closes the pop-up.
 */
using FairyGUI;
using UnityEngine;

/// <summary>
/// 简易奖品获得框 ， 红包和金币用到
/// </summary>
public class SimpleAwardTipsPop : GUIBase
{
    private GLoader photo;
    private GTextField number;
    private GButton sureBtn;
    protected override void OnCreate()
    {
        sortingOrder = int.MaxValue - 5;

        GComponent chouJiang = FindChildren("di").asCom;
        photo = chouJiang.GetChild("photo").asLoader;
        number = chouJiang.GetChild("title").asTextField;
        chouJiang.GetChild("jiang").visible = false;
        chouJiang.GetChild("timer").visible = false;
        chouJiang.GetChild("jine").visible = false;

        sureBtn = FindChildren<GButton>("sure");
        sureBtn.OnClick.Add(() =>
        {
            // Account data is refreshed on confirm, not when the pop-up opens.
            GameManager.Instance.accountManager.RefreshAccount(null);
            GUIManager.Destroy(this);
        });
        AudioManager.Instance.Play("audio-coin", false, false, 0f);
        AudioManager.Instance.Vibrate();
    }

    /// <summary>
    /// Icon 17 shows num in hundredths as yuan with a 元 suffix, 16 shows the bare number, any
    /// other icon shows 张.
    /// </summary>
    public void showInfo(int icon, int num)
    {
        // The icon is loaded from the AwardTipsPop package by its numeric id.
        this.photo.url = $"ui://AwardTipsPop/{icon}";
        this.number.text = num.ToString();
        // Example: icon 17 with num 250 shows 2.5元 via GetRealCount, icon 16 with 250 shows 250,
        // and icon 5 with 3 shows 3张.
        if (icon == 17)
        {
            number.text = GetRealCount(icon, num);
        }
        else if (icon != 16 && icon != 17)
        {
            number.text = number.text + "张";
        }
        
    }

    /// <summary>
    /// Type 16 goes through NumberUtils.getRealGold, 17 divides by 100 and appends 元 (1999 gives
    /// 19.99元), and any other type appends 张.
    /// </summary>
    private string GetRealCount(int type, int count)
    {
        if (type == 16)
        {
            return NumberUtils.getRealGold(count);
        }
        else if (type == 17)
        {
            return count / 100d + "元";
        } else
        {
            return count + "张";
        }
    }
}
