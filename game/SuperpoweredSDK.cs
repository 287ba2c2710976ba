using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The mp3 player the rhythm is timed by: loads a song, keeps a seekable position that advances
/// with game time and speed, fades the volume on play and pause, and knows the song's length.
/// </summary>
public class SuperpoweredSDK : MonoBehaviour
{
    public static SuperpoweredSDK instance;
    [HideInInspector]
    public float musicLength;

    string loadedPath;
    AudioClip clip;
    bool ready;
    bool playing;
    float position;
    float speed = 1f;
    float level = 1f;
    float volume = 1f;
    float fadeFrom;
    float fadeTo;
    float fadeTime;
    float fadeLeft;
    Coroutine loading;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != null)
        {
            Destroy(gameObject);
        }
    }

    void Update()
    {
        if (playing)
        {
            // Paused game time (timeScale 0) holds the music too.
            position += Time.deltaTime * speed;
            if (musicLength > 0 && position >= musicLength)
            {
                position = musicLength;
                playing = false;
            }
        }
        if (fadeLeft > 0)
        {
            fadeLeft -= Time.deltaTime;
            volume = Mathf.Lerp(fadeTo, fadeFrom, fadeLeft / fadeTime);
            if (fadeLeft <= 0 && fadeTo <= 0)
            {
                playing = false;
            }
        }
    }

    /// <summary>
    /// Starts loading path (a local file); IsReady turns true when it is loaded. preview marks the
    /// home-screen music; autoPlay starts it at once.
    /// </summary>
    public void LoadMusic(string path, bool autoPlay, bool preview)
    {
        if (path == loadedPath && ready)
        {
            if (autoPlay)
            {
                SmoothPlay(0f);
            }
            return;
        }
        if (loading != null)
        {
            StopCoroutine(loading);
        }
        ready = false;
        playing = false;
        position = 0;
        loadedPath = path;
        loading = StartCoroutine(Load(path, autoPlay));
    }

    IEnumerator Load(string path, bool autoPlay)
    {
        WWW www = new WWW("file://" + path);
        yield return www;
        if (www.error == null)
        {
            clip = www.GetAudioClip(false, false);
            UpdateMusicLength();
            ready = true;
            if (autoPlay)
            {
                SmoothPlay(0f);
            }
        }
        else
        {
            Debug.LogError("Music load failed: " + path + " " + www.error);
        }
        loading = null;
    }

    public bool IsReady()
    {
        return ready;
    }

    public bool IsPlaying()
    {
        return playing;
    }

    public float GetPosition()
    {
        return position;
    }

    /// <summary>
    /// Seeks to seconds; pause also stops the music there.
    /// </summary>
    public void SetPosition(float seconds, bool pause = false)
    {
        position = Mathf.Max(0, seconds);
        if (pause)
        {
            playing = false;
        }
    }

    public void SetSpeed(float speed)
    {
        this.speed = speed;
    }

    public void SetVolume(float volume)
    {
        level = volume;
        this.volume = volume;
        fadeLeft = 0;
    }

    /// <summary>
    /// Plays from the current position, fading in over time seconds.
    /// </summary>
    public void SmoothPlay(float time)
    {
        if (!ready)
        {
            return;
        }
        playing = true;
        Fade(0f, level, time);
    }

    /// <summary>
    /// Fades out over time seconds, then pauses. hold stops the position at once, so it reads the
    /// pause point while the sound fades.
    /// </summary>
    public void SmoothPause(float time, bool hold = false)
    {
        if (hold)
        {
            playing = false;
        }
        Fade(volume, 0f, time);
        if (time <= 0)
        {
            playing = false;
        }
    }

    public void PauseMusic()
    {
        playing = false;
        fadeLeft = 0;
    }

    public void RemoveMusic(string path)
    {
        if (path == loadedPath)
        {
            PauseMusic();
            ready = false;
            clip = null;
            loadedPath = null;
            musicLength = 0;
        }
    }

    public void UpdateMusicLength()
    {
        musicLength = clip != null ? clip.length : 0;
    }

    /// <summary>
    /// The device's shared storage root, which Android names in EXTERNAL_STORAGE.
    /// </summary>
    public string AndroidSdCardPath()
    {
        string path = Environment.GetEnvironmentVariable("EXTERNAL_STORAGE");
        return string.IsNullOrEmpty(path) ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : path;
    }

    void Fade(float from, float to, float time)
    {
        fadeFrom = from;
        fadeTo = to;
        fadeTime = time;
        fadeLeft = time;
        volume = time > 0 ? from : to;
    }
}
