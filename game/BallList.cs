using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The ball-skin list: selects open balls, sells locked ones for diamonds, and unlocks the video
/// balls after a rewarded video.
/// </summary>
public class BallList : MonoBehaviour
{
    public static BallList instance;
    /// <summary>
    /// Ids of the balls that are unlocked by watching a video instead of paying; the results
    /// screen and the free-gift list read them without the list being open.
    /// </summary>
    public static List<int> videoItems = new List<int> { 3, 6, 9 };
    /// <summary>
    /// One child per ball id; each child's first child shows the ball's picture.
    /// </summary>
    public GameObject ballContainer;
    private int videoBall = -1;

    void Awake()
    {
        instance = this;
    }

    public void Ball_Click(int id)
    {
        SoundManager.instance.PlayGameButton();
        if (CoreData.IsOpenBall(id))
        {
            CoreData.SetSelectedBall(id);
        }
        else if (videoItems.Contains(id))
        {
            videoBall = id;
            AdsManager.instance.ShowRewardAds(VIDEOREWARD.UNLOCKBALL, transform, true);
        }
        else if (CoreData.instance.GetDiamonds() >= RemoteCfg.GetInt(RemoteCfg.Key.Price_Ball))
        {
            CoreData.SetOpenBall(id, RemoteCfg.GetInt(RemoteCfg.Key.Price_Ball));
        }
        else
        {
            videoBall = id;
            Util.ShowNeedMore(RemoteCfg.GetInt(RemoteCfg.Key.Price_Ball), VIDEOREWARD.UNLOCKBALL);
        }
    }

    /// <summary>
    /// Called when the video for the chosen ball has been watched.
    /// </summary>
    public void UnlockBall()
    {
        if (videoBall >= 0)
        {
            CoreData.SetOpenBall(videoBall, 0);
            videoBall = -1;
        }
    }
}
