using UnityEngine;

/// <summary>
/// The home screen's controller and root canvas, the home counterpart of UIController.
/// </summary>
public class HomeManager : MonoBehaviour
{
    public static HomeManager instance;
    public GameObject home;
    public BallList ballList;
    public GroundMusic groundMusic;
    public GameObject videoDiamondButton;
    public Tips tips;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        ShowHome();
        RateUs.CheckAndOpenRate();
    }

    /// <summary>
    /// Back to the song list, with the current song playing behind it; the tips shown during a
    /// download go.
    /// </summary>
    public void ShowHome()
    {
        home.SetActive(true);
        tips.gameObject.SetActive(false);
        if (ballList != null)
        {
            ballList.gameObject.SetActive(false);
        }
        groundMusic.PlayMusic();
    }

    /// <summary>
    /// Style 1 is the closable tips screen, any other the one shown while a song downloads.
    /// </summary>
    public void ShowTips(int style)
    {
        tips.gameObject.SetActive(true);
        tips.SetStyle(style);
    }
}
