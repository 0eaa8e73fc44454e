/*
 * Replays an opened egg for one EggDetail. Init fills the winner's photo, name, hit time and
 * prize, then starts the animation. The animation plays an idle Spine clip and a hand transition;
 * when the transition ends, a reveal clip named from the prize plays. The skeleton is created once
 * and then reused, and its Complete event switches play_animation to finish.
 */
using DG.Tweening;
using FairyGUI;
using GameSystem;
using Spine.Unity;


public class EggReplay : GUIBase
{
    GButton closeBtn;

    GLoader photo;
    GTextField username;
    GTextField time;
    GTextField winValue;

    GButton replay;

    GButton goBtn;

    Controller playAnimController;

    EggDetail eggData;

    GGraph animGraph;
    SkeletonAnimation eggSa;

    /// <summary>
    /// Keeps the Complete handler, which is attached once when the skeleton is created.
    /// </summary>
    Spine.AnimationState.TrackEntryDelegate ac;

    GComponent hand;

    protected override void OnCreate()
    {
        sortingOrder = int.MaxValue - 5;

        photo = FindChildren("head").asCom.GetChild("photo").asLoader ;
        username = FindChildren("name").asTextField;
        time = FindChildren("time").asTextField;
        winValue = FindChildren("value").asTextField;

        closeBtn = FindChildren("closeBtn").asButton;
        replay = FindChildren("replay").asButton;
        goBtn = FindChildren("goBtn").asButton;

        playAnimController = contentPane.GetController("play_animation");

        animGraph = FindChildren("graph").asGraph;
        hand = FindChildren("hand").asCom;
        hand.visible = false;

        closeBtn.OnClick.Add(() => {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000301");
            GUIManager.Destroy(this);
        });

        replay.OnClick.Add(() => {
            PlayEggAnim();
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000302");
        });

        goBtn.OnClick.Add(() => {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000303");
            GUIManager.Destroy(this);
            GUIManager.Destroy("EggList");
        });
    }

    void PlayEggAnim()
    {
        PlaySpine("caidan_idle");
        // Plays the hand's transition at index 2 once with no delay; its end callback hides the
        // hand and starts the reveal.
        hand.GetTransitionAt(2).Play(1, 0, (GObject owner) => {
            owner.visible = false;
            // The clip name carries awardNum divided by 100, so 500 gives caidan_huode_chuxian_5.
            string anim = "caidan_huode_chuxian_" + (eggData.awardNum / 100d);
            PlaySpine(anim);
        });
        hand.visible = true;
    }

    void PlaySpine(string animName)
    {
        // The first call creates the skeleton asynchronously; later calls set a non-looping clip
        // on track 0 of the existing skeleton.
        if(eggSa != null)
        {
            eggSa.state.SetAnimation(0, animName, false);
        }
        else
        {
            MonoBehaviourSingleton<SpineManager>.Instance.Play(animGraph, "dan", animName, 70, false, sa=> {
                eggSa = sa;
                ac = a => {
                    playAnimController.selectedPage = "finish";
                };
                sa.state.Complete += ac;
            });
        }
        
    }

    public void Init(EggDetail data)
    {
        eggData = data;
        // Keeps the loader's current image when no head image is given.
        if (!string.IsNullOrEmpty(data.headImg)) {
            photo.url = data.headImg;
        }
        username.text = data.nickname;
        time.text = data.hitTime;
        winValue.text = "￥" + (data.awardNum / 100d);
        PlayEggAnim();
    }
}
