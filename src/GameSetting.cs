/*
 * Shows the settings panel. It reads the music volume, the vibrate flag and the new-version flag
 * from shared singletons into its controls, and its taps flip the AudioManager state directly.
 * Nothing is written to PlayerPrefs until the panel is destroyed, when the values go under the
 * MUSIC_VOL and VIBRATE keys. The update button asks GameManager for a version check and alerts
 * only when no newer version is reported.
 */
using FairyGUI;
using UnityEngine;

internal class GameSetting : GUIBase
{
    private GButton btnBack;
    private GButton btnMusic;
    private GButton btnVibrate;
    private GButton btnUpdate;
    private GTextField version;
    private GObject updateRedpoint;
    protected override void OnCreate()
    {
        this.sortingOrder = (int.MaxValue - 5);

        btnBack = FindChildren("btnBack").asButton;
        btnMusic = FindChildren("btnMusic").asButton;
        btnVibrate = FindChildren("btnVibrate").asButton;
        btnUpdate = FindChildren("update").asButton;
        version = FindChildren("version").asTextField;
        updateRedpoint = FindChildren("updateRed");
        // The red point reflects hasNewVersion as read once at creation.
        updateRedpoint.visible = MonoBehaviourSingleton<GameManager>.Instance.hasNewVersion;

        // Any nonzero volume counts as music on, while the toggle below only ever sets 0 or 1.
        btnMusic.selected = MonoBehaviourSingleton<AudioManager>.Instance.musicvolume != 0;
        btnVibrate.selected = MonoBehaviourSingleton<AudioManager>.Instance.vibrate;

        btnBack.OnClick.Add(() => { 
            GUIManager.Destroy(this);
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000317");
        });
        btnMusic.OnClick.Add(OnToggleMusic);
        btnVibrate.OnClick.Add(OnToggleVibrate);
        btnUpdate.OnClick.Add(() => { 
            // The callback alerts only when hasNewVersion is false; the new-version case is left
            // to GameManager.
            MonoBehaviourSingleton<GameManager>.Instance.CheckUpdate( (bool hasNewVersion) => { 
                if(!hasNewVersion){
                    AlertUtils.Instance.OpenFloatAlert("当前已经是最新版本");
                }
            }); 

            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000321");
        });
        
        version.text = LocalDataManager.Instance.appInfo.appVersion;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Both settings are saved only here, so a toggle is persisted when the panel is destroyed;
        // the vibrate flag is stored as the bool's text, True or False.
        PlayerPrefs.SetFloat("MUSIC_VOL", MonoBehaviourSingleton<AudioManager>.Instance.musicvolume);
        PlayerPrefs.SetString("VIBRATE", MonoBehaviourSingleton<AudioManager>.Instance.vibrate + "");
    }

    private void OnToggleMusic()
    {
        // Flips between 0 and 1: a volume of 0 becomes 1, and any other volume, such as 0.5,
        // becomes 0.
        MonoBehaviourSingleton<AudioManager>.Instance.SetBgmVolume(MonoBehaviourSingleton<AudioManager>.Instance.musicvolume == 0 ? 1 : 0);
        MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000318");
    }

    private void OnToggleVibrate()
    {
        MonoBehaviourSingleton<AudioManager>.Instance.vibrate = !MonoBehaviourSingleton<AudioManager>.Instance.vibrate;
        MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000319");
    }
}
