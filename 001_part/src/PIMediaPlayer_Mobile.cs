using System;
using UnityEngine;

/// <summary>
/// The Media Player class is a mobile platform exclusive component. In case of the Web platform the method's
/// are provided via the UnifyMediaPlayer.cs class to manage the HTML5 player functionality.
/// A gameobject consisting of the MediaPlayerCtrl.cs component executes the video player methods.
/// </summary>
public class PIMediaPlayer_Mobile : PIMediaPlayer
{
    /// <summary>
    /// Unlike the other platform classes these events are per instance, so handlers must subscribe
    /// to the player they control.
    /// </summary>
    public event EventHandler<EventArgs> PlayRequest
    {
        add { PlayInvoker += value; }
        remove { PlayInvoker -= value; }
    }
    public event EventHandler<EventArgs> PauseRequest
    {
        add { PauseInvoker += value; }
        remove { PauseInvoker -= value; }
    }
    public event EventHandler<EventArgs> StopRequest
    {
        add { StopInvoker += value; }
        remove { StopInvoker -= value; }
    }
    public event EventHandler<MediaPlayerRequestArgs> LoadRequest
    {
        add { LoadInvoker += value; }
        remove { LoadInvoker -= value; }
    }
    public event EventHandler<EventArgs> UnLoadRequest
    {
        add { UnLoadInvoker += value; }
        remove { UnLoadInvoker -= value; }
    }
    public event EventHandler<MediaPlayerRequestArgs> SeekRequest
    {
        add { SeekInvoker += value; }
        remove { SeekInvoker -= value; }
    }
    public event EventHandler<MediaPlayerRequestArgs> SeekPositionRequest
    {
        add { SeekPositionInvoker += value; }
        remove { SeekPositionInvoker -= value; }
    }
    public event EventHandler<MediaPlayerRequestArgs> DurationRequest
    {
        add { DurationInvoker += value; }
        remove { DurationInvoker -= value; }
    }
    public event EventHandler<MediaPlayerRequestArgs> LoopRequest
    {
        add { LoopInvoker += value; }
        remove { LoopInvoker -= value; }
    }
    public event EventHandler<MediaPlayerRequestArgs> AutoPlayRequest
    {
        add { AutoPlayInvoker += value; }
        remove { AutoPlayInvoker -= value; }
    }
    public event EventHandler<MediaPlayerRequestArgs> FilePathRequest
    {
        add { FilePathInvoker += value; }
        remove { FilePathInvoker -= value; }
    }
    public event EventHandler<MediaPlayerRequestArgs> TargetMaterialRequest
    {
        add { TargetMaterialInvoker += value; }
        remove { TargetMaterialInvoker -= value; }
    }

    EventHandler<EventArgs> PlayInvoker;
    EventHandler<EventArgs> PauseInvoker;
    EventHandler<EventArgs> StopInvoker;
    EventHandler<MediaPlayerRequestArgs> LoadInvoker;
    EventHandler<EventArgs> UnLoadInvoker;
    EventHandler<MediaPlayerRequestArgs> SeekInvoker;
    EventHandler<MediaPlayerRequestArgs> SeekPositionInvoker;
    EventHandler<MediaPlayerRequestArgs> DurationInvoker;
    EventHandler<MediaPlayerRequestArgs> LoopInvoker;
    EventHandler<MediaPlayerRequestArgs> AutoPlayInvoker;
    EventHandler<MediaPlayerRequestArgs> FilePathInvoker;
    EventHandler<MediaPlayerRequestArgs> TargetMaterialInvoker;

    /// <summary>
    /// Tells the media player to play.
    /// </summary>
    public override void Play()
    {
        if (PlayInvoker != null)
            PlayInvoker(this, EventArgs.Empty);
    }

    /// <summary>
    /// Tells the media player to pause.
    /// </summary>
    public override void Pause()
    {
        if (PauseInvoker != null)
            PauseInvoker(this, EventArgs.Empty);
    }

    /// <summary>
    /// Tells the media player to resume. This is same as Play but without resetting things.
    /// </summary>
    public override void Resume()
    {
        // Resume raises the same event as Play, so handlers cannot tell the two apart.
        if (PlayInvoker != null)
            PlayInvoker(this, EventArgs.Empty);
    }

    /// <summary>
    /// Tells the media player to stop. This should be same as pause but with the current time set to 0.
    /// </summary>
    public override void Stop()
    {
        if (StopInvoker != null)
            StopInvoker(this, EventArgs.Empty);
    }

    /// <summary>
    /// Tells a media player to load a specific resource.
    /// </summary>
    public override void Load(string newFilePath)
    {
        // Load and SetFilePath both send a path, but through separate events that may be handled
        // differently.
        if (LoadInvoker != null)
            LoadInvoker(this, new MediaPlayerRequestArgs(newFilePath));
    }

    /// <summary>
    /// Tells the media player to unload the current resource. This usually releases native media player objects.
    /// </summary>
    public override void UnLoad()
    {
        if (UnLoadInvoker != null)
            UnLoadInvoker(this, EventArgs.Empty);
    }

    /// <summary>
    /// Tells the media player to seek to a particular timestamp in seconds. Like START 1, jump to the next second, etc.
    /// </summary>
    /// <param name="iSeek">ISeek.</param>
    public override void SeekTo(int iSeek)
    {
        if (SeekInvoker != null)
            SeekInvoker(this, new MediaPlayerRequestArgs(iSeek));
    }

	/// <summary>
	/// Gets the current media players seek position.
	/// </summary>
	/// <returns>The seek position.</returns>
	public override int GetSeekPosition()
    {
        // Request and response: the args start with null, and a handler answers by writing the
        // result into obj.
        MediaPlayerRequestArgs seekArgs = new MediaPlayerRequestArgs(null);
        if (SeekPositionInvoker != null)
            SeekPositionInvoker(this, seekArgs);
        
		// No subscriber or no answer gives 0. The cast unboxes, so a handler must store an int,
		// and any other boxed type throws InvalidCastException.
		return seekArgs.obj == null ? 0 : (int)seekArgs.obj;
    }

	/// <summary>
	/// Gets the media players total duration in second
	/// </summary>
	/// <returns>The total duration.</returns>
	public override int GetDuration()
    {
        MediaPlayerRequestArgs args = new MediaPlayerRequestArgs(null);
        if (DurationInvoker != null)
            DurationInvoker(this, args);

        // No answer gives -1, unlike the 0 from GetSeekPosition, so an unknown duration is
        // distinguishable from a zero-length one.
        return args.obj == null ? -1 : (int)args.obj;
    }

	/// <summary>
	/// Set whether the media player should loop or play just once.
	/// </summary>
	/// <param name="loop">If set to <c>true</c> loop.</param>
	public override void SetLoop(bool loop)
    {
        if (LoopInvoker != null)
            LoopInvoker(this, new MediaPlayerRequestArgs(loop));
    }

    /// <summary>
    /// Sends the flag as a boxed bool; it has no effect without a subscriber.
    /// </summary>
    public override void SetAutoPlay(bool autoPlay)
    {
        if (AutoPlayInvoker != null)
            AutoPlayInvoker(this, new MediaPlayerRequestArgs(autoPlay));
    }

    /// <summary>
    /// Assigns a new video file by path
    /// </summary>
    public override void SetFilePath(string filePath)
    {
        if (FilePathInvoker != null)
            FilePathInvoker(this, new MediaPlayerRequestArgs(filePath));
    }

	/// <summary>
	/// Sets the target material for the media players video. So the mapping is set to the gameobject instead of the 3D plane.
	/// </summary>
	/// <param name="target">Target.</param>
    public override void SetTargetMaterial(GameObject target)
    {
        if (TargetMaterialInvoker != null)
            TargetMaterialInvoker(this, new MediaPlayerRequestArgs(target));

    }
}

/// <summary>
/// The MediaPlayerRequestArgs is used to trigger media player operations. The return type is via
/// reference of the passed instance value.
/// </summary>
public class MediaPlayerRequestArgs: EventArgs
{
    /// <summary>
    /// The setter is public so handlers can write results back. obj holds a string, int, bool or
    /// GameObject depending on which event carries it.
    /// </summary>
    public object obj { get; set; }

    public MediaPlayerRequestArgs(object obj)
    {
        this.obj = obj;
    }
}
