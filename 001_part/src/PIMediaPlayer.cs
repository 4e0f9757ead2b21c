/*
 * Abstract media player component. Subclasses implement playback control and call OnEnd, OnReady
 * or OnError, which raise the public events to any subscribers. The events are backed by protected
 * delegate fields, so subclasses can also invoke them directly.
 */
using System;
using UnityEngine;

/// <summary>
/// A cross-platform media player class
/// </summary>
public abstract class PIMediaPlayer : MonoBehaviour
{
    /// <summary>
    /// Backing delegates for the events below; each stays null until a handler subscribes.
    /// </summary>
    protected EventHandler<EventArgs> StopEventInvoker;
    protected EventHandler<EventArgs> ReadyEventInvoker;
    protected EventHandler<MediaPlayerErrorArgs> ErrorEventInvoker;

    public event EventHandler<EventArgs> StopEvent
    {
        add { StopEventInvoker += value; }
        remove { StopEventInvoker -= value; }
    }

    public event EventHandler<EventArgs> ReadyEvent
    {
        add { ReadyEventInvoker += value; }
        remove { ReadyEventInvoker -= value; }
    }

    public event EventHandler<MediaPlayerErrorArgs> ErrorEvent
    {
        add { ErrorEventInvoker += value; }
        remove { ErrorEventInvoker -= value; }
    }

    /// <summary>
    /// Raises StopEvent with empty args; does nothing when no handler is attached.
    /// </summary>
    public void OnEnd()
    {
        if (StopEventInvoker != null)
        {
            StopEventInvoker(this, EventArgs.Empty);
        }
    }

    public void OnReady()
    {
        if (ReadyEventInvoker != null)
        {
            ReadyEventInvoker(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The error is logged even when no handler is attached.
    /// </summary>
    public void OnError(ErrorType errType)
    {
        UnifyDebugger.Log("PIMediaPlayer.OnError: " + errType);
        if (ErrorEventInvoker != null)
        {
            ErrorEventInvoker(this, new MediaPlayerErrorArgs(errType));
        }
    }

    /// <summary>
    /// Explicit values tie each name to a fixed integer.
    /// </summary>
    public enum ErrorType
    {
        UNKNOWN = 0,
        INTERNAL = 1, NOT_FOUND = 2, UNSUPPORTED = 3,
        TIMEOUT = 4, NO_INTERNET_CONNECTION = 5
    };

    public abstract void Play();

    public abstract void Pause();

    public abstract void Resume();

    public abstract void Stop();

    public abstract void Load(string strFileName);

    public abstract void UnLoad();

    public abstract void SeekTo(int iSeek);

    public abstract int GetSeekPosition();

    public abstract int GetDuration();

    public abstract void SetLoop(bool loop);

    public abstract void SetAutoPlay(bool autoPlay);

    public abstract void SetFilePath(string filePath);

    public abstract void SetTargetMaterial(GameObject target);
}

/// <summary>
/// Carries the ErrorType to ErrorEvent handlers.
/// </summary>
public class MediaPlayerErrorArgs : EventArgs
{
    public MediaPlayerErrorArgs(PIMediaPlayer.ErrorType errType)
    {
        this.errType = errType;
    }

    public PIMediaPlayer.ErrorType errType { get; set;}
}
