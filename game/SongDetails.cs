/*
 * Popup for one locally stored song that shows its name. Remove deletes the song's local file and
 * its saved best score and stars, rebuilds the song list and closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class SongDetails : PopupUI {
    public Text title;
    private Item song;
    void Awake() {
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.SONG_DETAILS, true);
    }
    public void SetSong(Item song) {
        this.song = song;
        title.text = song.name;
    }
    public void Remove() {
        AnalyticHelper.FireEvent(FIRE_EVENT.LocalSong_Remove, null);
        RemoteFilesData.instance.RemoveSongLocal(song.path);
        // Keys are the prefix joined directly to the path, so path "a1" gives "bestscorea1" and
        // "beststarsa1".
        PlayerPrefs.DeleteKey("bestscore" + song.path);
        PlayerPrefs.DeleteKey("beststars" + song.path);
        SongList.instance.BuidListNew();
        Close();
    }
}
