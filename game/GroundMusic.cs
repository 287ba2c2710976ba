/*
 * Plays the background song through SuperpoweredSDK and song previews through a Unity AudioSource.
 * The static songID and time remember which song played and where it stopped: StopMusic saves the
 * position, and a later PlayMusic or ResumeMusic continues from it, while a change of song resets
 * time to 0. Previews download through WWW, fade in, loop with fades and are faded out by
 * StopMusic. waitingStop keeps a new fade-in from starting while a fade-out is still running.
 */
using UnityEngine;
using System.Collections;

public class GroundMusic : MonoBehaviour
{
    private static float time;
    
    /// <summary>
    /// Set while LoadMp3Data waits, so PlayMusic does not start a second load on top of it.
    /// </summary>
    private bool isLoading = false;

    Coroutine coroutine = null;
    public AudioSource audioSource;
    bool waitingStop = false;

    private static string songID = string.Empty;

    /// <summary>
    /// A local song is loaded by its id. Otherwise the coroutine waits for the remote file data to
    /// be READY and loads the downloaded copy, and a song flagged as new data is not loaded at all.
    /// Both branches wait for IsReady before seeking to the saved time and fading in over 0.5
    /// seconds.
    /// </summary>
    IEnumerator LoadMp3Data()
    {
        if (RemoteFilesData.instance.IsLocalSong(songID))
        {
            isLoading = true;

            SuperpoweredSDK.instance.LoadMusic(songID, false, true);
            while (!(SuperpoweredSDK.instance.IsReady()))
            {
                yield return null;
            }
            SuperpoweredSDK.instance.SetVolume(0.4f);
            SuperpoweredSDK.instance.SetPosition(time, false);
            SuperpoweredSDK.instance.SetSpeed(1f);
            SuperpoweredSDK.instance.SmoothPlay(0.5f);
            isLoading = false;
        }
        else if(!RemoteFilesData.instance.IsNewData(songID))
        {
            isLoading = true;

            while (RemoteFilesData.instance.currentFileStatus != FILE_DATA_STATUS.READY)
            {
                yield return null;                
            }
            SuperpoweredSDK.instance.LoadMusic(RemoteFilesData.LocalPath(songID), false, true);
            
            while (!(SuperpoweredSDK.instance.IsReady()))
            {
                yield return null;                
            }

            SuperpoweredSDK.instance.SetVolume(0.4f);
            SuperpoweredSDK.instance.SetPosition(time, false);
            SuperpoweredSDK.instance.SetSpeed(1f);
            SuperpoweredSDK.instance.SmoothPlay(0.5f);

            isLoading = false;
        }
    }

    // Start playback.
    public void PlayMusic()
    {
        if(Configuration.instance.MusicIsOn() && !isLoading)
        {
            Item item = CoreData.instance.GetCurrentSong();
            if (songID != item.path)
            {
                // A different song starts from its beginning; the same song keeps the position
                // saved by StopMusic.
                time = 0f;
                songID = item.path;
            }

            coroutine = StartCoroutine(LoadMp3Data());            
        }
    }

    // Start playback.
    public void ResumeMusic()
    {
        SuperpoweredSDK.instance.SetVolume(0.4f);
        SuperpoweredSDK.instance.SetPosition(time, false);
        SuperpoweredSDK.instance.SetSpeed(1f);
        SuperpoweredSDK.instance.SmoothPlay(0.5f);
    }

    // Stop playback.
    public void StopMusic(bool replayGround = false)
    {
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
            // A song load stopped here may start again on the next PlayMusic.
            isLoading = false;
        }

        // The position is read before pausing, so the next PlayMusic or ResumeMusic resumes where
        // this one stopped.
        if(SuperpoweredSDK.instance.IsPlaying())
        {
            time = SuperpoweredSDK.instance.GetPosition();
            SuperpoweredSDK.instance.SmoothPause(0.3f, true);
        }        
        
        if (audioSource.isPlaying)
        {
            StartCoroutine(SmoothPauseAudioSource(1f));
        }

        if (replayGround)
        {
            ResumeMusic();
        }
    }

    public void PlayMusicOnline(string songName)
    {
        AnalyticHelper.PreviewSong_Click(songName);

        StopMusic();

        if (coroutine != null)
            StopCoroutine(coroutine);

        // A local song is read from disk with its id as the path; other songs stream from the
        // remote Preview folder.
        if (RemoteFilesData.instance.IsLocalSong(songName))
        {
            coroutine = StartCoroutine(ReadyToPlay("file://" + songName));
        }
        else
        {
            coroutine = StartCoroutine(ReadyToPlay(RemoteFilesData.RemotePath("Preview/" + songName)));
        }
    }

    IEnumerator ReadyToPlay(string url)
    {        
        if(SongItem.loadingImg != null)
        {
            SongItem.loadingImg.SetActive(true);
        }
        WWW www = new WWW(url);
        yield return www;
        // Each failure path, whether a download error or a clip that is not fully loaded, still
        // hides the loading indicator.
        if (www.error == null)
        {
            AudioClip audioClip = www.GetAudioClip(false, false);
            if (audioClip != null && audioClip.loadState == AudioDataLoadState.Loaded)
            {
                audioSource.clip = audioClip;
                if (SongItem.loadingImg != null)
                {
                    SongItem.loadingImg.SetActive(false);
                }
                coroutine = StartCoroutine(SmoothPlayAudioSource());
            }
            else
            {
                if (SongItem.loadingImg != null)
                {
                    SongItem.loadingImg.SetActive(false);
                }
            }            
        }
        else
        {
            if (SongItem.loadingImg != null)
            {
                SongItem.loadingImg.SetActive(false);
            }
        }
        www.Dispose();
    }

    IEnumerator SmoothPlayAudioSource(float timer = 1f)
    {        
        // Waits for any fade-out to finish, since that fade ends with audioSource.Stop and would
        // cut this new play short.
        while (waitingStop)
        {
            yield return null;
        }

        if (SongItem.loadingImg != null)
        {
            SongItem.loadingImg.SetActive(false);
        }

        audioSource.Play();

        float startVolume = 0f;
        float endVolume = 1f;
        float currentTime = 0f;
        // The step is fixed from the first frame's deltaTime, so the fade lasts about timer
        // seconds only at a steady frame rate; at 60 fps the step is about 0.0167, giving 60
        // frames. Mathf.Lerp clamps the final overshoot to 1.
        float step = Time.deltaTime / timer;
        while (currentTime < 1f)
        {
            currentTime = currentTime + step;
            audioSource.volume = Mathf.Lerp(startVolume, endVolume, currentTime);
            yield return null;
        }

        // Holds until timer*2 before the clip ends, fades out, waits a little longer and restarts
        // itself, so the preview loops; e.g. a 30 s clip with timer 1 plays 28 s at full volume
        // between fades.
        yield return new WaitForSeconds(audioSource.clip.length - timer*2f);
        StartCoroutine(SmoothPauseAudioSource(1f));
        yield return new WaitForSeconds(timer*1.1f);
        coroutine = StartCoroutine(SmoothPlayAudioSource(1f));
    }

    /// <summary>
    /// Only one fade-out runs at a time, and a call made while waitingStop is set does nothing. The
    /// fade starts from the current volume, so one begun during a fade-in does not jump.
    /// </summary>
    IEnumerator SmoothPauseAudioSource(float timer = 1f)
    {
        if (!waitingStop)
        {
            waitingStop = true;
            float startVolume = audioSource.volume;
            float endVolume = 0f;
            float currentTime = 0f;
            float step = Time.deltaTime / timer;

            while (currentTime < 1f)
            {
                currentTime = currentTime + step;
                audioSource.volume = Mathf.Lerp(startVolume, endVolume, currentTime);
                yield return null;
            }

            audioSource.Stop();
            waitingStop = false;
        }
    }
}
