/*
 * Scrolling marquee that queues messages and scrolls them one at a time. PlayNotify opens the view
 * with the message, or queues it if the view is already showing. Each scroll takes 30 seconds;
 * ResetTweens then removes the finished message and starts the next, or closes the view when the
 * queue is empty.
 */
using DG.Tweening;
using FairyGUI;
using System.Collections.Generic;
using UnityEngine;

/**
 * Description: 跑马灯
*/
public class Gamenotification : GUIBase
{
    /// <summary>
    /// The first entry is the message currently scrolling.
    /// </summary>
    private List<string> notifyList = new List<string>();


    private GGroup right;

    private GTextField tips;
    private Vector3 oriPos;
    private bool isPlaying = false;
        

    protected override void OnCreate()
    {
        tips = FindChildren("tips").asTextField;
        right = FindChildren("rightTop").asGroup;
        // y is negated because FairyGUI's y grows downward while the Unity transform's y grows
        // upward.
        oriPos = new Vector3(tips.position.x, -tips.position.y, tips.position.z);
    }

    protected override void OnShown()
    {
        base.OnShown();
        string msg = data as string;
        Play(msg);
    }

    public void Play(string value)
    {
        notifyList.Add(value);
        
        if (isPlaying == false)
        {
            isPlaying = true;
            tips.text = value;
            
            tips.displayObject.cachedTransform.localPosition = oriPos;

            // Moves left by the rightTop group's width at a constant speed over 30 seconds.
            tips.displayObject.cachedTransform.DOLocalMoveX(oriPos.x - right.width, 30).OnComplete(ResetTweens).SetEase(Ease.Linear);

        }
    }

    private void ResetTweens()
    {
        tips.displayObject.cachedTransform.DOKill();

        tips.displayObject.cachedTransform.localPosition = oriPos;

        notifyList.RemoveAt(0);
        if (notifyList.Count == 0)
        {
            GUIManager.Close(this);
            // Cleared so that a Play after the view is reopened starts a new tween.
            isPlaying = false;
            return;
        }

        tips.text = notifyList[0];
        tips.displayObject.cachedTransform.DOLocalMoveX(oriPos.x - right.width, 30).OnComplete(ResetTweens).SetEase(Ease.Linear);
    }

    protected override void OnClose()
    {

    }

    public static void PlayNotify(string value)
    {
        Gamenotification gn = GUIManager.GetView<Gamenotification>("Gamenotification");
        if (gn == null || !gn.isShowing)
            GUIManager.Open("Common", "Gamenotification", value);
        else
            gn.Play(value);
    }
}
