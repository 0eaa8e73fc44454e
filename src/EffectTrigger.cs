/*
 * Runs the recovery timer for one EffectObject. Once isDead is set, EffectObject.Update calls
 * DeadUpdate each frame. After one accumulated second it clears the flag, marks the effect
 * Expired, hides netObject and the model, and moves the model back to its local origin.
 */
using DG.Tweening;
using UnityEngine;

public class EffectTrigger : MonoBehaviour
{

    public EffectObject effectObject;

    public GameObject net;

    public GameObject netObject;

    public Sprite[] sprites;

    public GameObject battery;

    public Vector3 pos;

    //矛头到时间回收
    public float overTime;

    //矛头回收后保持一段时间 然后再开始活动
    public float keepTime;
    //是否是死亡状态
    public bool isDead;

    private void Start()
    {
        // effectObject must be assigned, for example through SetInfo, before Unity calls Start.
        battery = effectObject.battery;
        isDead = false;
        keepTime = 0;
    }

    /// <summary>
    /// 矛头回收然后保持一段时间再启动
    /// </summary>
    public void DeadUpdate()
    {
        keepTime += Time.deltaTime;
        // The threshold is one second of summed frame time; at 60 fps that is about 60 calls.
        if (keepTime >= 1)
        {
            keepTime = 0;
            isDead = false;
            //设置特效已经销毁
            effectObject.Expired = true;
            netObject.SetActive(false);
            effectObject.modelTrans.localPosition = Vector3.zero;
            effectObject.Hide();
        }
    }

    /// <summary>
    /// 设置改控制器的信息
    /// </summary>
    /// <param name="obj"></param>
    public virtual void SetInfo(EffectObject obj, GameObject _battery, float time)
    {
        effectObject = obj;
        battery = _battery;
    }

    public void OnReset()
    {
    }


}
