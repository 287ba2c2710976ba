/*
 * Runs the continue overlay. When enabled, it uses remote config to pick a diamond price and which
 * continue buttons to show, then starts a countdown that drains a ring and falls through to the
 * game-over screen. Paying with diamonds continues the game through GameController and hides the
 * overlay, while the video button only requests a rewarded ad. The running countdown is kept in ie
 * so OnEnable, the diamond button and Cancel can all stop it. alreadyUseDiamond carries over
 * between enables until replayCount is 0 again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Scripting;
public class ContinueUI : MonoBehaviour
{
    /// <summary>
    /// OnEnable overwrites this only when the diamond button exists; otherwise the diamond checks
    /// in ButtonDiamond_Click and EndWaitPay compare against the starting 20.
    /// </summary>
    private int continuePrice = 20;
    public Button continueVideoButton, continueButtonDiamond, cancelButton;
    public Text priceText;
    private float countDownTime = 5;
    public Text countDownText;
    public Image countDownImg;
    /// <summary>
    /// Holds the countdown started in OnEnable so that one can be stopped before a new one starts;
    /// two running at once would both decrement countDownTime.
    /// </summary>
    public IEnumerator ie;
    /// <summary>
    /// Set on each diamond continue and cleared only on an enable where replayCount is 0, so under
    /// the "1:3" option the diamond button stays hidden until then.
    /// </summary>
    private bool alreadyUseDiamond = false;
    public Text continueText;
    public GameObject effectRunning;
    /// <summary>
    /// Captured in Awake; OnEnable restores it because the "1:0" option moves the diamond button
    /// onto the video button's parent position.
    /// </summary>
    private Vector3 continueButtonDiamondPos;
    void Awake()
    {
        if (continueButtonDiamond != null)
        {
            continueButtonDiamondPos = continueButtonDiamond.transform.localPosition;
            continueButtonDiamond.onClick.AddListener(ButtonDiamond_Click);
        }
        continueVideoButton.onClick.AddListener(ButtonVideo_Click);
    }
    /// <summary>
    /// Does not stop the countdown or continue the game here; it only requests a rewarded ad tagged
    /// CONTINUE and logs the Video type.
    /// </summary>
    public void ButtonVideo_Click()
    {
        AdsManager.instance.ShowRewardAds(VIDEOREWARD.CONTINUE);
        AnalyticHelper.FireEvent(FIRE_EVENT.Video_Continue, new Dictionary<string, object> { { "Type", "Video" } });
    }
    //use diamond to countinue
    public void ButtonDiamond_Click()
    {
        // The countdown is stopped in both branches, so when the need-more popup opens instead,
        // the overlay stays up without timing out.
        if (CoreData.instance.GetDiamonds() >= continuePrice)
        {
            GameController.controller.GameContinue(SONG_PLAY_COST.Diamonds);
            TopBar.instance.UpdateDiamond(-continuePrice);
            alreadyUseDiamond = true;
            AnalyticHelper.FireEvent(FIRE_EVENT.Video_Continue, new Dictionary<string, object> { { "Type", "Diamond" } });
            UIController.ui.continueui.SetActive(false);
        }
        else // not enough Diamons then go to NeedDiamond popup
        {
            Util.ShowNeedMore(continuePrice, VIDEOREWARD.CONTINUE);
        }
        if (ie != null)
        {
            StopCoroutine(ie);
        }
    }

    /// <summary>
    /// Repeats the diamond purchase and falls back to Cancel, which shows game over, when the
    /// player still can't afford the price.
    /// </summary>
    public void EndWaitPay()
    {
        if (CoreData.instance.GetDiamonds() >= continuePrice)
        {
            GameController.controller.GameContinue(SONG_PLAY_COST.Diamonds);
            TopBar.instance.UpdateDiamond(-continuePrice);
            alreadyUseDiamond = true;
            AnalyticHelper.FireEvent(FIRE_EVENT.Video_Continue, new Dictionary<string, object> { { "Type", "Diamond" } });
            UIController.ui.continueui.SetActive(false);
        }
        else
        {
            Cancel();
        }
    }

    private void OnEnable()
    {
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.CONTINUE_GAME);
        TopBar.instance.ToggleScore(false);
        if (GameController.controller.replayCount == 0)
        {
            alreadyUseDiamond = false;
        }
        if (continueButtonDiamond != null)
        {
            // The price is 50 unless the remote Reborn_Price array gives one, indexed by
            // replayCount and clamped to its last entry; e.g. {10, 20, 40} gives 20 at replayCount
            // 1 and 40 at replayCount 5.
            continuePrice = 50;
            int[] priceArray = RemoteCfg.GetIntArray(RemoteCfg.Key.Reborn_Price);
            if (priceArray != null)
            {
                if (priceArray.Length > GameController.controller.replayCount)
                {
                    continuePrice = priceArray[GameController.controller.replayCount];
                }
                else
                {
                    continuePrice = priceArray[priceArray.Length - 1];
                }
            }
            priceText.text = "-" + continuePrice;
            continueButtonDiamond.transform.localPosition = continueButtonDiamondPos;
            // "1:1" shows both buttons and "0:1" only video. "1:0" puts the diamond button alone
            // in the video slot when affordable. "1:3" shows both until a diamond continue has
            // been bought. Any other value shows the diamond button only when affordable.
            switch (RemoteCfg.GetString(RemoteCfg.Key.Reborn_Options))
            {
                case "1:1":
                    continueVideoButton.transform.parent.gameObject.SetActive(true);
                    continueButtonDiamond.gameObject.SetActive(true);
                    break;
                case "0:1":
                    continueVideoButton.transform.parent.gameObject.SetActive(true);
                    continueButtonDiamond.gameObject.SetActive(false);
                    break;
                case "1:0":
                    if (CoreData.instance.GetDiamonds() >= continuePrice)
                    {
                        continueVideoButton.transform.parent.gameObject.SetActive(false);
                        continueButtonDiamond.gameObject.SetActive(true);
                        continueButtonDiamond.transform.localPosition = continueVideoButton.transform.parent.localPosition;
                    }
                    else
                    {
                        continueVideoButton.transform.parent.gameObject.SetActive(true);
                        continueButtonDiamond.gameObject.SetActive(false);
                    }
                    break;
                case "1:3":
                    if (alreadyUseDiamond)
                    {
                        continueVideoButton.transform.parent.gameObject.SetActive(true);
                        continueButtonDiamond.gameObject.SetActive(false);
                    }
                    else
                    {
                        continueVideoButton.transform.parent.gameObject.SetActive(true);
                        continueButtonDiamond.gameObject.SetActive(true);
                    }
                    break;
                default:
                    if (CoreData.instance.GetDiamonds() >= continuePrice)
                    {
                        continueVideoButton.transform.parent.gameObject.SetActive(true);
                        continueButtonDiamond.gameObject.SetActive(true);
                    }
                    else
                    {
                        continueVideoButton.transform.parent.gameObject.SetActive(true);
                        continueButtonDiamond.gameObject.SetActive(false);
                    }
                    break;
            }
        }
        if (ie != null)
        {
            StopCoroutine(ie);
        }
        ie = CountDown();
        StartCoroutine(ie);
        // Shows the gap to the current song's best score, e.g. best 120 and score 95 put a green
        // 25 into the {0} of NEED_MORE_SCORE; at or above the best it shows CONTINUE_TEXT instead.
        int highScore = CoreData.GetBestScore(CoreData.instance.GetCurrentSong().path);
        //default
        if (highScore > GameController.controller.score)
        {
            int needScore = highScore - GameController.controller.score;
            continueText.text = LocalizationManager.instance.GetLocalizedValue("NEED_MORE_SCORE").Replace("{0}", "<size=42><color='#00E031'> " + needScore + " </color></size>");
        }
        else    //no high score
        {
            continueText.text = LocalizationManager.instance.GetLocalizedValue("CONTINUE_TEXT");
        }
        if (countDownImg != null)
        {
            countDownImg.fillAmount = 0f;
        }
        if (effectRunning != null)
        {
            effectRunning.transform.localEulerAngles = Vector3.zero;
        }
    }

    IEnumerator CountDown()
    {
        // The same RebornUIStyle key that chooses the prefab sets the length: 5 seconds for style
        // 1, otherwise 3.
        countDownTime = (RemoteCfg.GetInt(RemoteCfg.Key.RebornUIStyle) == 1) ? 5 : 3;
        float maxCountDownTime = countDownTime;
        while (countDownTime >= 0)
        {
            // With 3 seconds and 1.2 elapsed, countDownTime is 1.8, the text shows "2", the ring
            // fill is 0.6 and the effect has turned 144 degrees around -Z.
            float currentValue = maxCountDownTime - countDownTime;
            float percentComplete = currentValue / maxCountDownTime;
            if (countDownImg != null)
            {
                countDownImg.fillAmount = 1 - percentComplete;
            }
            if (effectRunning != null)
            {
                effectRunning.transform.localEulerAngles = Vector3.back * percentComplete * 360;
            }
            countDownText.text = Mathf.Ceil(countDownTime).ToString();
            countDownTime -= Time.deltaTime;
            if (countDownTime <= 0)
            {
                // Keeps "0" on screen for one frame before Cancel hides the overlay and shows game
                // over.
                countDownText.text = "0";
                yield return null;
                //Hide this overlay
                Cancel();
            }
            yield return null;
        }
    }

    public void Cancel()
    {
        if (ie != null)
        {
            StopCoroutine(ie);
        }
        gameObject.SetActive(false);
        if (Configuration.isAdAvailable())
        {
            Configuration.SetTutorialAdOn();
        }
        UIController.ui.gameover.SetActive(true);
    }

    public void OverlayCancel()
    {
        // Each call takes a second off the remaining time, e.g. 2.4 becomes 1.4; the overlay
        // closes at once only when it drops below zero, otherwise the coroutine shows the new
        // value on its next frame.
        countDownTime -= 1;
        if (countDownTime < 0)
        {
            Cancel();
        }
    }
}
