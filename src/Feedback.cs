/*
 * Runs a feedback panel. OnCreate binds the buttons and text fields by child name, wires their
 * handlers, then calls UpdateInfo to fetch the service contact numbers from a remote config.
 * Typing updates a character counter. Submit posts the text to a feedback endpoint. The copy and
 * call buttons use whatever text the contact labels hold at tap time, and each user action also
 * records a BuryingPoint event.
 */
using FairyGUI;
using UnityEngine;

public class Feedback : GUIBase
{
    private GButton btnBack;
    private GButton btnSubmit;
    private GButton btnCopyQQ;
    private GButton btnCall;

    private GTextInput feedBackInput;
    private GTextField wordsLimit;
    private GTextField qqNumber;
    private GTextField phoneNumber;

    protected override void OnCreate()
    {
        base.OnCreate();
        // The sortingOrder sits just below int.MaxValue, so this panel stacks above views with
        // ordinary sorting values.
        this.sortingOrder = (int.MaxValue - 5);

        btnBack = FindChildren("btnBack").asButton;
        btnSubmit = FindChildren("btnSubmit").asButton;
        btnCopyQQ = FindChildren("btnCopyQQ").asButton;
        btnCall = FindChildren("btnCall").asButton;

        feedBackInput = FindChildren("feedbackInput").asTextInput;
        wordsLimit = FindChildren("wordsLimit").asTextField;
        qqNumber = FindChildren("qqNumber").asTextField;
        phoneNumber = FindChildren("phoneNumber").asTextField;

        btnBack.OnClick.Add(() => { 
            GUIManager.Destroy(this);
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000327");
        });

        // onChanged fires on every edit, so the counter follows both typing and pasting.
        feedBackInput.onChanged.Add(CheckWordsLimit);


        btnSubmit.OnClick.Add(OnSubmitFeedback);
        btnCopyQQ.OnClick.Add(OnCopyQQ);
        btnCall.OnClick.Add(OnCall);

        UpdateInfo();
    }

    private void UpdateInfo(){
        

        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<CommonConfigData>>(
            "https://platform-api.gamehub.example/luckyday/api/common/config", Method.GET, new object(), (RomateData<CommonConfigData> model) =>
        {
            // On failure the labels keep the text the UI package gave them, and the copy and call
            // buttons then use that text.
            if (model.IsSuccess)
            {
                qqNumber.text = model.Content.serviceQq;
                phoneNumber.text = model.Content.serviceTel;
            }
        });
    }
    private void CheckWordsLimit()
    {
        // Shows the current length against 140; for example, 37 characters gives 37/140.
        wordsLimit.text = feedBackInput.text.Length+"/140";
    }


    private void OnSubmitFeedback()
    {
        // An empty message is stopped here with an alert and sends no request.
        if (feedBackInput.text.Length == 0)
        {
            AlertUtils.Instance.OpenFloatAlert("请输入您的建议");
            return;
        }

         
            // The body carries the typed text and a fixed onLine value of 0.
            MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<object>>(
            "https://platform-api.gamehub.example/luckyday/api/feedback/upload", Method.POST, new
            {
                feedback = feedBackInput.text,
                onLine = 0
            } , (RomateData<object> model) =>
        {
            if (model.IsSuccess)
            {
                AlertUtils.Instance.OpenFloatAlert("提交成功");
                // Only success clears the input; on failure the text stays, so the same message
                // can be sent again.
                feedBackInput.text = "";
            }
            else
            {
                AlertUtils.Instance.OpenFloatAlert(model.message);
            }
        });

           
           // This call runs as soon as the request is issued, not in the callback, so it counts
           // every attempt whether or not the server accepts it.
           MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000328");       
    }
    private void OnCopyQQ()
    {
        GUIUtility.systemCopyBuffer = qqNumber.text;
        AlertUtils.Instance.OpenFloatAlert("复制成功");
        MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000329");
    }
    private void OnCall()
    {
        Application.OpenURL("tel://" + phoneNumber.text);
        MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000330");
    }
}
