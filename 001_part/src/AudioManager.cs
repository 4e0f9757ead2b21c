/*
 * Plays Unity audio clips keyed by string ids chosen by the caller. Each AudioSource sits under a
 * lazily created GameObject tree: a main container, one container per SoundType, one child per
 * audio group and one child per source, and every level carries an AudioVolumeUtil. Group
 * definitions come from AudioManagerFileUtil.ReadXML when the shared instance is first built. Play
 * resolves a group, then fetches or creates the source through GetAudioSource and its dictionary.
 * For BGM and MFX it tracks one active key per type, so a new track stops the previous one, or,
 * when the clip name matches the one already playing, the two sources are swapped and playback
 * continues uninterrupted. The SetVolume overloads adjust the volume at the main, type, group or
 * single-source level of that tree.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// AudioManagerの説明.
/// </summary>
public class AudioManager
{
    /// <summary>
    /// Play looks up these names in the group list when only a SoundType is given. ReadXML creates
    /// its fallback groups with the same literal names, so the two must stay identical.
    /// </summary>
    public static readonly string defaultGroupNameBGM = "Default BGM";
    public static readonly string defaultGroupNameBGS = "Default BGS";
    public static readonly string defaultGroupNameMFX = "Default MFX";
    public static readonly string defaultGroupNameSFX = "Default SFX";

    /// <summary>
    /// These hold the last levels passed to the main and per-type SetVolume overloads. Being
    /// static, they are shared by every AudioManager instance.
    /// </summary>
    public static float volumeMain = 1.0f;
    public static float volumeBGM = 1.0f;
    public static float volumeBGS = 1.0f;
    public static float volumeSFX = 1.0f;
    public static float volumeMFX = 1.0f;

    /// <summary>
    /// 音種.
    /// </summary>
    public enum SoundType
    {
        /// <summary>
        /// WriteXML stores these numbers in each group's type element and ReadXML casts them back,
        /// so renumbering changes how existing XML files are read.
        /// </summary>
        BGM = 0,
        BGS = 1,
        MFX = 2,
        SFX = 3,
    }

    /// <summary>
    /// BGMのトラック.
    /// </summary>
    private string activeBGMKey;
    /// <summary>
    /// MFXのトラック.
    /// </summary>
    private string activeMFXKey;
    /// <summary>
    /// オーディオのグループのリスト.
    /// </summary>
    private List<AudioGroup> audioGroupList;
    /// <summary>
    /// オーディオソースのリスト.
    /// オーディオグループはそのグループの音を管理; したがって、のは、グループ内の音をコントロールすることができます.
    /// </summary>
    private Dictionary<string, AudioSource> audioSourceDictionary;

    /// <summary>
    /// Backing field for the lazily created shared instance.
    /// </summary>
    private static AudioManager _instance = null;

    /// <summary>
    /// A null containerMain signals that CreateContainers has not run yet; Play, SetVolume(float)
    /// and GetAudioSource all check it before touching the tree.
    /// </summary>
    private Transform containerMain = null;
    private Transform containerBGM = null;
    private Transform containerBGS = null;
    private Transform containerMFX = null;
    private Transform containerSFX = null;

    /// <summary>
    /// コンストラクター.
    /// </summary>
    public AudioManager ()
    {
        // Maps each caller's guid to its AudioSource. Entries are added only by GetAudioSource and
        // rebound by the string SwapActiveAudio; this class never removes them.
        this.audioSourceDictionary = new Dictionary<string, AudioSource>();
        // The group list is read once, here, so an existing instance does not see later changes to
        // the XML.
        this.audioGroupList = AudioManagerFileUtil.ReadXML();
    }

    /// <summary>
    /// インスタンス.
    /// </summary>
    public static AudioManager instance
    {
        get
        {
            // The constructor runs on the first access, and the group XML is loaded at that
            // moment.
            return _instance ?? (_instance = new AudioManager());
        }
    }

    /// <summary>
    /// コンテナー（オーディオソースの親）の作成します.
    /// </summary>
    private void CreateContainers()
    {
        this.containerMain = new GameObject("AudioContainer").transform;
        this.containerBGM = new GameObject("ContainerBGM").transform;
        this.containerBGS = new GameObject("ContainerBGS").transform;
        this.containerMFX = new GameObject("ContainerMFX").transform;
        this.containerSFX = new GameObject("ContainerSFX").transform;

        // Parenting all four type containers under containerMain lets the single DontDestroyOnLoad
        // call below keep the whole tree alive across scene loads.
        this.containerBGM.parent = this.containerSFX.parent = this.containerMFX.parent = this.containerBGS.parent = this.containerMain;

        // Each level gets its own AudioVolumeUtil, so the SetVolume overloads can address the
        // main, type, group and source levels separately.
        this.containerMain.gameObject.AddComponent<AudioVolumeUtil>();
        this.containerBGM.gameObject.AddComponent<AudioVolumeUtil>();
        this.containerBGS.gameObject.AddComponent<AudioVolumeUtil>();
        this.containerMFX.gameObject.AddComponent<AudioVolumeUtil>();
        this.containerSFX.gameObject.AddComponent<AudioVolumeUtil>();
        UnityEngine.Object.DontDestroyOnLoad(this.containerMain.gameObject);
    }

    /// <summary>
    /// 再生します.
    /// </summary>
    /// <param name="guid">識別子.</param>
    /// <param name="volume">ボリューム.</param>
    /// <param name="audioClip">オーディオクリップ.</param>
    public void Play(string guid, float volume, AudioClip audioClip)
    {
        // Without a type or group, the clip is routed to the default SFX group. With the default
        // groups it therefore neither loops nor changes the BGM or MFX active keys.
        this.Play(guid, volume, audioClip, SoundType.SFX);
    }

    /// <summary>
    /// 再生します.
    /// </summary>
    /// <param name="guid">識別子.</param>
    /// <param name="volume">ボリューム.</param>
    /// <param name="audioClip">オーディオクリップ.</param>
    /// <param name="soundType">音種.</param>
    public void Play(string guid, float volume, AudioClip audioClip, SoundType soundType)
    {
        AudioGroup audioGroup = null;
        // Each branch uses SingleOrDefault, which throws InvalidOperationException if two groups
        // share the default name. If no group is found, the call is silently ignored.
        switch(soundType)
        {
            case SoundType.BGM:
                audioGroup = this.audioGroupList.SingleOrDefault(group => group.name == defaultGroupNameBGM);
                break;
            case SoundType.BGS:
                audioGroup = this.audioGroupList.SingleOrDefault(group => group.name == defaultGroupNameBGS);
                break;
            case SoundType.MFX:
                audioGroup = this.audioGroupList.SingleOrDefault(group => group.name == defaultGroupNameMFX);
                break;
            case SoundType.SFX:
                audioGroup = this.audioGroupList.SingleOrDefault(group => group.name == defaultGroupNameSFX);
                break;
        }
        if(audioGroup != null)
        {
            this.Play(guid, volume, audioClip, audioGroup);
        }
    }

    /// <summary>
    /// 再生します.
    /// </summary>
    /// <param name="guid">識別子.</param>
    /// <param name="volume">ボリューム.</param>
    /// <param name="audioClip">オーディオクリップ.</param>
    /// <param name="audioGroup">オーディオグループ.</param>
    public void Play(string guid, float volume, AudioClip audioClip, AudioGroup audioGroup)
    {
        // A null clip or group makes the call a no-op before any container or source is created.
        if(audioClip == null || audioGroup == null)
            return;
        if(this.containerMain == null)
            this.CreateContainers();

        AudioSource audioSource;
        // Reusing the source stored under guid means replaying the same id replaces its clip
        // rather than creating a second source.
        if(this.audioSourceDictionary.ContainsKey(guid))
            audioSource = this.audioSourceDictionary[guid];
        else
            audioSource = this.GetAudioSource(guid, audioGroup);

        audioSource.clip = audioClip;
        // Looping follows the resolved group's own groupType, not the SoundType that chose it: BGM
        // and BGS groups loop, while MFX and SFX groups play once.
        audioSource.loop = (audioGroup.groupType == SoundType.BGM || audioGroup.groupType == SoundType.BGS) ? true : false;
        // The caller's volume goes to the source-level AudioVolumeUtil, below the group and type
        // levels.
        audioSource.GetComponent<AudioVolumeUtil>().UpdateVolume(volume);

        // This is cleared when the requested clip is already playing on the active source. In that
        // case the existing playback is kept and audioSource.Play is not called.
        bool isPlayAudio = true;
        // switch active source
        string activeKey = null;
        // Only BGM and MFX have an active key. For BGS and SFX, activeKey stays null and so does
        // activeAudioSource; the checks below reach the fallback with nothing to stop, and the
        // source simply plays.
        switch(audioGroup.groupType)
        {
            case SoundType.BGM:
                activeKey = this.activeBGMKey;
                break;
            case SoundType.MFX:
                activeKey = this.activeMFXKey;
                break;
        }
        AudioSource activeAudioSource = null;
        // A non-empty activeKey was stored by an earlier Play of the same type. Dictionary entries
        // are never removed in this class, so the lookup finds it.
        if(!string.IsNullOrEmpty(activeKey))
            activeAudioSource = this.audioSourceDictionary[activeKey];

        // AudioComponentUtil is optional on a source. When either side lacks it, or the two
        // disagree on isUI, the plain AudioSource comparison after this block is used instead.
        AudioComponentUtil audioComponentUtil = audioSource.GetComponent<AudioComponentUtil>();
        AudioComponentUtil activeAudioComponentUtil = null;
        if(activeAudioSource != null)
            activeAudioComponentUtil = activeAudioSource.GetComponent<AudioComponentUtil>();
        bool error = false;
        if(audioComponentUtil != null && activeAudioComponentUtil != null)
        {
            if(audioComponentUtil.isUI == false && activeAudioComponentUtil.isUI == false)
            {
                if(audioComponentUtil.audioComponent != null && activeAudioComponentUtil.audioComponent != null)
                {
                    AudioComponent audioCompnent1 = audioComponentUtil.audioComponent;
                    AudioComponent audioCompnent2 = activeAudioComponentUtil.audioComponent;
                    // Active Source is playing
                    if(audioCompnent2 != null && audioCompnent2.isPlaying == true)
                    {
                        // same track
                        if(audioClip.name == audioCompnent2.audioClip.name)
                        {
                            // After the swap, the already-playing source answers to component 1's
                            // guid and the idle source to component 2's. The ResetAudio that
                            // follows therefore applies to component 2, which is now bound to the
                            // source that was never started.
                            this.SwapActiveAudio(audioCompnent1, audioCompnent2);
                            isPlayAudio = false;
                        }
                        // reset current active source
                        audioCompnent2.ResetAudio();
                    }
                }
                else
                    error = true;
            }
            else if(audioComponentUtil.isUI == true && activeAudioComponentUtil.isUI == true)
            {
                // Unlike the non-UI branch, missing UI components here leave error false, so the
                // active source is neither swapped nor stopped.
                if(audioComponentUtil.uiAudioComponent != null && activeAudioComponentUtil.uiAudioComponent != null)
                {
                    UIAudioComponent audioCompnent1 = audioComponentUtil.uiAudioComponent;
                    UIAudioComponent audioCompnent2 = activeAudioComponentUtil.uiAudioComponent;
                    // Active Source is playing
                    if(audioCompnent2 != null && audioCompnent2._isPlaying == true)
                    {
                        // same track
                        if(audioClip.name == audioCompnent2.audioClip.name)
                        {
                            // This is the same exchange as the non-UI branch through the
                            // UIAudioComponent overload. The Stop that follows is called on
                            // component 2, which after the swap is bound to the idle source.
                            this.SwapActiveAudio(audioCompnent1, audioCompnent2);
                            isPlayAudio = false;
                        }
                        // reset current active source
                        audioCompnent2.Stop();
                    }
                }
            }
            else
                error = true;
        }
        else
            error = true;

        // This fallback runs when component data is missing or mixed, and it compares clip names
        // directly on the AudioSources.
        if(error)
        {
            // Active Source is playing
            if(activeAudioSource != null && activeAudioSource.isPlaying == true)
            {
                // same track
                if(audioClip.name == activeAudioSource.clip.name)
                {
                    // Example: BGM clip "A" plays under key k1 and Play(k2, clip "A") arrives.
                    // After the swap, k2 maps to the playing source and k1 to the new idle one, so
                    // the Stop below halts only the idle source and "A" continues under k2. With a
                    // different clip name there is no swap, and Stop halts k1's source.
                    this.SwapActiveAudio(guid, activeKey);
                    isPlayAudio = false;
                }
                // reset current active source
                this.audioSourceDictionary[activeKey].Stop();
            }
        }

        // The new guid becomes the active key whether or not playback was restarted, so the next
        // BGM or MFX call compares against this source.
        switch(audioGroup.groupType)
        {
            case SoundType.BGM:
                this.activeBGMKey = guid;
                break;
            case SoundType.MFX:
                this.activeMFXKey = guid;
                break;
        }
        // start playing audio
        if(isPlayAudio == true)
            audioSource.Play();
    }

    /// <summary>
    /// 一時停止.
    /// </summary>
    /// <param name="guid">識別子.</param>
    public void Pause(string guid)
    {
        // Unknown guids are ignored here, as in Stop and the guid SetVolume overload.
        if(this.audioSourceDictionary.ContainsKey(guid))
        {
            this.audioSourceDictionary[guid].Pause();
        }
    }

    /// <summary>
    /// 停止.
    /// </summary>
    /// <param name="guid">識別子.</param>
    public void Stop(string guid)
    {
        if(this.audioSourceDictionary.ContainsKey(guid))
        {
            this.audioSourceDictionary[guid].Stop();
        }
    }

    /// <summary>
    /// 全体のボリュームを設定します.
    /// </summary>
    /// <param name="volume">ボリューム.</param>
    public void SetVolume(float volume)
    {
        AudioManager.volumeMain = volume;
        // The containers are created here if no sound has played yet.
        if(this.containerMain == null)
            this.CreateContainers();
        // Only the main container's AudioVolumeUtil receives the new level.
        this.containerMain.GetComponent<AudioVolumeUtil>().UpdateVolume(AudioManager.volumeMain);
    }

    /// <summary>
    /// SoundTypeと対応するボリュームを設定します.
    /// </summary>
    /// <param name="volume">ボリューム.</param>
    /// <param name="soundChanel">SoundTypeのチャネル.</param>
    public void SetVolume(float volume, SoundType soundChanel)
    {
        // This needs the containers to exist. BGS has no active key but
        // still has its own volume container.
        switch(soundChanel)
        {
            // Each case stores the level in the matching static and pushes it to that type's
            // container. Group and source containers below it are not updated directly.
            case SoundType.BGM:
                AudioManager.volumeBGM = volume;
                this.containerBGM.GetComponent<AudioVolumeUtil>().UpdateVolume(AudioManager.volumeBGM);
                break;
            case SoundType.BGS:
                AudioManager.volumeBGS = volume;
                this.containerBGS.GetComponent<AudioVolumeUtil>().UpdateVolume(AudioManager.volumeBGS);
                break;
            case SoundType.MFX:
                AudioManager.volumeMFX = volume;
                this.containerMFX.GetComponent<AudioVolumeUtil>().UpdateVolume(AudioManager.volumeMFX);
                break;
            case SoundType.SFX:
                AudioManager.volumeSFX = volume;
                this.containerSFX.GetComponent<AudioVolumeUtil>().UpdateVolume(AudioManager.volumeSFX);
                break;
        }
    }

    /// <summary>
    /// SoundTypeと対応オーディオグループのボリュームを設定します.
    /// </summary>
    /// <param name="volume">ボリューム.</param>
    /// <param name="audioGroup">オーディオグループ.</param>
    public void SetVolume(float volume, AudioGroup audioGroup)
    {
        // A single group's volume lives on its group container, which GetAudioSource names after
        // the group's guid.
        Transform container = null;
        switch(audioGroup.groupType)
        {
            case SoundType.BGM:
                container = this.containerBGM;
                break;
            case SoundType.BGS:
                container = this.containerBGS;
                break;
            case SoundType.MFX:
                container = this.containerMFX;
                break;
            case SoundType.SFX:
                container = this.containerSFX;
                break;
        }
        // The container is null before CreateContainers has run, so until then the call is
        // ignored.
        if(container == null)
            return;
        // A group container exists only once a source of that group has been created. Before that,
        // the volume given here is dropped, and later creation starts from the listed group's
        // stored volume instead.
        Transform groupContainer = container.FindChild(audioGroup.guid);
        if(groupContainer == null)
            return;
        groupContainer.GetComponent<AudioVolumeUtil>().UpdateVolume(volume);
    }

    /// <summary>
    /// オーディオソースと対応のボリュームを設定します.
    /// </summary>
    /// <param name="volume">ボリューム.</param>
    /// <param name="audioSourceGuid">オーディオソースの識別子.</param>
    public void SetVolume(float volume, string audioSourceGuid)
    {
        if(this.audioSourceDictionary.ContainsKey(audioSourceGuid))
        {
            this.audioSourceDictionary[audioSourceGuid].gameObject.GetComponent<AudioVolumeUtil>().UpdateVolume(volume);
        }
    }

    /// <summary>
    /// オーディオソースを取得します.
    /// </summary>
    /// <returns>オーディオソース.</returns>
    /// <param name="guid">識別子.</param>
    /// <param name="audioGroup">オーディオグループ.</param>
    public AudioSource GetAudioSource(string guid, AudioGroup audioGroup)
    {
        // Known ids return their existing source, so the group argument has no effect for them.
        if(this.audioSourceDictionary.ContainsKey(guid))
            return this.audioSourceDictionary[guid];

        if(this.containerMain == null)
            this.CreateContainers();

        // The type container is picked from the caller's group before that group is resolved
        // against the list. A group matched by guid or name to a listed group of another type is
        // still placed under the caller's type.
        Transform container = null;
        switch(audioGroup.groupType)
        {
        case SoundType.BGM:
            container = this.containerBGM;
            break;
        case SoundType.BGS:
            container = this.containerBGS;
            break;
        case SoundType.MFX:
            container = this.containerMFX;
            break;
        case SoundType.SFX:
            container = this.containerSFX;
            break;
        }

        // Groups are resolved in this order: same guid (SingleOrDefault, so duplicate guids
        // throw), then the first group with the same name, then the default SFX group. If even
        // that is missing, no source is created and null is returned.
        AudioGroup findGroup = null;
        if (audioGroup != null)
        {
            findGroup = this.audioGroupList.SingleOrDefault(group => group.guid == audioGroup.guid);

            if(findGroup == null)
                findGroup = this.audioGroupList.FirstOrDefault(group => group.name == audioGroup.name);
        }
        
        if (findGroup == null)
        {
            findGroup = this.audioGroupList.SingleOrDefault(group => group.name == defaultGroupNameSFX);
        }
        if (findGroup == null)
        {
            return null;
        }
        audioGroup = findGroup;

        // Group containers are named by group guid and source objects by the caller's guid. That
        // naming is what FindChild relies on here and in SetVolume(float, AudioGroup).
        Transform groupContainer = container.FindChild(audioGroup.guid);
        if(groupContainer == null)
        {
            groupContainer = new GameObject(audioGroup.guid).transform;
            groupContainer.parent = container;
            // A new group container starts at the listed group's stored volume.
            groupContainer.gameObject.AddComponent<AudioVolumeUtil>().UpdateVolume(audioGroup.volume);
        }
        Transform audioContainer = groupContainer.FindChild(guid);
        AudioSource audioSource;
        // If a child with this name already exists, its AudioSource is reused and only the
        // dictionary entry is added.
        if(audioContainer == null)
        {
            audioContainer = new GameObject(guid).transform;
            audioContainer.parent = groupContainer;
            audioContainer.gameObject.AddComponent<AudioVolumeUtil>().UpdateVolume();
            audioSource = audioContainer.gameObject.AddComponent<AudioSource>();
            // With playOnAwake off, the source stays silent until Play calls audioSource.Play.
            audioSource.playOnAwake = false;

            audioSource.maxDistance = 1f;
        }
        else
            audioSource = audioContainer.GetComponent<AudioSource>();

        // Dictionary.Add throws on a duplicate key, which the ContainsKey check at the start of
        // this method rules out.
        this.audioSourceDictionary.Add(guid, audioSource);
        return audioSource;
    }

    /// <summary>
    /// 交換の2つのオーディオ.
    /// </summary>
    /// <param name="audioComponent1">オーディオコンポネント.</param>
    /// <param name="audioComponent2">オーディオコンポネント.</param>
    private void SwapActiveAudio(UIAudioComponent audioComponent1, UIAudioComponent audioComponent2)
    {
        // The key swap comes first, so the two lookups below return the sources in their new
        // roles. Source 1 is the one that previously answered to component 2's guid.
        this.SwapActiveAudio(audioComponent1.guid, audioComponent2.guid);

        AudioSource audioSource1 = this.audioSourceDictionary[audioComponent1.guid];
        AudioSource audioSource2 = this.audioSourceDictionary[audioComponent2.guid];
        // Each component's mute and volume are copied onto the AudioVolumeUtil of the source it
        // now owns, and the AudioComponentUtil link is rebound, keeping component and source
        // paired after the exchange.
        AudioVolumeUtil volumeUtil = audioSource1.gameObject.GetComponent<AudioVolumeUtil>();
        volumeUtil.mute = audioComponent1.mute;
        volumeUtil.volume = audioComponent1.volume;
        volumeUtil.UpdateVolume();
        volumeUtil = audioSource2.gameObject.GetComponent<AudioVolumeUtil>();
        volumeUtil.mute = audioComponent2.mute;
        volumeUtil.volume = audioComponent2.volume;
        volumeUtil.UpdateVolume();
        AudioComponentUtil audioComponentUtil = audioSource1.GetComponent<AudioComponentUtil>();
        audioComponentUtil.uiAudioComponent = audioComponent1;
        audioComponentUtil = audioSource2.GetComponent<AudioComponentUtil>();
        audioComponentUtil.uiAudioComponent = audioComponent2;

        // timeCount is seeded from the playback position of each newly paired source, so component
        // 1 starts from where the running track already is.
        audioComponent1.timeCount = audioSource1.time;
        audioComponent2.timeCount = audioSource2.time;
    }

    /// <summary>
    /// 交換の2つのオーディオ.
    /// </summary>
    /// <param name="audioComponent1">オーディオコンポネント.</param>
    /// <param name="audioComponent2">オーディオコンポネント.</param>
    private void SwapActiveAudio(AudioComponent audioComponent1, AudioComponent audioComponent2)
    {
        // This follows the same sequence as the UIAudioComponent overload, but rebinds the
        // audioComponent field instead of uiAudioComponent.
        this.SwapActiveAudio(audioComponent1.guid, audioComponent2.guid);

        AudioSource audioSource1 = this.audioSourceDictionary[audioComponent1.guid];
        AudioSource audioSource2 = this.audioSourceDictionary[audioComponent2.guid];
        AudioVolumeUtil volumeUtil = audioSource1.gameObject.GetComponent<AudioVolumeUtil>();
        volumeUtil.mute = audioComponent1.mute;
        volumeUtil.volume = audioComponent1.volume;
        volumeUtil.UpdateVolume();
        volumeUtil = audioSource2.gameObject.GetComponent<AudioVolumeUtil>();
        volumeUtil.mute = audioComponent2.mute;
        volumeUtil.volume = audioComponent2.volume;
        volumeUtil.UpdateVolume();
        AudioComponentUtil audioComponentUtil = audioSource1.GetComponent<AudioComponentUtil>();
        audioComponentUtil.audioComponent = audioComponent1;
        audioComponentUtil = audioSource2.GetComponent<AudioComponentUtil>();
        audioComponentUtil.audioComponent = audioComponent2;

        audioComponent1.timeCount = audioSource1.time;
        audioComponent2.timeCount = audioSource2.time;
    }

    /// <summary>
    /// Exchanges which AudioSource each of two keys maps to. The GameObjects are renamed to their
    /// new keys and each is moved into the group container of the key it now answers to, so
    /// name-based FindChild lookups still match. Volumes are then recomputed because each source
    /// now sits under a different parent chain.
    /// </summary>
    private void SwapActiveAudio(string activeSourrceKey1, string activeSourceKey2)
    {
        AudioSource audioSource1 = this.audioSourceDictionary[activeSourrceKey1];
        AudioSource audioSource2 = this.audioSourceDictionary[activeSourceKey2];
        AudioSource swapAudioSource = audioSource2;
        AudioSource swapAudioSource2 = audioSource1;

        this.audioSourceDictionary[activeSourrceKey1] = swapAudioSource;
        this.audioSourceDictionary[activeSourceKey2] = swapAudioSource2;
        swapAudioSource.gameObject.name = activeSourrceKey1;
        swapAudioSource2.gameObject.name = activeSourceKey2;
        // Parents are read before any reparenting. Since swapAudioSource is audioSource2, it moves
        // into audioSource1's former container and vice versa.
        Transform container1 = audioSource1.transform.parent;
        Transform container2 = audioSource2.transform.parent;
        swapAudioSource.transform.parent = container1;
        swapAudioSource2.transform.parent = container2;
        AudioVolumeUtil volumeUtil = swapAudioSource.gameObject.GetComponent<AudioVolumeUtil>();
        volumeUtil.UpdateVolume();
        volumeUtil = swapAudioSource2.gameObject.GetComponent<AudioVolumeUtil>();
        volumeUtil.UpdateVolume();
    }
}
