/*
 * Shows the player's diamond count and score on the top bar, and opens the shop, leaderboard and
 * free-video popups. A diamond change is written to CoreData at once. The number on screen rolls
 * toward the new total a few units per frame in Update, after a short "+N" popup when the bar is
 * active. updateAmount, updateSign and updateAmountFrame hold the pending roll and are shared by
 * UpdateDiamond, PlayTextEffect and Update.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class TopBar : MonoBehaviour
{
    public Text diamiondText;
    public GameObject diamondContainer;
    public Text scoreTextWhite;
    public Text scoreTextBlack;
    /// <summary>
    /// Each Awake overwrites it, so the latest bar wins.
    /// </summary>
    public static TopBar instance;


    /// <summary>
    /// Pending roll: a remaining magnitude, its sign, and the step applied per frame.
    /// </summary>
    int updateAmount;
    int updateSign = 1;
    int updateAmountFrame;

    public Text diamondPlusText;
    public Animation diamondPlusAnim;
    public Animation scorePlusAnim;
    public Animation highScoreAnim;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        diamiondText.text = CoreData.instance.GetDiamonds().ToString();
    }

    /// <summary>
    /// With 100 pending and a step of 4, the text moves 4 per frame for 24 frames. The last frame
    /// adds the final 4 and sets the pending amount to 0.
    /// </summary>
    void Update()
    {
        if (updateAmount > 0)
        {
            if (updateAmount - updateAmountFrame > 0)
            {
                updateAmount = updateAmount - updateAmountFrame;
            }

            else
            {
                updateAmountFrame = updateAmount;
                updateAmount = 0;
            }

            // Parses the text back each frame, which relies on Start having written a plain
            // number.
            diamiondText.text = (int.Parse(diamiondText.text) + updateSign * updateAmountFrame).ToString();
        }
    }

    /// <summary>
    /// Only typed income is tracked. Gains of 5 or more play the coin sound, and any loss plays the
    /// buy sound.
    /// </summary>
    public void UpdateDiamond(int change, Income_Type type = Income_Type.NONE)
    {

        // 1. Tracking
        if (type != Income_Type.NONE)
            AnalyticHelper.Currency_Income(type, change);


        // 2. Audio
        if (change > 0)
        {
            if (change >= 5)
                SoundManager.instance.PlayCoins();
        }
        else if (change < 0)
        {
            SoundManager.instance.PlayBuy();
        }

        // 3. Scroll text
        if (gameObject.activeInHierarchy)
        {
            // The coroutine yields before changing the counter, so step 4 runs first and the text
            // lags the stored value.
            StartCoroutine(PlayTextEffect(change));
        }
        else
        {
            // What is still pending nets against this change, so the counter rolls by the sum.
            int net = change + updateSign * updateAmount;
            updateAmount = 0;
            if (net < 0)
            {
                updateSign = -1;
            }
            else
            {
                updateSign = 1;
            }
            updateAmount += updateSign * net;
            // At about 60 frames per second and a net of 100, 0.0167 × 100 gives 1, times 4 is a
            // step of 4. A net of 30 gives 0 and is raised to a step of 1.
            updateAmountFrame = (int)(Time.deltaTime * updateAmount) * 4;

            // Since Update runs only while the object is active, this roll plays once the bar is
            // shown again.
            if (updateAmountFrame == 0)
            {
                updateAmountFrame = 1;
            }
        }

        // 4. Update data
        CoreData.instance.IncreaseDiamonds(change);
    }

    /// <summary>
    /// Shows "+N" or "-N" for 0.4 seconds, then queues the roll for Update.
    /// </summary>
    IEnumerator PlayTextEffect(int amount)
    {

        // 1. Score text animation
        string txt = null;
        if (amount > 0)
            txt = "+" + amount.ToString();
        else
            txt = "-" + Mathf.Abs(amount).ToString();
        diamondPlusText.text = txt;
        // Both branches play the animation; an inactive text is also switched on.
        if (diamondPlusText.transform.gameObject.activeSelf)
        {
            diamondPlusAnim.Play();
        }
        else
        {
            diamondPlusAnim.Play();
            diamondPlusText.transform.gameObject.SetActive(true);
        }


        yield return new WaitForSeconds(0.4f);

        diamondPlusText.transform.gameObject.SetActive(false);

        // What is still rolling nets against this change, so the counter ends on the real total.
        amount += updateSign * updateAmount;
        updateAmount = 0;
        if (amount < 0)
        {
            updateSign = -1;
        }
        else
        {
            updateSign = 1;
        }
        updateAmount += updateSign * amount;
        updateAmountFrame = (int)(Time.deltaTime * updateAmount) * 4;
        if (updateAmountFrame == 0)
        {
            updateAmountFrame = 1;
        }
    }

    public void UpdateScore(int score)
    {
        scoreTextWhite.text = score.ToString();
        // Both score texts always show the same value.
        scoreTextBlack.text = scoreTextWhite.text;

        scorePlusAnim.Play();
    }

    public void ToggleDiamond(bool enable)
    {
        diamondContainer.SetActive(enable);
    }

    public void ShowLeaderBoard()
    {
        SoundManager.instance.PlayGameButton();
        Util.ShowLeaderBoard("Total", CoreData.GetBestScore("Total"));
    }

    /// <summary>
    /// The diamond container is hidden whether the score is being shown or hidden.
    /// </summary>
    public void ToggleScore(bool enable)
    {
        scoreTextBlack.transform.parent.gameObject.SetActive(enable);
        diamondContainer.SetActive(false);
    }

    public void GamePrepare()
    {
        ToggleScore(true);
        scoreTextWhite.text = GameController.controller.score.ToString();
        scoreTextBlack.text = scoreTextWhite.text;
    }

    public void ShowShop()
    {
        SoundManager.instance.PlayGameButton();
        Util.ShowPopUp("Shop");
    }

    public void ShowFreeVideo()
    {
        SoundManager.instance.PlayGameButton();
        AnalyticHelper.ButtonClick(FIRE_EVENT.Button_FreeVideo);
        FreeVideo.ShowPopUp();
    }
}
