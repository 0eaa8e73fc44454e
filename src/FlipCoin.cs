/*
 * A coin sprite used in flying-coin effects, built from a package component with an optional flip
 * clip and an icon loader, and pooled through IPoolableObject. AnimateFly hops the coin up, down
 * and back before flying it to the target, while AnimateEmitFly flies it straight there. Reset
 * hides the coin and rewinds the clip so it can be reused.
 */
using FairyGUI;
using DG.Tweening;
using UnityEngine;

public class FlipCoin : GComponent, IPoolableObject
{
    public GMovieClip ClipAnimation;
    public GLoader pic;

    public override void ConstructFromXML(FairyGUI.Utils.XML xml)
    {
        base.ConstructFromXML(xml);

        ClipAnimation = GetChild("flip") as GMovieClip;
        pic = GetChild("icon") as GLoader;
    }

    // 获得金币动画
    public void AnimateFly(FlipCoin coin, Vector2 startPos, Vector2 finishPos, float delay, GTweenCallback callback)
    {
        if (ClipAnimation != null)
        {
            ClipAnimation.playing = true;
        }

        this.position = startPos;
        // Flight time scales with distance at 0.0015 per unit, so a 400-unit gap gives 0.6
        // seconds.
        var duration = Vector2.Distance(startPos, finishPos) * 0.0015f;
        // Three chained Y tweens move the coin 80 up in 0.2 s, then to 40 below the start in 0.3
        // s, then back to the start with a BackOut overshoot in 0.2 s. Only after that does the
        // delayed flight to finishPos begin, and callback fires when it lands.
        GTween.To(y, startPos.y - 80, 0.2f).SetTarget(this, TweenPropType.Y).SetEase(EaseType.SineOut).OnComplete(()=> 
        {
            GTween.To(y, startPos.y + 40, 0.3f).SetTarget(this, TweenPropType.Y).SetEase(EaseType.SineInOut).OnComplete(()=> 
            {
                GTween.To(y, startPos.y, 0.2f).SetTarget(this, TweenPropType.Y).SetEase(EaseType.BackOut).OnComplete(() => 
                {
                    GTween.To(xy, finishPos, duration).SetTarget(this, TweenPropType.XY).SetEase(EaseType.SineOut).SetDelay(delay).OnComplete(callback);
                });
            });
        });
    }

    // 元宝雨金币动画
    public void AnimateEmitFly(int range, Vector2 startPos, Vector2 finishPos, float delay, GTweenCallback callback)
    {
        if (ClipAnimation != null)
        {
            ClipAnimation.playing = true;
        }

        this.position = startPos;
        var duration = Vector2.Distance(startPos, finishPos) * 0.0015f;
        // There is no hop here: the move starts after delay and uses the same distance-based
        // duration.
        this.TweenMove(finishPos, duration).SetDelay(delay).SetEase(EaseType.SineOut).OnComplete(callback);
    }

    public void Reset()
    {
        // Hides the coin and rewinds the clip to frame 0, so a pooled coin starts the flip from
        // the beginning next time.
        visible = false;
        if (ClipAnimation != null)
        {
            ClipAnimation.playing = false;
            ClipAnimation.frame = 0;
        }
    }
}
