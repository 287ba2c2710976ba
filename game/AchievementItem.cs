/*
 * Drives one row of the achievement list. SetValues fills the row's text, icon and progress bar
 * from an AchievementObj and chooses whether the claim button or the status icon shows. Claim then
 * pays the reward, or starts a share or login, depending on the achievement type. For share
 * achievements, Update counts down a 24-hour cooldown from a stored gift time; the status icon's
 * active state is what Claim and OnApplicationPause check, so Update gates when sharing is allowed
 * again. CompletedShare grants diamonds and stores the current time, which restarts that
 * countdown.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;

public class AchievementItem : MonoBehaviour
{
    public Text titleText;
    public Text diamondText;
    public Text diamondClaimText;
    public Text subText;
    public Image icon;
    public Image statusIcon;
    public Image progressIcon;
    public Text progressText;
    public GameObject claimBtn;
    public AchievementObj obj;
    private bool waitReturn = false;
    private String TIMEFORMAT = "{0:00} : {1:00} : {2:00}";
    // Use this for initialization
    void Awake()
    {
        // Only an object assigned ahead of time with a real type gets its claim label here; rows
        // filled through SetValues set the label there instead.
        if (obj.type != AchievementType.NONE)
        {
            obj.UpdateDiamondFromRemote();
            diamondClaimText.text = obj.diamond.ToString();
        }
    }
    public void SetValues(AchievementObj obj)
    {
        // The amount is refreshed on the passed object before it is stored, so the texts below
        // show the current value.
        obj.UpdateDiamondFromRemote();
        this.obj = obj;
        titleText.text = LocalizationManager.instance.GetLocalizedValue(obj.type.ToString());
        // A new challenge shows a label in place of the reward, and the reward's parent container
        // is hidden.
        if (obj.isNewChallenge())
        {
            subText.text = LocalizationManager.instance.GetLocalizedValue("NEW_CHALLENGE");
            subText.gameObject.SetActive(true);
            diamondText.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            diamondText.text = obj.diamond.ToString();
            // The claim label reuses the shown amount, so a diamond of 20 gives "20" and "+20".
            diamondClaimText.text = "+" + diamondText.text;
            subText.gameObject.SetActive(false);
            diamondText.transform.parent.gameObject.SetActive(true);
        }



        icon.sprite = obj.icon;
        // The button starts hidden and is shown below only when progress is full and the row is
        // not a new challenge.
        claimBtn.SetActive(false);
        if (obj.status == AchievementStatus.LOCK || obj.status == AchievementStatus.UNLOCK)
        {
            // A value of 0 means there is no progress target, which also keeps the division below
            // from being by zero.
            if (obj.value > 0)
            {
                progressText.text = obj.current + "/" + obj.value;
                // The float cast keeps the fraction, so 3 of 10 fills 0.3 instead of the integer
                // result 0.
                progressIcon.fillAmount = (float)obj.current / obj.value;
                statusIcon.gameObject.SetActive(true);
                // At full progress the claim button replaces the status icon.
                if (obj.current == obj.value)
                {
                    if (!obj.isNewChallenge())
                    {
                        claimBtn.SetActive(true);
                        statusIcon.gameObject.SetActive(false);
                    }
                }
                else
                {
                    progressIcon.gameObject.SetActive(true);
                }
            }
            else
            {
                statusIcon.gameObject.SetActive(false);
            }
        }
        else
        {
            statusIcon.gameObject.SetActive(false);
        }
    }

    public void Claim()
    {
        SoundManager.instance.PlayGameButton();
        switch (obj.type)
        {
            case AchievementType.FB_SHARE:
                // For shares, an active status icon means Update found the cooldown over, so a
                // share is allowed only then.
                if (statusIcon.gameObject.activeSelf)
                {
                    FacebookShare();
                }
                break;
            case AchievementType.TWITTER_SHARE:
                if (statusIcon.gameObject.activeSelf)
                {
                    TwitterShare();
                }
                break;
            case AchievementType.LOGIN_1ST:
                // The login prompt appears only while no user is signed in.
                if (statusIcon.gameObject.activeSelf && CoreUser.instance.user == null)
                {
                    CoreUser.instance.FacebookLogin();
                }
                break;
            default:
                // Only an UNLOCK achievement pays; once it is RECEIVED, a second Claim does
                // nothing.
                if (obj.status == AchievementStatus.UNLOCK)
                {
                    // A new challenge is marked received without any diamonds being paid.
                    if (!obj.isNewChallenge())
                    {
                        SoundManager.instance.PlayCoins();
                        TopBar.instance.UpdateDiamond(obj.diamond, Income_Type.ACHIEVEMENT);
                    }

                    obj.SetStatus(AchievementStatus.RECEIVED);
                    statusIcon.gameObject.SetActive(false);
                    claimBtn.gameObject.SetActive(false);
                }
                break;
        }
    }
    void Update()
    {
        if (obj.type == AchievementType.TWITTER_SHARE || obj.type == AchievementType.FB_SHARE)
        {

            // The stored time is parsed back from the text that CompletedShare wrote with
            // DateTime.Now.ToString().
            DateTime giftTime = DateTime.Parse(Configuration.GetGiftTime(obj.type.ToString()));

            int elapsedSeconds = (int)(DateTime.Now - giftTime).TotalSeconds;

            // Seconds left in a 24-hour window; for example, a gift 3670 seconds ago gives 82730,
            // so h 22, m (82730-79200)/60 = 58 and s 82730%60 = 50, shown as "22 : 58 : 50".
            int showTime = 24 * 60 * 60 - elapsedSeconds;
            int h = showTime / 3600;
            int m = (showTime - h * 3600) / 60;
            int s = showTime % 60;
            // Once the window has passed, the status icon comes back on, which lets Claim share
            // again.
            if (showTime > 0)
            {
                subText.text = String.Format(TIMEFORMAT, h, m, s);
                statusIcon.gameObject.SetActive(false);
            }
            else
            {
                statusIcon.gameObject.SetActive(true);
                subText.text = LocalizationManager.instance.GetLocalizedValue("DAILY_QUEST");
            }
        }

        if (obj.type == AchievementType.LOGIN_1ST)
        {
            // The login row's icon follows the sign-in state on every frame.
            if (CoreUser.instance.user == null)
            {
                statusIcon.gameObject.SetActive(true);
            }
            else
            {
                statusIcon.gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Both availability checks return false whatever the state.
    /// </summary>
    public static bool IsFacebookShareAvailable()
    {
        return false;
    }
    public static bool IsTwitterAvailable()
    {
        return false;
    }

    //Twitter
    public void TwitterShare()
    {
        // The tweet page opens outside the app with no callback, so waitReturn marks a pending
        // share and OnApplicationPause pays when the app resumes.
        AnalyticHelper.FireEvent(FIRE_EVENT.Twitter_Share);

        string tweet = "What an awesome trending music game! \nVery funny, exicting, and challenge!\n" + "Check it Out! 👉" + Application.productName +  "👈 " + '\n' + "#" + (Application.productName).Replace(" ", string.Empty) + " #Playing #Free #Music #Game #Awesome #Fun #Trending #Trend #Evvezo";
        var url = "https://t.co/swl2VZU0Hr";
        // The text is URL-escaped so that its newlines, emoji and '#' characters survive in the
        // query string.
        var tweetUrl = "https://twitter.com/intent/tweet?url=" + url + "&text=" + WWW.EscapeURL(tweet);
        Application.OpenURL(tweetUrl);
        waitReturn = true;

    }
    public void FacebookShare()
    {
        AnalyticHelper.FireEvent(FIRE_EVENT.Facebook_Share);
        // The reward comes only through FacebookShareBonus, when the SDK reports the result.
        FB.ShareLink(new Uri(Util.GetAppUrl()), callback: FacebookShareBonus);
        return;
    }
    protected void FacebookShareBonus(IShareResult result)
    {
        // The reward is paid only when the result has no error and was not cancelled.
        if (String.IsNullOrEmpty(result.Error) && !result.Cancelled)
        {
            CompletedShare();
        }
    }
    void OnApplicationPause(bool pauseStatus)
    {
        // A false pauseStatus means the app has come back to the foreground.
        if (!pauseStatus)
        {
            // waitReturn is cleared once the return is handled, so only a new share pays again.
            if (waitReturn && statusIcon.gameObject.activeSelf)
            {
                waitReturn = false;
                // Only Twitter pays on resume; Facebook pays through its callback, and LOGIN_1ST
                // does nothing here.
                switch (obj.type)
                {
                    case AchievementType.LOGIN_1ST:
                        break;
                    case AchievementType.TWITTER_SHARE:
                        CompletedShare();
                        break;
                }

            }
        }
    }
    private void CompletedShare()
    {
        // The income type here is NONE, unlike Claim's ACHIEVEMENT.
        TopBar.instance.UpdateDiamond(obj.diamond, Income_Type.NONE);
        statusIcon.gameObject.SetActive(false);
        // Storing the current time restarts Update's 24-hour countdown, which hides the status
        // icon until the countdown ends.
        Configuration.SetGiftTime(obj.type.ToString(), DateTime.Now.ToString());
    }
}
