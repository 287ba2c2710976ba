/*
 * Five-day daily reward popup. Each day's gift is a remote-config string: "B" for a ball, "S" for
 * a song, or otherwise a diamond amount parsed as an integer. Start shows each day's icon, and
 * Prepare marks claimed days and highlights the day that GetActiveDay finds claimable from the
 * stored claim date and day number. Claim grants the gift and stores the day and time. After a
 * ball or song, a second press opens gameplay. While nothing is claimable, Update shows the time
 * left until midnight.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DailyGift : PopupUI
{
    public static DailyGift instance;

    public Image[] days;

    public Sprite receivedSprite;

    public GameObject diamonEffect;

    public GameObject claimBtn;

    public GameObject ballPreview;

    public GameObject songPreview;

    /// <summary>
    /// Index 0 to 4 of the claimable day, or -1 when nothing can be claimed or the gift was just
    /// taken.
    /// </summary>
    private int activedDay = -1;

    /// <summary>
    /// Ball unlocked by the claim in this popup, or -1 if none.
    /// </summary>
    private int ballActiveID = -1;

    /// <summary>
    /// Song unlocked by the claim in this popup; Claim and Close use it after the gift is taken.
    /// </summary>
    private Item songActive;

    public Text countDownText;

    private void Awake()
    {
        instance = this;
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.DAILY_GIFT);
    }

    private void Start()
    {
        // Exactly five days are shown, so days needs at least five images with Item/Ball,
        // Item/Song and Item/Diamond children.
        for (int i = 0; i < 5; i++)
        {
            string gift = GetGift(i);
            if (gift == "B")
            {
                days[i].transform.Find("Item/Ball").gameObject.SetActive(value: true);
                days[i].transform.Find("Item/Song").gameObject.SetActive(value: false);
                days[i].transform.Find("Item/Diamond").gameObject.SetActive(value: false);
                continue;
            }
            if (gift == "S")
            {
                days[i].transform.Find("Item/Ball").gameObject.SetActive(value: false);
                days[i].transform.Find("Item/Song").gameObject.SetActive(value: true);
                days[i].transform.Find("Item/Diamond").gameObject.SetActive(value: false);
                continue;
            }
            days[i].transform.Find("Item/Ball").gameObject.SetActive(value: false);
            days[i].transform.Find("Item/Song").gameObject.SetActive(value: false);
            days[i].transform.Find("Item/Diamond").gameObject.SetActive(value: true);
            days[i].transform.Find("Item/Diamond/Text").GetComponent<Text>().text = gift;
        }
        Prepare();
    }

    public string GetGift(int day)
    {
        // Turns the zero-based index into the key name DailyGift_Day1 to DailyGift_Day5;
        // Enum.Parse throws if that name is not in RemoteCfg.Key.
        RemoteCfg.Key key = (RemoteCfg.Key)Enum.Parse(typeof(RemoteCfg.Key), "DailyGift_Day" + (day + 1));
        return RemoteCfg.GetString(key);
    }

    void Update()
    {
        if (activedDay == -1)
        {
            // Counts down to midnight, rounding each field down: at 21:30:15 it shows 02 : 29 :
            // 44.
            countDownText.text = string.Format("{0:00}", (24 - DateTime.Now.Hour - 1)) + " : " + string.Format("{0:00}", (60 - DateTime.Now.Minute - 1)) + " : " + string.Format("{0:00}", (60 - DateTime.Now.Second - 1));
        }
    }

    private void Prepare()
    {
        activedDay = GetActiveDay();
        int lastClaimedDay = Configuration.GetDailyGiftNumber();
        // Day 0 starts a new cycle, so none of the stored days are drawn as received.
        if (activedDay == 0)
        {
            lastClaimedDay = -1;
        }
        if (activedDay == -1)
        {
            claimBtn.SetActive(value: false);
        }
        else
        {
            ActivatedDay(activedDay);
            claimBtn.SetActive(value: true);
        }
        // Marks days 0 through the last claimed one; a stored -1 or -2 marks none.
        for (int i = 0; i <= lastClaimedDay; i++)
        {
            ReceivedDay(i);
        }
    }

    public static int GetActiveDay()
    {
        int result = -1;
        DateTime claimDate = DateTime.Parse(Configuration.GetDailyGiftDate());
        // Days are counted from midnight of the claim date: a claim yesterday at 23:00 checked
        // today at 01:00 gives 1.08, truncated to 1.
        int daysPassed = (int)(DateTime.Now - claimDate.Date).TotalDays;
        // A claim date in the future is treated as today, so nothing is claimable.
        if (claimDate > DateTime.Now)
        {
            claimDate = DateTime.Now;
            daysPassed = 0;
        }
        // More than a day missed restarts the cycle: day -2 with yesterday's date is stored so the
        // next check again yields day 0, and day 0 is returned.
        if (daysPassed > 1)
        {
            Configuration.SetDailyGift(-2, DateTime.Now.AddDays(-1.0).ToString());
            result = 0;
        }
        else if (daysPassed == 1)
        {
            // The next day follows the last claimed one; a stored -2 gives -1, which is clamped to
            // 0.
            int nextDay = Configuration.GetDailyGiftNumber() + 1;
            if (nextDay < 0)
            {
                nextDay = 0;
            }
            if (nextDay < 5)
            {
                result = nextDay;
            }
            else
            {
                // After the fifth day, the cycle restarts at day 0 in the same way.
                Configuration.SetDailyGift(-2, DateTime.Now.AddDays(-1.0).ToString());
                result = 0;
            }
        }
        // A daysPassed of 0 means today's gift was already taken, so -1 is returned.
        return result;
    }

    public void Claim()
    {
        // A press while a day is claimable grants it; a later press on the same button opens
        // gameplay with the unlocked ball or song.
        if (activedDay >= 0)
        {
            string gift = GetGift(activedDay);
            days[activedDay].sprite = receivedSprite;
            int value = 0;
            if (gift == "B")
            {
                List<int> lockedBalls = new List<int>();
                // Ball index 0 is never offered; only balls from index 1 that are still locked are
                // candidates.
                for (int i = 1; i < CoreData.instance.ballGradient.Length; i++)
                {
                    if (!CoreData.IsOpenBall(i))
                    {
                        lockedBalls.Add(i);
                    }
                }
                if (lockedBalls.Count == 0)
                {
                    // With every ball already open, the gift becomes the ball price in diamonds.
                    value = RemoteCfg.GetInt(RemoteCfg.Key.Price_Ball);
                    TopBar.instance.UpdateDiamond(value, Income_Type.DAILY_GIFT);
                }
                else
                {
                    ballActiveID = lockedBalls[UnityEngine.Random.Range(0, lockedBalls.Count)];
                    // The icon sprite is taken from the home ball list child with the same index
                    // as the ball id.
                    GameObject ball = HomeManager.instance.ballList.ballContainer.transform.GetChild(ballActiveID).transform.GetChild(0).gameObject;
                    GameObject ballIcon = Instantiate(ballPreview);
                    ballIcon.transform.SetParent(days[activedDay].transform, worldPositionStays: false);
                    CoreData.SetOpenBall(ballActiveID, -1, achievement: true);
                    ballIcon.GetComponent<Image>().sprite = ball.GetComponent<Image>().sprite;
                    ballIcon.transform.GetChild(0).GetComponent<ParticleSystem>().Play();
                    days[activedDay].transform.Find("Item/Ball").gameObject.SetActive(value: false);
                    diamonEffect.SetActive(value: true);
                }
            }
            else if (gift == "S")
            {
                songActive = CoreData.instance.GetRandomSong();
                if (songActive != null)
                {
                    GameObject songIcon = Instantiate(songPreview);
                    songIcon.transform.SetParent(days[activedDay].transform, worldPositionStays: false);
                    CoreData.instance.SetOpenSong(songActive.path, -1, achievement: true);
                    songIcon.transform.Find("Text").GetComponent<Text>().text = songActive.name;
                    songIcon.transform.GetChild(0).GetComponent<ParticleSystem>().Play();
                    days[activedDay].transform.Find("Item/Song").gameObject.SetActive(value: false);
                    diamonEffect.SetActive(value: true);
                }
                else
                {
                    // With no song returned, the gift becomes the upload-song price in diamonds.
                    value = RemoteCfg.GetInt(RemoteCfg.Key.Price_Upload_Song);
                    TopBar.instance.UpdateDiamond(value, Income_Type.DAILY_GIFT);
                }
            }
            else
            {
                // Any gift other than "B" or "S" must parse as an integer, or int.Parse throws.
                value = int.Parse(gift);
                TopBar.instance.UpdateDiamond(value, Income_Type.DAILY_GIFT);
            }
            ReceivedDay(activedDay, isClaim: true);
            // Storing the day and current time makes GetActiveDay return -1 until the next
            // calendar day.
            Configuration.SetDailyGift(activedDay, DateTime.Now.ToString());
            SoundManager.instance.PlayGameButton();
            claimBtn.SetActive(value: false);
            claimBtn.transform.parent.Find("Close").gameObject.SetActive(value: true);
            // Clearing activedDay routes the next Claim press to the gameplay branches below.
            activedDay = -1;
        }
        else if (ballActiveID >= 0)
        {
            diamonEffect.SetActive(value: false);
            Util.GoToGamePlay();
        }
        else if (songActive != null)
        {
            diamonEffect.SetActive(value: false);
            Util.GoToGamePlay(songActive.path);
        }
    }

    public void ActivatedDay(int day)
    {
        // The single highlight effect is moved under the chosen day rather than copied.
        diamonEffect.transform.SetParent(days[day].transform, worldPositionStays: false);
        diamonEffect.SetActive(value: true);
    }

    public void ReceivedDay(int day, bool isClaim = false)
    {
        days[day].sprite = receivedSprite;
    }

    public void Close()
    {
        if (songActive != null && SongList.instance != null)
        {
            // After a song gift, the home song list is scrolled to that song before closing.
            SongList.instance.ScrollToSong(songActive.path);
        }
        base.Close();
    }
}
