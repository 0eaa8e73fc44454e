/*
 * Builds the player profile page. OnCreate binds the header fields and the btnList entries; each
 * entry opens another view by package and component name and logs a BuryingPoint event.
 * SetUserInfo fills the profile from accountManager.userInfoData, then the two balances and the
 * bind status. Three game events keep those parts current while the page exists, and OnDestroy
 * unregisters them with the same method references.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using fg;
using Newtonsoft.Json;
using UnityEngine;

public class My : GUIBase
    {
        private GLoader userHead;
        private GTextField userName;
        private GTextField userAddress;
        private GTextField userId;
        private GButton bindWXBtn;
        private GButton bindWXStatus;
        
        private GButton moneyBg;
        private GTextField moneyValue;
        private GTextField coinValue;
        private GList btnList;
        private GObject updateRedpoint;
        protected override void OnCreate()
        {
            // The photo loader is nested inside the head component, so the path goes head, then
            // photo.
            userHead = FindChildren("head").asCom.GetChild("photo").asLoader;
            userName = this.FindChildren<GTextField>("name");
            userAddress = this.FindChildren<GTextField>("address");
            userId = this.FindChildren<GTextField>("id");
            bindWXBtn = this.FindChildren<GButton>("bindBtn");
            bindWXStatus = this.FindChildren<GButton>("bindStatus");
            moneyBg = this.FindChildren<GButton>("myMoneyBg");
            moneyValue = this.FindChildren<GTextField>("moneyValue");
            coinValue = this.FindChildren<GTextField>("coinValue");
            btnList = this.FindChildren<GList>("btnList");
      
            // The money background and the cashout entry open the same CashOut view but log
            // different BuryingPoint codes, so taps on each are counted separately.
            moneyBg.OnClick.Add(() => { 
                GUIManager.Open("CashOut", "CashOut");
                MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000310");
             }); 
            btnList.GetChild("cashout").asButton.OnClick.Add(() => {
                GUIManager.Open("CashOut", "CashOut");
                MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000312");
            });
            btnList.GetChild("feedback").asButton.OnClick.Add(() => {
                GUIManager.Open("Feedback", "Feedback");
                MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000313");
            });
            btnList.GetChild("share").asButton.OnClick.Add(() => {
                GUIManager.Open("Share", "Share");
                MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000314");
            });
            btnList.GetChild("setting").asButton.OnClick.Add(() => {
                GUIManager.Open("GameSetting", "GameSetting");
                MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000315");
            });
            
            // The red point lives inside the setting entry's component and mirrors hasNewVersion
            // once at creation; nothing here updates it later.
            updateRedpoint = btnList.GetChild("setting").asCom.GetChild("red");
            updateRedpoint.visible = MonoBehaviourSingleton<GameManager>.Instance.hasNewVersion;
            
            btnList.GetChild("protocol").asButton.OnClick.Add(() => {
                GUIManager.Open("UserPrivacy", "UserPrivacy");
                MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000316");
            });
            
            bindWXBtn.OnClick.Add(() => {
                MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000309");
                // The button only starts the binding through accountManager; the bind-event
                // handler registered below refreshes the page once the bind event fires.
                MonoBehaviourSingleton<GameManager>.Instance.accountManager.bindWechat();
            });

            // A bind event reruns all of SetUserInfo, not only the bind status update.
            GameEventManager.RegisterEvent(GameEventTypes.EVENT_BIND_WECHAT, SetUserInfo);
            GameEventManager.RegisterEvent(GameEventTypes.EVENT_COINS_CHANGE, UpdateGoldCoin);
            GameEventManager.RegisterEvent(GameEventTypes.EVENT_JEWELS_CHANGE, UpdateCoinRmb);
            
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000308");

            // The default parameters let the same method serve both as this direct call and as an
            // event handler.
            SetUserInfo();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            GameEventManager.UnregisterEvent(GameEventTypes.EVENT_BIND_WECHAT, SetUserInfo);
            GameEventManager.UnregisterEvent(GameEventTypes.EVENT_COINS_CHANGE, UpdateGoldCoin);
            GameEventManager.UnregisterEvent(GameEventTypes.EVENT_JEWELS_CHANGE, UpdateCoinRmb);
        }

        private void SetUserInfo(GameEventTypes eventType = GameEventTypes.None, params object[] args)
        {
            UserInfoData userInfoData = MonoBehaviourSingleton<GameManager>.Instance.accountManager.userInfoData;
            // With no user info yet, every label keeps its previous text, and the balance and bind
            // updates are skipped as well.
            if (userInfoData == null) return;

            userHead.url = userInfoData.img;
            userName.text = userInfoData.nk;
            userId.text = "ID:" + userInfoData.uid;
            userAddress.text = userInfoData.area;
            
            UpdateCoinRmb();
            UpdateGoldCoin();
            UpdateBindWechatStatus();
        }

        private void UpdateCoinRmb(GameEventTypes eventType = GameEventTypes.None, params object[] args)
        {
            // coinRmb is assigned to the label as text directly, with no unit suffix added here.
            moneyValue.text = MonoBehaviourSingleton<GameManager>.Instance.accountManager.coinRmb;
        }

        private void UpdateGoldCoin(GameEventTypes eventType = GameEventTypes.None, params object[] args)
        {
            int coin = MonoBehaviourSingleton<GameManager>.Instance.accountManager.goldCoin;

            // Uses the same scaling as the balance label in JiangQuanInfo, so keep the two in
            // step: 250000 gives 25万, and 1234567890 rounds to 12.35亿.
            if (coin >= 100000000)
            {
                double resValue = System.Math.Round(coin / 1.0e8f, 2);
                coinValue.text = resValue.ToString("0.##") + "亿";
            }
            else if (coin >= 10000)
            {
                double resValue = System.Math.Round(coin / 1.0e4f, 2);
                coinValue.text = resValue.ToString("0.##") + "万";
            }
            else
            {
                coinValue.text = coin.ToString();
            }
        }

        private void UpdateBindWechatStatus()
        {
            // The bind button and the status mark are always opposite, since both come from the
            // same flag.
            bindWXBtn.visible = !MonoBehaviourSingleton<GameManager>.Instance.accountManager.hasBindWechat;
            bindWXStatus.visible = MonoBehaviourSingleton<GameManager>.Instance.accountManager.hasBindWechat;
        }

        List<recordListData> recordListData = new List<recordListData>();
    }
