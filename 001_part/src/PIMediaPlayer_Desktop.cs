/*
 * Plays a movie texture onto a target object's Renderer material or RawImage, with sound through
 * an AudioSource added in Awake. In the editor, Load reads the asset at the path directly.
 * Elsewhere a coroutine fetches a .lumiere file over WWW, falls back to .ogv, waits until the
 * movie is ready and raises the ready event. Update performs the first load and autoplay, hands
 * over the texture after a few frames and counts elapsed time. At the end it either restarts or
 * raises the stop event. MirrorMovieTexture reaches every MovieTexture member through reflection.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class PIMediaPlayer_Desktop : PIMediaPlayer 
{

    /* Function assumes the caller object has R/W access to the gameObject's Renderer  */
    [SerializeField]
    private GameObject targetGameObject;
    [SerializeField]
    private string filePath;
    private bool autoPlay = false;
    private bool loop = false;
    /// <summary>
    /// Seconds counted by Update while playing; it feeds GetSeekPosition and the end check, and
    /// Stop resets it.
    /// </summary>
    private float elapsedTime = 0;
    /// <summary>
    /// Set when Play is called before a movie exists, so that the coroutine starts playback once
    /// loading ends.
    /// </summary>
    private bool shouldPlay = false;
    private bool isPlaying = false;
    /// <summary>
    /// updateTexture and discardFrame together delay handing the texture to the target until a few
    /// frames after Play or after a new target is set.
    /// </summary>
    private bool updateTexture = false;
    private int discardFrame = 0;

    MirrorMovieTexture movie;

    AudioSource audioSource;

    /// <summary>
    /// True while a load is pending, so that Load skips a second request for the same path.
    /// </summary>
    private bool isLoading = false;
    /// <summary>
    /// Makes Update's initial load and autoplay run only once, on the first frame that has a
    /// non-empty path.
    /// </summary>
    private bool first = false;
    private Coroutine loadingCoroutine = null;

    public override void Play()
    {
        // When there is no movie yet, Play records the request and loads. In the editor, Load sets
        // the movie at once, so the block below still runs in this same call.
        if (movie == null)
        {
            shouldPlay = true;
            Load(filePath);
        }

        if (movie != null)
        {
            // The movie itself never loops. When loop is set, Update restarts it with Stop and
            // Play, which also resets the elapsed time.
            movie.loop = false;
            isPlaying = true;
            updateTexture = true;
            discardFrame = 0;
            movie.Play();

            if (movie.audioClip != null)
            {
                audioSource.clip = movie.audioClip;
                audioSource.loop = movie.loop;
                audioSource.Play();
            }
        }
    }

    public override void Pause()
    {
        if (movie != null)
        {
            isPlaying = false;
            movie.Pause();
            if (movie.audioClip != null)
                audioSource.Pause();
        }
    }

    public override void Resume()
    {
        Play();
    }

    public override void Stop()
    {
        if (movie != null)
        {
            // Clearing shouldPlay keeps a later load completion from starting playback.
            // elapsedTime returns to zero because the end check compares it with the duration.
            shouldPlay = false;
            elapsedTime = 0f;
            isPlaying = false;
            movie.Stop();
            if (movie.audioClip != null)
                audioSource.Stop();
        }
    }

    public override void Load(string newFilePath)
    {
        newFilePath = newFilePath.Trim();
        // A repeat of the current, trimmed path is ignored while its movie exists or is still
        // loading.
        if (newFilePath == filePath && (movie != null || isLoading))
            return;

        filePath = newFilePath;

        if (string.IsNullOrEmpty(filePath))
            return;

        isLoading = true;

        string url = string.Empty;
        // The prefix test ignores case, so any http or https address counts as streaming.
        bool isStreaming = filePath.StartsWith("http", true, CultureInfo.InvariantCulture);
        if (isStreaming)
        {
            // Keeps everything up to the last slash and swaps the extension, so .../v/clip.mp4
            // becomes .../v/clip.lumiere.
            url = filePath.Remove(filePath.LastIndexOf('/') + 1);
            url += Path.GetFileNameWithoutExtension(filePath) + ".lumiere";   

            LoadMovie (url, isStreaming);
        }
        else
        {
            // The editor branch loads synchronously through the editor asset database and raises
            // the ready event before returning.
            if(Application.isEditor)
            {
                url = filePath;
                movie = new MirrorMovieTexture (url);
                isLoading = false;

                UnifyDebugger.Log ("Movie successfully loaded from " + url);
                if (ReadyEventInvoker != null)
                    ReadyEventInvoker (this, EventArgs.Empty);
            }
            else
            //Means we are loading from appData
            {
                url = Path.GetFileNameWithoutExtension (filePath);
                url = Application.dataPath + "/StreamingAssets/video/" + ComponentUtils.FormatString(url) + ".lumiere";

                //PIMediaPlayer_Desktop uses www to try to load anything that is not streaming
                if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.WindowsPlayer)
                    url = "file:///" + url;
                LoadMovie (url, isStreaming);  //this is used for files that can't be streamed and not from the editor
            }
        }
    }

    public override void UnLoad()
    {
        // Stops any pending load first so a late coroutine cannot set the movie back after
        // unloading, and stops playback so Update no longer reads the movie. A later Load of the
        // same path then starts again.
        if (loadingCoroutine != null)
            StopCoroutine(loadingCoroutine);
        loadingCoroutine = null;
        isLoading = false;
        Stop();
        if(movie != null)
            movie.Destroy();
        movie = null;
    }

    public override void SeekTo(int iSeek)
    {
        // Not supported
    }

    /// <summary>
    /// Converts the elapsed seconds kept by Update into whole milliseconds, so 2.4567 s gives 2457.
    /// </summary>
    public override int GetSeekPosition()
    {
        // Return the time in milliseconds
        return Mathf.RoundToInt(elapsedTime*1000.0f);
    }

    /// <summary>
    /// Gives 0 when there is no movie or the duration is not positive, otherwise whole
    /// milliseconds, so 12.3456 s gives 12346.
    /// </summary>
    public override int GetDuration()
    {
        // The duration is computed when the video loads
        return Mathf.RoundToInt(movie == null || movie.duration <= 0 ? 0 : movie.duration * 1000f);
    }

    /// <summary>
    /// Only Update reads this, at the end of playback, so it can be changed while playing.
    /// </summary>
    public override void SetLoop(bool value)
    {
        loop = value;
    }
	
	/// <summary>
	/// Only consulted on Update's first run with a path, so setting it after that has no effect.
	/// </summary>
	public override void SetAutoPlay(bool value)
    {
        autoPlay = value;
    }

    public override void SetFilePath(string value)
    {
        filePath = value;
    }

    public override void SetTargetMaterial(GameObject target)
	{
		// Attention: needs the Renderer component!
		targetGameObject = target;

        // While playing, the texture hand-off is re-armed so that the new target receives the
        // texture after the usual skipped frames.
        if (movie != null && isPlaying)
        {
            updateTexture = true;
            discardFrame = 0;
        }
	}

    void Awake()
    {
        // playOnAwake is off so that nothing sounds until Play assigns the movie's clip.
        audioSource = this.gameObject.AddComponent<AudioSource>();
        audioSource.playOnAwake = false;
        audioSource.maxDistance = 1f;
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (string.IsNullOrEmpty(filePath)) return;

        if (!first)
        {
            if (movie == null) 
                Load(filePath);
            if (autoPlay)
                Play();
            first = true;
        }

        // The movie's own flag turns false at its end; the end check below needs that, so only
        // this player's flag is tested here.
        if (isPlaying)
        {
            // Discard the first frames because are poor quality
            if (updateTexture && targetGameObject != null)
            {
                // The post-increment compares 0, 1 and 2 first, so the texture is handed over on
                // the fourth frame that reaches this branch.
                if (discardFrame++ > 2)
                {
					// sharedMaterial changes the material itself, so every renderer that shares it
					// shows the movie; a target with a RawImage as well gets the texture on both.
					if(targetGameObject.GetComponent<Renderer>() != null)
						targetGameObject.GetComponent<Renderer>().sharedMaterial.mainTexture = movie.texture;
					
					if(targetGameObject.GetComponent<RawImage>() != null)
						targetGameObject.GetComponent<RawImage>().texture = movie.texture;

					updateTexture = false;
                }
            }

            // The elapsed time grows only while this player's flag is set, so Pause freezes it.
            elapsedTime += Time.deltaTime;
            // The end is reported once the time has run out and the movie has stopped by itself.
            if (elapsedTime >= movie.duration && !movie.isPlaying)
            {
                if (loop)
                {
                    Stop();
                    Play();
                }
                else
                {
                    if (StopEventInvoker != null)
                        StopEventInvoker(this, EventArgs.Empty);
                }
            }
        }
    }

    /// <summary>
    /// Only one load coroutine runs at a time: any earlier one is stopped and replaced by the new
    /// one.
    /// </summary>
    private void LoadMovie(string URL, bool isStreaming)
    {
        if (loadingCoroutine != null)
			StopCoroutine (loadingCoroutine);
		loadingCoroutine = StartCoroutine (LoadMovieCoroutine (URL, isStreaming));
    }

    private IEnumerator LoadMovieCoroutine(string URL, bool isStreaming)
    {
        UnifyDebugger.Log("Loading MovieTexture at URL " + URL);
        // The request starts at once, but the error check below runs after a fixed one-second wait
        // rather than when the request completes.
        WWW requestWWW = new WWW(URL);

        yield return new WaitForSeconds(1.0f);

        if (!string.IsNullOrEmpty(requestWWW.error))
        {
            UnifyDebugger.LogError("Could not load MovieTexture at URL " + URL + "\n" + requestWWW.error);

            // A failed .lumiere URL is retried with .ogv. The .ogv URL no longer ends in .lumiere,
            // so its failure ends with NOT_FOUND.
            if (URL.EndsWith(".lumiere")) {
                string newURL = URL.Replace(".lumiere", ".ogv");
                LoadMovie(newURL, isStreaming);
            }
            else {
                isLoading = false;
                if (ErrorEventInvoker != null)
                    ErrorEventInvoker(this, new MediaPlayerErrorArgs(ErrorType.NOT_FOUND));
            }
            yield break;
        }

        UnityEngine.Object movieTexture = null;

        PropertyInfo propInfo = typeof(WWW).GetProperty("movie", BindingFlags.Public | BindingFlags.Instance);
        if (propInfo != null)
        {
            movieTexture = (UnityEngine.Object)propInfo.GetGetMethod().Invoke(requestWWW, null);
        }

        if (movieTexture == null)
        {
			UnifyDebugger.LogError("Error while loading MovieTexture");
		
            isLoading = false;
			if (ErrorEventInvoker != null)
				ErrorEventInvoker(this, new MediaPlayerErrorArgs(ErrorType.INTERNAL));
            yield break;
        }

        movie = new MirrorMovieTexture(movieTexture);
        if (movie.movieTexture == null)
        {
			UnifyDebugger.LogError("Error while loading MovieTexture");
		
			isLoading = false;
			if (ErrorEventInvoker != null)
				ErrorEventInvoker(this, new MediaPlayerErrorArgs(ErrorType.INTERNAL));
			yield break;
        }
        // Polls readiness once a second. The movie is already assigned during this wait, while
        // isLoading stays true.
        while (!movie.isReadyToPlay)
            yield return new WaitForSeconds(1f);

        isLoading = false;

        UnifyDebugger.Log("Movie successfully loaded from " + URL);
        if (ReadyEventInvoker != null)
            ReadyEventInvoker(this, EventArgs.Empty);

        // A Play call made during loading is carried out here, once.
        if (shouldPlay)
        {
            shouldPlay = false;
            Play();
        }
    }

    /// <summary>
    /// Wraps an untyped object and reaches each MovieTexture member by name through reflection,
    /// resolving the type on every call. Exceptions are caught and logged, in which case
    /// GetProperty and CallMethod return null.
    /// </summary>
    private class MirrorMovieTexture
    {
        #region Movie support
        public MirrorMovieTexture(UnityEngine.Object movieTexture)
        {
            this.movieTexture = movieTexture;
        }

        public MirrorMovieTexture(string moviePath)
        {
            movieTexture = LoadAssetAtPath(moviePath);
        }

        public UnityEngine.Object movieTexture { get; private set; }

        public void Destroy()
        {
            movieTexture = null;
        }

        public Texture texture
        {
            get
            {
                return movieTexture as Texture;
            }
        }

        public AudioClip audioClip
        {
            get
            {
                return GetProperty("audioClip") as AudioClip;
            }
        }

        public float duration
        {
            get
            {
                return (float)GetProperty("duration");
            }
        }

        public bool isPlaying
        {
            get
            {
                return (bool)GetProperty("isPlaying");
            }
        }

        public bool isReadyToPlay
        {
            get
            {
                return (bool)GetProperty("isReadyToPlay");
            }
        }

        public bool loop
        {
            get { return (bool)GetProperty("loop"); }
            set { SetProperty("loop", value); }
        }

        public void Play()
        {
            CallMethod("Play");
        }

        public void Pause()
        {
            CallMethod("Pause");
        }

        public void Stop()
        {
            CallMethod("Stop");
        }

        private object CallMethod(string methodName, params object[] args)
        {
            object returnValue = null;
            try
            {
                // Type.GetType with an assembly-qualified name returns null when the type is
                // missing, and the next call then throws into the catch.
                System.Type type = System.Type.GetType("UnityEngine.MovieTexture, UnityEngine");
                MethodInfo method = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance);
                if (method != null)
                {
                    returnValue = method.Invoke(movieTexture, args);
                }
            }
            catch (System.Exception e)
            {
                UnifyDebugger.LogError(e.Message + "\n" + e.StackTrace);
            }
            return returnValue;
        }

        private object GetProperty(string propertyName)
        {
            object value = null;
            try
            {
                System.Type type = System.Type.GetType("UnityEngine.MovieTexture, UnityEngine");
                PropertyInfo propertyInfo = type.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
                if (propertyInfo != null)
                {
                    value = propertyInfo.GetValue(movieTexture, null);
                }
            }
            catch (System.Exception e)
            {
                UnifyDebugger.LogError(e.Message + "\n" + e.StackTrace);
            }
            return value;
        }

        private void SetProperty(string propertyName, object value)
        {
            try
            {
                System.Type type = System.Type.GetType("UnityEngine.MovieTexture, UnityEngine");
                PropertyInfo propertyInfo = type.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
                if (propertyInfo != null)
                {
                    propertyInfo.SetValue(movieTexture, value, null);
                }
            }
            catch (System.Exception e)
            {
                UnifyDebugger.LogError(e.Message + "\n" + e.StackTrace);
            }
        }

        /// <summary>
        /// Calls the editor's static AssetDatabase.LoadAssetAtPath(string, Type) through
        /// reflection, asking for a MovieTexture. The UnityEditor assembly is loaded by name, so
        /// this resolves only where that assembly exists.
        /// </summary>
        public UnityEngine.Object LoadAssetAtPath(string path)
        {
            UnityEngine.Object returnValue = null;
            try
            {
                Assembly assembly = Assembly.Load("UnityEditor");
                System.Type type = assembly.GetType("UnityEditor.AssetDatabase");
                MethodInfo method = type.GetMethod("LoadAssetAtPath", new System.Type[] { typeof(string), typeof(System.Type) });
                returnValue = (UnityEngine.Object)method.Invoke(null, new object[] { path, System.Type.GetType("UnityEngine.MovieTexture, UnityEngine") });
            }
            catch (System.Exception e)
            {
                UnifyDebugger.LogError(e.Message + "\n" + e.StackTrace);
            }

            if (returnValue == null)
            {
                UnifyDebugger.LogError("Could not load MovieTexture at path " + path);
            }

            return returnValue;
        }
        #endregion
    }
}
