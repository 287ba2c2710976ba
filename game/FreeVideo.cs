/*
 * Builds the free gift popup's list of video rewards and sizes its scroll container to fit. Start
 * calls BuildList once, which shows or hides the diamond video button and then clones the template
 * button for each locked video ball and each song whose type is CLAIMED_VIDEO. positionY is the
 * shared running offset: each added row pushes the next one down by one item height, and the final
 * value sets the container height. Each clone receives its list position, so CompletedVideoAds can
 * mark the matching row completed through currentIndex.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Free gift list: video diamonds, locked video balls and songs claimable by video.
/// </summary>
public class FreeVideo : PopupUI {
    public static FreeVideo instance;
    public Sprite ballSprite;
    public Sprite diamondSprite;
    public Sprite musicSprite;

    public GameObject button;
    public GameObject buttonVideoDiamond;
    List<GameObject> buttonList;
    /// <summary>
    /// A value of -1 means no row is selected; CompletedVideoAds ignores negative or out-of-range
    /// values.
    /// </summary>
    public int currentIndex = -1;
    /// <summary>
    /// For example, with the diamond button shown and two locked balls, this ends at 3 *
    /// itemHeight.
    /// </summary>
    float positionY;
    public RectTransform container;

    void Awake()
    {
        instance = this;

        // The template button and diamond button sit one item height below Gift.
        GameObject tGift = button.transform.parent.Find("Gift").gameObject;
        GameObject tDiamond = button.transform.parent.Find("FreeDiamond").gameObject;

        tDiamond.transform.localPosition = tGift.transform.localPosition + Vector3.down * SongList.itemHeight;
        button.transform.localPosition = tGift.transform.localPosition + Vector3.down * SongList.itemHeight;
    }

    void Start() {
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.FREE_GIFT, true);
        Util.UpdateBannerContent(this.transform);
        buttonList = new List<GameObject>();
        BuildList();
        // Height covers all buttons plus 240 extra.
        container.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, positionY + 240); 
    }

    public void BuildList()
    {
        positionY = 0;
        // The diamond video button shows here only when it is not offered at home.
        if (!RemoteCfg.GetBool(RemoteCfg.Key.VideoDiamondAtHome_Enable))
        {
            buttonVideoDiamond.SetActive(true);
            positionY += SongList.itemHeight;
        }
        else
        {
            buttonVideoDiamond.SetActive(false);
        }
        foreach (int id in BallList.videoItems)
        {
            if (!CoreData.IsOpenBall(id))
            {
                AddButton(FREEVIDEO_TYPE.BALL, ballSprite, null, id);
            }
        }

        foreach (Item item in RemoteFilesData.instance.songList.Values)
        {
            SONGTYPE songType = CoreData.GetSongType(item.path, item.type);
            if (songType == SONGTYPE.CLAIMED_VIDEO)
            {
                AddButton(FREEVIDEO_TYPE.SONG, musicSprite, item.path, 0);
            }
        }
    }

    void AddButton(FREEVIDEO_TYPE type, Sprite bg, string idString, int idInt)
    {
        GameObject tItem = Instantiate(button);
        tItem.SetActive(true);
        // The button's list index is later used as currentIndex to mark its reward completed.
        tItem.GetComponent<FreeVideoItem>().SetValues(type, bg, idString, idInt, buttonList.Count);
        tItem.transform.SetParent(button.transform.parent, false);
        // Clones start at the template's spot, which the diamond button shares, so when that
        // button is shown the first clone lands one item height below it.
        DelayUpdate(tItem, positionY);

        buttonList.Add(tItem);
        positionY += SongList.itemHeight;
    }

    void DelayUpdate(GameObject item, float y)
    {
        if (item != null)
        {
            RectTransform itemRect = item.GetComponent<RectTransform>();
            itemRect.anchoredPosition += Vector2.down * y;
        }
    }

    public static void ShowPopUp()
    {
        // Does nothing while an instance is set, so repeated taps open only one popup.
        if (instance == null)
        {
            SoundManager.instance.PlayGameButton();
            Util.ShowPopUp("FreeVideo");
        }
    }

    public void CompletedVideoAds()
    {
        if (currentIndex >= 0 && buttonList.Count > currentIndex && buttonList[currentIndex] != null)
        {
            buttonList[currentIndex].GetComponent<FreeVideoItem>().Completed();
        }
    }

    public void Close() {
        // Records the closing in the configuration before the base close runs.
        Configuration.instance.showFreeGifts = Configuration.FreeGifts.CLOSE;
        base.Close();
    }
}
