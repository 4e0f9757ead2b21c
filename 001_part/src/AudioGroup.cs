using System;

/// <summary>
/// Serializable so groups can be stored with their name, guid, volume and type.
/// </summary>
[Serializable]
public class AudioGroup {
    public string name;             //!< Name of the audio group.
    public string guid;             //!< Guid of the audio group.
    public float volume;            //!< Audio volume of the group.
    public AudioManager.SoundType groupType;                //!< Type of sound.

    public AudioGroup(string guid, string name, float volume, AudioManager.SoundType groupType)
    {
        this.guid = guid;
        this.name = name;
        this.volume = volume;
        this.groupType = groupType;
    }
}
