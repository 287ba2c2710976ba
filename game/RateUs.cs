/*
 * Rate prompt whose answers live in PlayerPrefs "RateLater": 0 means never answered, each "later"
 * adds 1 and "don't ask" sets 99. CheckAndOpenRate opens it only at 0 or 1, so a second "later" or
 * "don't ask" ends the prompts.
 */
using UnityEngine;

public class RateUs : PopupUI
{
    void Start()
    {
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.RATE_US, true);
    }

    public void DontAsk()
    {
        PlayerPrefs.SetInt("RateLater", 99);
        Close();
    }

    public void Rate()
    {
        Util.RateUs();
        Close();
    }

    public void RateLater()
    {
        PlayerPrefs.SetInt("RateLater", PlayerPrefs.GetInt("RateLater", 0) + 1);
        Close();
    }

    public static void CheckAndOpenRate()
    {
        // Only 0 or 1 pass.
        bool rateAsk = PlayerPrefs.GetInt("RateLater", 0) == 0;
        bool rateLater = PlayerPrefs.GetInt("RateLater", 0) == 1;
        if (PlayerPrefs.GetInt("PlayCount", 0) >= RemoteCfg.GetInt(RemoteCfg.Key.RateAtPlayCount))
        {
            if (rateAsk || rateLater)
            {
                foreach (var song in RemoteFilesData.instance.songList.Values)
                {
                    if (CoreData.GetSongType(song.path, song.type) == SONGTYPE.OPEN)
                    {
                        int score = PlayerPrefs.GetInt("bestscore" + song.path);
                        // Once PlayCount reaches RateAtPlayCount, any open song's best score
                        // beating RateAtScore opens the prompt, or RateAtScore + 100 after one
                        // postponement; with 500, 501 or 601.
                        if (score > RemoteCfg.GetInt(RemoteCfg.Key.RateAtScore) && rateAsk
                            || score > RemoteCfg.GetInt(RemoteCfg.Key.RateAtScore) + 100 && rateLater)
                        {
                            Util.ShowPopUp("RateUs");
                            break;
                        }
                    }
                }
            }
        }
    }
}
