/*
 * Keeps the song catalogue and the player's imported songs, and gets song files onto local storage
 * before play. The catalogue comes from a bundled CSV resource or a content-tool service. Imported
 * songs are stored in songlocal.csv. A song is downloaded into the persistent data folder, or
 * copied from bundled assets, and a matching note file follows when remote config enables MIDI.
 * Failed downloads are retried against mirror URLs chosen by the retry count. Callers start work
 * with IsNewData and PrepareRemoteData, then poll currentFileStatus, GetProgress and GetError
 * while the coroutines run.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ContentReader;
using Evvezo.Data;
using Evvezo.ContentTool;

/// <summary>
/// ERROR is pinned to -1, so NONE, READY and NEED_UPDATE take 0, 1 and 2.
/// </summary>
public enum FILE_DATA_STATUS
{
    NONE,
    READY,
    NEED_UPDATE,
    ERROR = -1
}


public class RemoteFilesData : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake. The static RemotePath reads it, so an instance must have woken
    /// before any path is built.
    /// </summary>
    public static RemoteFilesData instance;
    /// <summary>
    /// Holds only the latest request of DownloadMp3Data; the other coroutines use their own local
    /// request, so GetProgress and GetError never see them.
    /// </summary>
    WWW www;
    public static string configFileName = "songconfig.csv";
    [HideInInspector]
    public FILE_DATA_STATUS currentFileStatus;
    public const string languageFileName = "localization.csv";
    /// <summary>
    /// Keyed by the song's file name, for example "3.mp3"; IsNewData and SaveFileBinary look up
    /// versions by that key.
    /// </summary>
    public Dictionary<string, Item> songList;
    /// <summary>
    /// Keyed by each imported song's decoded path.
    /// </summary>
    public Dictionary<string, Item> localSongList;
    [HideInInspector]
    public List<NoteData> noteDatas;
    Coroutine downloadCoroutine;
    [HideInInspector]
    public bool isCheckedVersions;
    /// <summary>
    /// Reset by PrepareRemoteData and raised on each failed try; RemotePath uses it to pick a
    /// mirror and GetError uses it to decide when to report.
    /// </summary>
    private int retry_times;

    /// <summary>
    /// Only ever incremented, so the count shown in the failure message runs across every call.
    /// </summary>
    private int retry_timesContentTool;

    public delegate void SongListLoadedHandler();

    /// <summary>
    /// Song list loaded event handler.
    /// </summary>
    public event SongListLoadedHandler onSongListLoaded;

    /// <summary>
    /// Later copies destroy themselves, so the one surviving object keeps its lists across scene
    /// loads.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            songList = new Dictionary<string, Item>();
            localSongList = new Dictionary<string, Item>();
        }
        else if (instance != null)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Songs shipped in the bundled assets; when one is missing locally, IsNewData copies it
    /// instead of downloading it.
    /// </summary>
    string[] alreadySongs = { "TrapHipHop.mp3" };

    public void CheckVersions()
    {
        // The guard matters because LoadSongLocal uses Dictionary.Add and would throw on the
        // duplicates of a second load.
        if (!isCheckedVersions)
        {
            isCheckedVersions = true;

            System.Version current = new System.Version(Configuration.GetDataVersion());
            System.Version latest = new System.Version(RemoteCfg.GetString(RemoteCfg.Key.DataVersion));

            current = new System.Version(Configuration.GetLanguageVersion());
            latest = new System.Version(RemoteCfg.GetString(RemoteCfg.Key.LanguageVersion));
            // System.Version compares each part as a number, so a local "1.2" is older than a
            // remote "1.10" and the file is fetched.
            if (current < latest)
            {
                StartCoroutine(DownloadCSVData(languageFileName));
            }

            LoadSongLocal();
        }
    }

    /// <summary>
    /// Fills noteDatas through the parser's callback when MIDI is enabled. Until that callback
    /// runs, noteDatas is the empty list created at the start.
    /// </summary>
    public void LoadCurrentNoteData()
    {
        if (RemoteCfg.GetBool(RemoteCfg.Key.Enable_MIDI))
        {
            noteDatas = new List<NoteData>();
            Item item = CoreData.instance.GetCurrentSong();
            string path;
            // Imported songs are stored under their own path, and catalogue songs under the
            // persistent data folder.
            if (IsLocalSong(item.path))
                path = item.path;
            else
                path = RemoteFilesData.LocalPath(item.path);
            path = Util.SongToMidi(path);
            byte[] data = RemoteFilesData.LoadFileBinary(path);
            // Files of 10 bytes or less are treated as absent and not parsed.
            if (data != null && data.Length > 10)
            {
                try
                {
                    NoteGeneration.LoadFileContent(RemoteFilesData.LoadFileBinary(path), Difficulty.NORMAL, notes => {
                        noteDatas = notes;

                    }, (error) => {
                        Debug.LogError("Error:" + error);

                    });
                }
                catch (Exception excep)
                {
                    Debug.Log(excep);
                }
            }
        }
    }

    public void CopyMp3FileStreaming(string fileName)
    {
        StartCoroutine(IECopyMp3FileStreaming(fileName));
    }

    /// <summary>
    /// Polling this starts the one-time version check as soon as remote config has loaded.
    /// </summary>
    public bool IsReady()
    {
        if (RemoteCfg.loaded)
        {
            CheckVersions();
        }
       

        return songList.Count > 0 && RemoteCfg.loaded;
    }

    /// <summary>
    /// Returns true when the caller must download the song. In content-tool mode the song is always
    /// deleted and fetched again.
    /// </summary>
    public bool IsNewData(string song)
    {
        if (Configuration.instance.isContentTool)
        {
            DeleteLocalFile(song);
            return true;
        }
      

        currentFileStatus = FILE_DATA_STATUS.NONE;
        string path = LocalPath(song);
        if (RemoteCfg.GetBool(RemoteCfg.Key.Enable_MIDI))
        {
            path = Util.SongToMidi(path);
        }
        else if (File.Exists(Util.SongToMidi(path)))
        {
            DeleteLocalFile(song);
        }

        if (File.Exists(path))
        {
            // The song must be a songList key here, or the dictionary throws. If the catalogue has
            // version 3 and the stored version is 2, the result is NEED_UPDATE and true.
            if (songList[song].version > CoreData.GetSongVersion(song))
            {
                currentFileStatus = FILE_DATA_STATUS.NEED_UPDATE;
                return true;
            }
            else
            {
                currentFileStatus = FILE_DATA_STATUS.READY;
            }
            return false;
        }

        // A missing bundled song is copied in the background and false is returned, leaving the
        // copy coroutine to set the status.
        if (alreadySongs.Length > 0)
        {
            for (int i = 0; i < alreadySongs.Length; i++)
            {
                if (song == alreadySongs[i])
                {
                    StartCoroutine(IECopyMp3FileStreaming(song));
                    return false;
                }
            }
            return true;
        }
        else
        {
            StartCoroutine(IECopyMp3FileStreaming(song));
            return false;
        }
    }


    /// <summary>
    /// Restarting from zero retries makes RemotePath begin with the first mirror. Stopping the
    /// previous download keeps two requests from sharing www and the status.
    /// </summary>
    public void PrepareRemoteData(string song)
    {
        retry_times = 0;
        if (downloadCoroutine != null)
            StopCoroutine(downloadCoroutine);
        downloadCoroutine = StartCoroutine(DownloadMp3Data(song));
    }


    IEnumerator DownloadMp3Data(string song)
    {
        // The URL is the catalogue's fullPath when set; otherwise it is a mirror chosen by the
        // current retry count.
        string path = RemotePath(song);

        www = new WWW(path);
        yield return www;

        if (www.error == null)
        {
            FILE_DATA_STATUS status = SaveFileBinary(www.bytes, song);
            if (status == FILE_DATA_STATUS.READY && RemoteCfg.GetBool(RemoteCfg.Key.Enable_MIDI))
            {
                //Download MIDI file
                path = Util.SongToMidi(path);
                www = new WWW(path);
                yield return www;

                if (www.error == null)
                {
                    status = SaveFileBinary(www.bytes, Util.SongToMidi(song));
                }
                else
                {
                    status = FILE_DATA_STATUS.ERROR;
                    AnalyticHelper.DownloadFailed(www.url, www.error, retry_times);
                }
            }
            // With MIDI on, the note file's result is the song's status.
            currentFileStatus = status;
        }
        else
        {
            AnalyticHelper.DownloadFailed(www.url, www.error, retry_times);
            // Up to five retries follow the first attempt, six tries in all; each retry runs as a
            // fresh coroutine that downloadCoroutine tracks, so a new request stops it.
            if (retry_times < 5)
            {
                retry_times++;
                downloadCoroutine = StartCoroutine(DownloadMp3Data(song));
                yield break;
            }
            else
            {
                currentFileStatus = FILE_DATA_STATUS.ERROR;
            }
        }

        // Not reached after a retry starts, because yield break leaves the field pointing at the
        // retry coroutine.
        downloadCoroutine = null;
    }

    /// <summary>
    /// Only the language file is handled after download; any other name is fetched and discarded.
    /// </summary>
    IEnumerator DownloadCSVData(string fileName)
    {
        WWW www = new WWW(RemotePath(fileName));
        yield return www;

        if (fileName == languageFileName)
        {
            if (www.error == null && www.isDone)
            {
                // The downloaded text is saved only if it parses as a localization dictionary, so
                // a bad download keeps the previous file.
                // The version is stored only once the file is written, so a failed write is retried.
                if (LocalizationManager.instance.GetDictionary(www.text, null) && SaveFile(www.text, fileName))
                {
                    Configuration.SetLanguageVersion(RemoteCfg.GetString(RemoteCfg.Key.LanguageVersion));
                }
            }
        }
    }

    public void TriggerEvent()
    {
        // The null check skips the call when no handler has subscribed.
        if (onSongListLoaded != null)
        {
            onSongListLoaded();
        }
    }

    public float GetProgress()
    {
        if (www != null)
        {
            // During the second stage, www is the note-file request, so progress starts again from
            // 0.
            return www.progress;
        }
        else
        {
            return 0;
        }
    }

    public string GetError()
    {
        // An error is reported only after the retries run out or the note file failed, so callers
        // see null while retries are pending.
        if (retry_times >= 5 || currentFileStatus == FILE_DATA_STATUS.ERROR)
        {
            if (www != null)
                return www.error;
        }
        return null;
    }

    /// <summary>
    /// Level 7 gives "7".
    /// </summary>
    public static string GetFileName(int level)
    {
        return level.ToString();
    }

    /// <summary>
    /// Writes text under the persistent data folder, replacing any existing file. On failure it
    /// shows the message to the player and returns false.
    /// </summary>
    public bool SaveFile(string data, string fileName)
    {
        try
        {
            FileInfo file = new FileInfo(LocalPath(fileName));
            StreamWriter writer;
            if (!file.Exists)
            {
                writer = file.CreateText();
            }
            else
            {
                file.Delete();
                writer = file.CreateText();
            }
            writer.Write(data);
            writer.Close();
            return true;
        }
        catch (System.Exception e)
        {
            Util.ShowMessage(e.Message.ToString());
            return false;
        }
    }

    /// <summary>
    /// File.Create overwrites an existing file. The version is recorded only when the name is a
    /// catalogue key, so a note file's name records one only if it is also a key.
    /// </summary>
    FILE_DATA_STATUS SaveFileBinary(byte[] data, string fileName)
    {
        try
        {
            FileInfo file = new FileInfo(LocalPath(fileName));
            BinaryWriter writer = new BinaryWriter(file.Create());
            writer.Write(data);
            writer.Close();

            if (songList.ContainsKey(fileName))
            {
                CoreData.SetSongVersion(fileName, songList[fileName].version);
            }

            return FILE_DATA_STATUS.READY;

        }
        catch (Exception e)
        {
            SceneFader.instance.SetError(e.Message.ToString());
            return FILE_DATA_STATUS.ERROR;
        }
    }

    /// <summary>
    /// Takes a bare file name and returns an empty string for a missing file. LoadFileBinary
    /// instead takes a full path and returns null.
    /// </summary>
    public static string LoadFile(string fileName)
    {
        string data = string.Empty;
        string path = LocalPath(fileName);

        if (File.Exists(path))
        {
            StreamReader reader = File.OpenText(path);
            data = reader.ReadToEnd();
            reader.Close();
        }
        return data;
    }

    public static byte[] LoadFileBinary(string path)
    {
        byte[] data = null;

        if (File.Exists(path))
        {
            using (FileStream fs = File.OpenRead(path))
            {
                using (BinaryReader br = new BinaryReader(fs))
                {
                    data = br.ReadBytes((Int32)fs.Length);
                }
            }
        }
        return data;
    }

    /// <summary>
    /// The resource name is derived from configFileName: "songconfig.csv" becomes
    /// "Sound/songconfig_midi" with MIDI on, and "Sound/songconfig" otherwise.
    /// </summary>
    public void LoadSongConfig()
    {
        string data = null;

        string path = string.Empty;
        if (RemoteCfg.GetBool(RemoteCfg.Key.Enable_MIDI))
            path = "Sound/" + RemoteFilesData.configFileName.Replace(".csv", "_midi");
        else
            path = "Sound/" + RemoteFilesData.configFileName.Replace(".csv", string.Empty);
        TextAsset asset = Resources.Load(path) as TextAsset;
        data = asset.text;

        Dictionary<string, Item> tempList = CSVReader.GetConfig(data);

        // An empty parse keeps the previous catalogue.
        if (tempList.Count > 0)
        {
            songList = tempList;
        }
    }

    public void LoadSongLocal()
    {
        string songData = LoadFile("songlocal.csv");
        Dictionary<string, Item> songLocalListTemp = CSVReader.GetConfig(songData);

        foreach (Item item in songLocalListTemp.Values)
        {
            // SaveFileLocalSong stores paths as Base64, so rows whose stored path still contains
            // ".mp3" are skipped. If decoding fails, the fields keep their stored text.
            if (!item.path.Contains(".mp3"))
            {
                //Change all song name of localsongdata from import song

                try
                {
                    item.path = Util.Base64Decode(item.path);
                    item.name = Util.Base64Decode(item.name);
                }
                catch
                {
                }

                item.type = SONGTYPE.OPEN.ToString();
                // Values under 50 are raised to 100.
                if (item.bmp < 50)
                    item.bmp = 100;

                localSongList.Add(item.path, item);
            }
        }
    }

    /// <summary>
    /// Rebuilds the dictionary with the new song added first. The song's path must not already be a
    /// key, or Add throws.
    /// </summary>
    public void AddSongLocal(Item song)
    {
        Dictionary<string, Item> newSongLocalList = new Dictionary<string, Item>();
        newSongLocalList.Add(song.path, song);

        foreach (Item localSong in localSongList.Values)
        {
            newSongLocalList.Add(localSong.path, localSong);
        }
        localSongList = newSongLocalList;

        SaveFileLocalSong();
        CoreData.instance.SetSelectedThemeBySong(song.path, true);
    }

    void SaveFileLocalSong()
    {
        // Path and name are Base64 encoded because Base64 output has no commas that could split a
        // column. A newline goes only between rows: two songs give the header, row one and row
        // two, with no trailing newline.
        string write = "Path,Name,BMP,StartTime,Diamonds,Type,MP3 version\n";
        int i = 0;
        foreach (Item item in localSongList.Values)
        {
            i++;
            write += (Util.Base64Encode(item.path) + ",");
            write += (Util.Base64Encode(item.name) + ",");
            write += (item.bmp + ",");
            write += (item.startTime + ",");
            write += (item.diamonds + ",");
            write += (item.type + ",");
            write += item.version;

            if (i < localSongList.Count)
                write += "\n";
        }

        SaveFile(write, "songlocal.csv");
    }

    /// <summary>
    /// Removes the song from the audio SDK and then from the list before the file is rewritten. A
    /// key that is not present changes nothing in the list.
    /// </summary>
    public void RemoveSongLocal(string key)
    {
        SuperpoweredSDK.instance.RemoveMusic(key);

        localSongList.Remove(key);

        SaveFileLocalSong();
    }

    public bool IsLocalSong(string songpath)
    {
        return localSongList.ContainsKey(songpath);
    }

    /// <summary>
    /// The downloaded file is used only when the stored language version differs from the bundled
    /// one. An empty or missing file falls back to the "localization" resource.
    /// </summary>
    public static string GetLanguageData()
    {
        string data = null;
        if (Configuration.GetLanguageVersion() != RemoteCfg.LanguageVersion_Local)
        {
            data = LoadFile(languageFileName);
        }

        if (string.IsNullOrEmpty(data))
        {
            TextAsset asset = Resources.Load(languageFileName.Replace(".csv", string.Empty)) as TextAsset;
            data = asset.text;
        }
        return data;
    }

    public static string httpString = "http";
    public static string RemotePath(string fileName)
    {
        // Content-tool songs carry their own URL in fullPath, which takes priority.
        if (instance.songList.ContainsKey(fileName) && !string.IsNullOrEmpty(instance.songList[fileName].fullPath))
            return instance.songList[fileName].fullPath;
        else if (fileName != languageFileName && !fileName.Contains("Preview/"))
        {
            string url = null;
            string[] randomPath = null;
            if (RemoteCfg.GetBool(RemoteCfg.Key.Enable_MIDI))
            {
                randomPath = RemoteCfg.GetStringArray(RemoteCfg.Key.Songs_MIDI_Path);
            }
            else
            {
                randomPath = RemoteCfg.GetStringArray(RemoteCfg.Key.Songs_BPM_Path);
            }
            // Retries 0 and 1 use the first mirror, retries 2 and 3 the second, and retries 4 and
            // 5 the third. Once retries reach 4, the array needs at least three entries.
            if(instance.retry_times <= 1)//đúng 2 lần đầu
            {
                url = randomPath[0];
            }
            else if(instance.retry_times >= 2 && instance.retry_times <= 3)
            {
                url = randomPath[1];
            }
            else
            {
                url = randomPath[2];
            }
            return url + fileName;
        }
        else
            return RemoteCfg.GetString(RemoteCfg.Key.RootPath) + fileName;
    }

    /// <summary>
    /// Removes the song and the note file that SongToMidi maps it to, whichever of them exist.
    /// </summary>
    public static void DeleteLocalFile(string fileName)
    {
        string path = LocalPath(fileName);
        if (File.Exists(path))
            File.Delete(path);

        //Delete both files download
        path = Util.SongToMidi(path);
        if (File.Exists(path))
            File.Delete(path);
    }

    public static string LocalPath(string fileName)
    {
        return Application.persistentDataPath + "/" + fileName;
    }

    public static string StreamingURL()
    {
        string path = "file://" + Application.streamingAssetsPath + "/";

        path = "jar:file://" + Application.dataPath + "!/assets/";

        // The returned path is the jar:file form for the assets folder inside the Android package.
        return path;
    }

    /// <summary>
    /// Mirrors DownloadMp3Data for bundled files, but without retries and without touching www, so
    /// GetProgress stays at 0 during the copy.
    /// </summary>
    IEnumerator IECopyMp3FileStreaming(string fileName)
    {
        string path = StreamingURL();

        WWW www = new WWW(path + fileName);
        yield return www;

        if (www.error == null)
        {
            FILE_DATA_STATUS status = SaveFileBinary(www.bytes, fileName);

            if (status == FILE_DATA_STATUS.READY)
            {
                if (RemoteCfg.GetBool(RemoteCfg.Key.Enable_MIDI))
                {
                    //Load midi file
                    fileName = Util.SongToMidi(fileName);
                    www = new WWW(path + fileName);
                    yield return www;

                    if (www.error == null)
                    {
                        status = SaveFileBinary(www.bytes, fileName);
                    }
                    else
                    {
                        status = FILE_DATA_STATUS.ERROR;
                    }
                }
            }

            // As in DownloadMp3Data, with MIDI on the note file's result is the song's status.
            currentFileStatus = status;
        }
        else
        {
            currentFileStatus = FILE_DATA_STATUS.ERROR;
        }
    }

    /// <summary>
    /// Deletes the local copy and note file of every catalogue song, so each will need a new
    /// download.
    /// </summary>
    public void ClearSongData()
    {
        foreach (Item item in songList.Values)
        {
            DeleteLocalFile(item.path);
        }
    }

    /// <summary>
    /// Replaces the catalogue with results from the content-tool service, which arrive later
    /// through the callback. The catalogue is empty until then.
    /// </summary>
    public void LoadSongWithContentTool() {
        songList.Clear();
        AmaContentTool.InitKey("YOUR_CONTENT_TOOL_KEY");
        AmaContentTool.InitSortingType(AmaContentSortingType.DECREASING_BY_DATE);
        AmaContentTool.LoadDataWithContentFiles((AmaInfoWithContentResult res) => {
            if (res.resultCode == AmaContentResultCode.SUCCESS)
            {
                if (res.linkData.Count > 0)
                {
                    for (int i = 0; i < res.linkData.Count; i++)
                    {
                        AmaInfoWithContent infor = res.linkData[i];
                        // Entries are numbered in the service's date order, so the third result
                        // gets path "3.mp3" and name "3. " followed by its title. Spaces in its
                        // URL are escaped as %20.
                        Item itemContent = new Item
                        {
                            type = SONGTYPE.OPEN.ToString(),
                            bmp = 120,
                            name = (i + 1) + ". " + infor.songName,
                            path = (i + 1) + ".mp3",
                            fullPath = infor.urlSong.Replace(" ", "%20"),
                        };

                        songList.Add(itemContent.path, itemContent);
                        Debug.LogWarning("Content Song " + (i + 1) + ":" + infor.songName + "," + infor.singer + "," + infor.urlSong + "," + infor.urlContent + "," + infor.lastUpdated);

                    }
                    // Existing list rows are destroyed before the list is rebuilt from the new
                    // catalogue.
                    if (SongList.instance != null)
                    {
                        foreach (GameObject go in SongList.instance.items.Values)
                            Destroy(go);
                        SongList.instance.BuidListNew();
                    }
                }
                else
                {
                    Util.ShowMessage("Content Tool Load Empty Song");
                }

            }
            else
            {
                retry_timesContentTool++;
                // A literal "0" comes before the count, so the third failure reads "03".
                Util.ShowMessage("Content Tool Failed: 0"+ retry_timesContentTool + " times\n Error: "+ res.info);
            }
           
        });
    }
}

/// <summary>
/// Describes one song, whether from the catalogue or imported. Its version is compared with the
/// stored one in IsNewData, and a non-empty fullPath bypasses the mirrors in RemotePath.
/// </summary>
[System.Serializable]
public class Item
{
    public string path;
    public string fullPath;
    public string name;
    public float bmp = 100;
    public float startTime;
    public int diamonds;
    public string type = SONGTYPE.OPEN.ToString();
    public int version;
    public int flag = 0;

    public Item()
    {

    }

    /// <summary>
    /// Leaves fullPath null, so downloads for such items go through the mirror URLs.
    /// </summary>
    public Item(string path, string name, float bmp, float startTime, int diamonds, string type, int version)
    {
        this.path = path;
        this.name = name;
        this.bmp = bmp;
        this.startTime = startTime;
        this.diamonds = diamonds;
        this.type = type;
        this.version = version;
    }

    public void UpdateBPM(float bmp, float startTime)
    {
        this.startTime = startTime;
        this.bmp = bmp;
    }

    public int theme = -1;
}
