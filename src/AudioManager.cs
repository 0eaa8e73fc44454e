/*
 * Plays background music on one dedicated AudioSource and sound effects on a pool of AudioSources
 * that grows as needed, all attached to this GameObject. Clips are loaded by name from one asset
 * bundle and kept in the shared CacheManager. InitManager creates the music source and restores
 * volume and vibration settings from PlayerPrefs, so it must run before Play, SetBgmVolume or
 * OnApplicationFocus use BgmAudio. Volumes are kept in fields and applied each time a clip starts.
 * SetAudioVolume also passes the effect volume to the FairyGUI root.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : ManagerTemplateBase<AudioManager>
{
    List<AudioSource> mPAudio = new List<AudioSource>();

    public AudioSource BgmAudio;

    //只读当前背景音乐播放状态
    AudioSourceStatus Stause;

    public float musicvolume = 1;

    public float soundvolume = 1;

    public bool vibrate = true;


    protected override void InitManager()
    {
        BgmAudio = transform.gameObject.AddComponent<AudioSource>();
        musicvolume = PlayerPrefs.GetFloat("MUSIC_VOL", 1);
        // Only one volume is saved, so effect volume starts equal to music volume.
        soundvolume = musicvolume;
        // Only the exact string "False" turns vibration off; a missing key gives an empty string
        // and leaves it on.
        if (PlayerPrefs.GetString("VIBRATE") == "False")
        {
            vibrate = false;
        }
    }

    public void Init()
    {
        transform.gameObject.AddComponent<AudioListener>();
    }

    private AudioSource GetFreeAudio(string audioName)
    {
        AudioSource freeAu = null;
        // Reuses the first pooled source that is not playing. A delayed source counts as not
        // playing until its delay ends, so it can be taken again before it sounds.
        for (int i = 0; i < mPAudio.Count; i++)
        {
            if (!mPAudio[i].isPlaying)
            {
                return mPAudio[i];
            }
        }
        // No source is free, so a new one is added; the pool only grows and is never trimmed.
        freeAu = transform.gameObject.AddComponent<AudioSource>();
        mPAudio.Add(freeAu);
        return freeAu;
    }

    /// <summary>
    /// 设置背景音乐音量
    /// </summary>
    /// <param name="vol"></param>
    public void SetBgmVolume(float vol)
    {
        musicvolume = vol;
        BgmAudio.volume = vol;
        //主场景的音效特殊处理一下 否则打开主场景可能是上次游戏设置的音量大小
        SetAudioVolume(vol);
    }

    /// <summary>
    /// 设置音效音量
    /// </summary>
    /// <param name="vol"></param>
    public void SetAudioVolume(float vol)
    {
        soundvolume = vol;
        FairyGUI.GRoot.inst.soundVolume = vol;
    }

    public void Play(string audioName, bool loop = false, bool isBgm = false, float delay = 0)
    {
        if (isBgm)
        {
            BgmAudio.clip = GetSysAudioClipCache(audioName);
            // Music always loops, and the loop and delay arguments are ignored on this path.
            BgmAudio.loop = true;
            BgmAudio.volume = musicvolume;
            BgmAudio.Play();
            return;
        }
        var audio = GetFreeAudio(audioName);
        if (null == audio)
            return;
        audio.clip = GetSysAudioClipCache(audioName);
        audio.loop = loop;
        audio.volume = soundvolume;
        if (delay <= 0)
        {
            audio.Play();
        }
        else
        {
            audio.PlayDelayed(delay);
        }
    }

    public void Stop()
    {
        // Only pooled effect sources are stopped; BgmAudio keeps playing.
        foreach (var audio in mPAudio)
        {
            audio.Stop();
        }
    }
    /// <summary>
    /// 关闭独立音效播放
    /// </summary>
    public void StopAudioByName(string audioName, bool isBgm = false)
    {
        if (isBgm)
        {
            BgmAudio.Stop();
            return;
        }
        foreach (var audio in mPAudio)
        {
            // Matches on the clip asset's own name, so this finds a sound only when that name
            // equals the key given to Play.
            if (audio.clip != null && audio.clip.name == audioName)
            {
                audio.Stop();
            }
        }
    }
    /// <summary>
    /// 获取音频资源实例
    /// </summary>
    /// <param name="clipName">资源包路径</param>
    public void LoadAudioClip(string clipName, System.Action<AudioClip> callback)
    {
        // Both branches give the same cached clip; the callback runs at once, before this method
        // returns.
        if (CacheManager.Instance.ContainsKey(clipName))
        {
            AudioClip ac = CacheManager.Instance.Get<AudioClip>(clipName);
            callback(ac);
        }
        else
        {
            callback(GetSysAudioClipCache(clipName));
        }
    }
    /// <summary>
    /// 获取系统音效资源 如果不存在缓存 则加载
    /// </summary>
    /// <param name="clipName">资源名称</param>
    static AudioClip GetSysAudioClipCache(string clipName)
    {
        if (CacheManager.Instance.ContainsKey(clipName))
        {
            return CacheManager.Instance.Get<AudioClip>(clipName);
        }
        // A synchronous bundle load the first time a name is requested; CacheManager.Add ignores
        // keys already present.
        AudioClip ac = AssetLoadManager.LoadAsset<AudioClip>("audio/audio.bundle", clipName);
        CacheManager.Instance.Add<AudioClip>(clipName, ac);
        return ac;
    }
    void OnApplicationFocus(bool focus)
    {
        // Only the music follows focus; effect sources keep their state.
        if (focus)
        {
            BgmAudio.UnPause();
        }
        else
        {
            BgmAudio.Pause();
        }
    }

    /// <summary>
    /// 振动
    /// </summary>
    public void Vibrate()
    {
        if (vibrate)
            Handheld.Vibrate();
    }
}
