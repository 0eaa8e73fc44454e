/*
 * A component whose content list slides horizontally in and out, anchored to the left or right per
 * the fold style. showStatus blocks a new show or hide while a 0.35 second tween runs.
 * ConstructFromXML must run before UpdateFoldStyle or the tweens, since it looks up the content
 * list and the mask.
 */
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;

/**
 * Description: 可折叠的列表面板
*/
public class FoldPanel : GComponent
{

    private enum ShowStatusEnum
    {
        SHOW,
        HIDE,
        ANIMATE
    }
    public enum FoldStyleEnum
    {
        LEFT,
        RIGHT
    }

    public GList FoldContent;
    private GGraph Mask;

    private ShowStatusEnum showStatus = ShowStatusEnum.HIDE;
    public FoldStyleEnum _foldStyle = FoldStyleEnum.LEFT;
    /// <summary>
    /// Assigning the current style does nothing; other values reposition through UpdateFoldStyle.
    /// </summary>
    public FoldStyleEnum foldStyle
    {
        set
        {
            if (_foldStyle != value)
            {
                _foldStyle = value;
                UpdateFoldStyle();
            }
        }
    }
    public override void ConstructFromXML(XML xml)
    {
        base.ConstructFromXML(xml);

       
        FoldContent = GetChild("content").asList;
        Mask = GetChild("mask").asGraph;

    }

    public void UpdateFoldStyle()
    {
        if (_foldStyle == FoldStyleEnum.LEFT)
        {
            FoldContent.pivotX = 0;
            Mask.pivotX = 1f;
            // For LEFT both start at the panel's width, the same x that HideFoldContent tweens
            // back to.
            Mask.x = FoldContent.x = this.width;
            FoldContent.margin = new Margin() { right = (int)this.width + 20 };
        }
        else
        {
            FoldContent.pivotX = 1;
            Mask.pivotX = 0;
            Mask.x = FoldContent.x = 0;
            FoldContent.margin = new Margin() { left = (int)this.width + 20 };
        }
    }

    /// <summary>
    /// Does nothing while a tween is running.
    /// </summary>
    public void ShowOrHide()
    {
        if(showStatus == ShowStatusEnum.SHOW)
        {
            HideFoldContent();
        }else if(showStatus == ShowStatusEnum.HIDE)
        {
            ShowFoldContent();
        }
    }

    public void ShowFoldContent()
    {
        if (showStatus != ShowStatusEnum.HIDE) return;
        showStatus = ShowStatusEnum.ANIMATE;
        float endvalue = 0;
        if (_foldStyle == FoldStyleEnum.LEFT)
        {
            // With a panel width of 100 and a content width of 300, the target x is -200.
            endvalue = this.width - FoldContent.width;
        }
        else
        {
            endvalue = FoldContent.width;
        }
        FoldContent.TweenMoveX(endvalue, 0.35f).OnComplete((GTweener args) =>
        {
            showStatus = ShowStatusEnum.SHOW;

        });
    }

    public void HideFoldContent()
    {
        if (showStatus != ShowStatusEnum.SHOW) return;
        showStatus = ShowStatusEnum.ANIMATE;
        
        float endvalue = 0;
        if (_foldStyle == FoldStyleEnum.LEFT)
        {
            endvalue = this.width;
        }
        else
        {
            endvalue = 0;
        }

        FoldContent.TweenMoveX(endvalue, 0.35f).OnComplete((GTweener args) =>
        {
            showStatus = ShowStatusEnum.HIDE;
        });
    }

    /// <summary>
    /// Children go into the content list, which is then resized to fit at most 100 items.
    /// </summary>
    public GObject AddChild(GObject child)
    {
        GObject result = FoldContent.AddChild(child);
        FoldContent.ResizeToFit(100);
        return result;
    }
}
