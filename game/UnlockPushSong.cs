using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks the player to permanently unlock the song whose id is in the static songid, which must be
/// set before the popup starts. Start puts the song name, coloured, in place of "{0}" in the
/// localized message. Unlock plays a reward ad and both buttons clear songid before closing.
/// </summary>
public class UnlockPushSong : PopupUI {
    public static string songid;
    public Text title;
    void Start() {
        title.text = LocalizationManager.instance.GetLocalizedValue("PERRMANENTLY_UNLOCK").Replace("{0}", "<color='#00E031'>" + RemoteFilesData.instance.songList[songid].name + "</color>");
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.UNLOCK_PUSH_SONG, true);
    }
    public void Unlock_Click() {
        SoundManager.instance.PlayGameButton();
        if (SongList.instance != null && songid != null && SongList.instance.items.ContainsKey(songid))
        {
            // The song's list item transform is passed when the list holds that song, and null is
            // passed otherwise.
            AdsManager.instance.ShowRewardAds(VIDEOREWARD.UNLOCKSONG, SongList.instance.items[songid].transform, true);
        }
        else
        {
            AdsManager.instance.ShowRewardAds(VIDEOREWARD.UNLOCKSONG, null, true);
        }
        AnalyticHelper.FireString("PushNewSong_Unlock");
        songid = null;
        Close();
    }
    public void Cancel() {
        songid = null;
        Close();
    }
}
